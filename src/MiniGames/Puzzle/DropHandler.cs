/*
 * Reports a drop of an actively dragged Draggable on this object. When the dropped object is a
 * proxy with a link, the linked object is reported instead.
 */
#region

using System;
using UnityEngine;
using UnityEngine.EventSystems;

#endregion

namespace MiniGames.Puzzle {
	public class DropHandler : MonoBehaviour, IDropHandler {
		#region IDropHandler Members

		void IDropHandler.OnDrop( PointerEventData eventData ) {
			if( OnDrop != null ) {
				GameObject  droppedObject = eventData.pointerDrag;
				Draggable	drag = droppedObject.GetComponent< Draggable >();
				if( drag == null ) return;

				// Drops from drags that OnTryBeginDrag refused are ignored.
				if( !drag.onDrag ) return;
				ProxyDraggable proxy = drag as ProxyDraggable;
				if( proxy != null && proxy.Link!=null ) droppedObject = proxy.Link.gameObject;

				OnDrop( droppedObject );
			}
		}

		#endregion

		public Action< GameObject > OnDrop { get; set; }
	}
}
