/*
 * Forwards pointer clicks on its object to an assignable callback and passes itself, so the
 * receiver can read the attached Tag.
 */
#region

using System;
using UnityEngine;
using UnityEngine.EventSystems;

#endregion

namespace MiniGames {
	public class ClickHandler : MonoBehaviour, IPointerClickHandler {
		public object  Tag;
		public Action< ClickHandler > OnClick;

		#region IPointerClickHandler Members

		public virtual void OnPointerClick( PointerEventData eventData ) {
			if( OnClick != null ) OnClick(this);
		}

		#endregion
	}
}
