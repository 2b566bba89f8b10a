/*
 * Is the single piece outline that FragmentGenerator reshapes for each cell, turning tab, blank
 * and fill objects on or off per side before each piece is captured.
 */
using UnityEngine;

namespace MiniGames.Puzzle
{
    public class FragmentTemplate : MonoBehaviour
    {
        public GameObject topTab;
        public GameObject leftTab;
        public GameObject rightTab;
        public GameObject bottomTab;
        public GameObject topBlank;
        public GameObject leftBlank;
        public GameObject rightBlank;
        public GameObject bottomBlank;
        public GameObject topFill;
        public GameObject leftFill;
        public GameObject rightFill;
        public GameObject bottomFill;

        internal void Setup(Fragment fragment)
        {
            SetSide(fragment.leftSide, leftTab, leftBlank, leftFill);
            SetSide(fragment.topSide, topTab, topBlank, topFill);
            SetSide(fragment.rightSide, rightTab, rightBlank, rightFill);
            SetSide(fragment.bottomSide, bottomTab, bottomBlank, bottomFill);
        }

        /// <summary>
        /// Tab shows the tab and the fill, Blank shows only the blank, and Fill shows only the
        /// fill. None matches no case and leaves all three as the previous Setup left them, which
        /// matters because one template is reused for every cell.
        /// </summary>
        private void SetSide(Fragment.SideType sideType, GameObject tab, GameObject blank, GameObject fill)
        {
            switch (sideType)
            {
                case Fragment.SideType.Tab:
                    tab.SetActive(true);
                    blank.SetActive(false);
                    fill.SetActive(true);
                    break;
                case Fragment.SideType.Blank:
                    tab.SetActive(false);
                    blank.SetActive(true);
                    fill.SetActive(false);
                    break;
                case Fragment.SideType.Fill:
                    tab.SetActive(false);
                    blank.SetActive(false);
                    fill.SetActive(true);
                    break;
            }
        }
    }
}
