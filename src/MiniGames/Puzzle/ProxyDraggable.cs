/*
 * Relays drag events to a linked Draggable, so dragging this object moves the linked one instead.
 * It skips the base setup, which leaves its own rect and canvas group unset, so it never moves
 * itself. Its onDrag only tracks whether a relayed drag is running.
 */
#region

using UnityEngine.EventSystems;

#endregion

namespace MiniGames.Puzzle {

    class ProxyDraggable : Draggable {
		public		Draggable	Link;

		
		public override void Awake() {
			onDrag		  = false;
		}


		public override void Start() {
		}


		#region  IDragHandler, IBeginDragHandler, IEndDragHandler Members

        public override void OnBeginDrag( PointerEventData eventData ) {
            if (Link == null) return;
            Link.OnBeginDrag(eventData);
            onDrag = true;
        }

        public override void OnDrag( PointerEventData eventData ) {
            if( !onDrag ) return;

            if (Link != null) Link.OnDrag(eventData);
		}


		public override void OnEndDrag( PointerEventData eventData ) {
			if( !onDrag ) return;

			if (Link != null) Link.OnEndDrag(eventData);

            onDrag = false;
		}

		#endregion
	}
}
