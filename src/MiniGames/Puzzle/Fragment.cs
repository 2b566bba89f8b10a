/*
 * Describes one puzzle cell: its size, texture size, grid position and the shape of each side,
 * where a side facing a neighbour is chosen to interlock with it.
 */
using UnityEngine;

namespace MiniGames.Puzzle
{
    public struct Fragment
    {
        public float Width;
        public float Height;
        public int TextureWidth;
        public int TextureHeight;
        public int Row;
        public int Column;

        internal enum SideType : byte
        {
            None, Tab, Blank, Fill
        }

        internal SideType leftSide;
        internal SideType topSide;
        internal SideType rightSide;
        internal SideType bottomSide;

        internal void InitFromNeighbors(SideType leftNeighbor, SideType topNeighbor, SideType rightNeighbor, SideType bottomNeighbor)
        {
            leftSide = FromNeighbor(leftNeighbor);
            topSide = FromNeighbor(topNeighbor);
            rightSide = FromNeighbor(rightNeighbor);
            bottomSide = FromNeighbor(bottomNeighbor);
        }

        /// <summary>
        /// Returns the shape that mates with the neighbour's facing side, so a Tab gets a Blank and
        /// a Blank gets a Tab. None picks Tab or Blank at random, and Fill stays Fill, as on the
        /// puzzle border.
        /// </summary>
        private SideType FromNeighbor(SideType neighbor)
        {
            switch (neighbor)
            {
                case SideType.Tab:
                    return SideType.Blank;
                case SideType.Blank:
                    return SideType.Tab;
                case SideType.None:
                    return Random.Range(0, 2) == 0 ? SideType.Tab : SideType.Blank;
                case SideType.Fill:
                    return SideType.Fill;
                default:
                    return SideType.None;
            }
        }
    }
}
