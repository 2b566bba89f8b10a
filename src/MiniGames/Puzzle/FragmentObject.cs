/*
 * Holds one generated piece: its RawImage, source Fragment, target rect and drag component, with
 * Row and Column read from the Fragment.
 */
using UnityEngine;
using UnityEngine.UI;

namespace MiniGames.Puzzle
{
    public class FragmentObject : MonoBehaviour
    {
        public RawImage Image;
        public Vector2 InPuzzleLocalPosition;
        public Fragment Fragment;
        public RectTransform TargetRectTransform;
        public Vector3 SavedPosition { get; set; }
        public DraggablePuzzlePiece Piece { get; set; }

        public int Row => Fragment.Row;

        public int Column => Fragment.Column;
    }
}
