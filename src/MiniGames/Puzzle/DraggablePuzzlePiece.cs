/*
 * Is added to each piece's image so that image receives pointer-down and drag events, and links it
 * back to its FragmentObject and CanvasGroup.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace MiniGames.Puzzle
{
    public class DraggablePuzzlePiece : MonoBehaviour, IDragHandler, IEventSystemHandler, IBeginDragHandler, IEndDragHandler, IPointerDownHandler
    {
        public FragmentObject FragmentObject;
        public CanvasGroup CanvasGroup;

        public void OnDrag(PointerEventData eventData)
        {
        }
    
        public void OnBeginDrag(PointerEventData eventData)
        {
        
        }

        public void OnEndDrag(PointerEventData eventData)
        {
        
        }

        public void OnPointerDown(PointerEventData eventData)
        {
        }
    }
}
