/*
 * Moves a UI element with the pointer while a drag is active, then snaps it back. A drag starts
 * only if the optional OnTryBeginDrag check allows it. OnDrag shifts the rect by the pointer delta
 * and stops it blocking raycasts, so drop targets underneath can receive the drop. Ending the drag
 * reports the final pointer position, then restores the saved local position and raycast blocking.
 */
#region

using System;
using UnityEngine;
using UnityEngine.EventSystems;

#endregion

namespace MiniGames.Puzzle {
	[ RequireComponent( typeof( RectTransform ) ) ]
	public class Draggable : MonoBehaviour, IDragHandler, IBeginDragHandler, IEndDragHandler {
		public delegate bool OnTryDragBeginDelegate( GameObject obj, Vector2 touchPosition );

		[ HideInInspector ]
		public Vector3 SavedPosition;

		private RectTransform _rect;

		private CanvasGroup _canvasGroup;

		public bool RestorePosition = true;

		public OnTryDragBeginDelegate OnTryBeginDrag { get; set; }

		public Action< GameObject, Vector2 > OnDragEnded { get; set; }

		public bool		  onDrag { get; set; }


		public virtual void Awake() {
			onDrag		  = false;
			_rect		  = GetComponent< RectTransform >();
			_canvasGroup  = gameObject.GetOrAddComponent< CanvasGroup >();
		}


		public virtual void Start() {
			// The rest position is captured once, at Start, so RestoreState undoes any later move
			// unless SavedPosition is updated.
			SavedPosition = _rect.localPosition;
		}


		/// <summary>
		/// When the object is disabled mid-drag, this puts the element back and turns raycasts on
		/// again.
		/// </summary>
		public virtual void OnDisable() {
			if( onDrag ) {
				RestoreState();
				onDrag = false;
			}
		}


		#region  IDragHandler, IBeginDragHandler, IEndDragHandler Members

		public virtual void OnDrag( PointerEventData pointerData ) {
			if( !onDrag ) return;

			if( pointerData.pressEventCamera == null ) {
				Vector3 pos = _rect.position;
				pos.x += pointerData.delta.x;
				pos.y += pointerData.delta.y;
				_rect.position = pos;
			}
			else {
				// With a camera, the world position goes to screen space, is shifted by the
				// screen-space delta, and is converted back at the same depth.
				Vector3 pos = pointerData.pressEventCamera.WorldToScreenPoint( _rect.position );
				pos.x		 += pointerData.delta.x;
				pos.y		 += pointerData.delta.y;
				_rect.position = pointerData.pressEventCamera.ScreenToWorldPoint( pos );
			}

			_canvasGroup.blocksRaycasts = false;
		}

		public virtual void OnBeginDrag( PointerEventData eventData ) {
			if( OnTryBeginDrag != null && !OnTryBeginDrag( gameObject, eventData.position ) ) return;

			onDrag = true;
		}


		public virtual void OnEndDrag( PointerEventData eventData ) {
			if( !onDrag ) return;

			if( OnDragEnded != null ) OnDragEnded(gameObject,eventData.position);
			RestoreState();
			onDrag = false;
		}

		#endregion


		protected virtual void RestoreState() {
			if( RestorePosition )
				if( _rect != null )
					_rect.localPosition = SavedPosition;
			if( _canvasGroup != null ) _canvasGroup.blocksRaycasts = true;
		}
	}
}
