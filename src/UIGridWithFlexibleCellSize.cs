/*
 * Grid layout that spaces children by their own size instead of a fixed cell. Each child goes at
 * the running offset, which then grows by the child's width (horizontal) or drops by its height
 * (vertical), plus the cell gap.
 */
using System.Collections.Generic;
using UnityEngine;

public class UIGridWithFlexibleCellSize : UIGrid
{
    protected override void ResetPosition(List<Transform> list)
    {
        mReposition = false;

        int lineWidth = 0;
        int lineHeight = 0;

        for (int i = 0, imax = list.Count; i < imax; ++i)
        {
            Transform t = list[i];
            Vector3 pos = t.localPosition;

            float depth = pos.z;
            pos = new Vector3(lineWidth, lineHeight, depth);

            UIWidget w = t.GetComponent<UIWidget>();

            // A child without a UIWidget does not advance the offset, so the next child lands at
            // the same position.
            if (w)
            {
                // Both axes are scaled by x only. A 200×100 widget at scale 0.5 with cellWidth 20
                // advances the offset by 120 horizontally.
                var size = w.localSize * w.cachedTransform.localScale.x;
                if (arrangement == Arrangement.Horizontal)
                {
                    lineWidth += Mathf.RoundToInt(size.x + cellWidth);
                }
                else if (arrangement == Arrangement.Vertical)
                {
                    // Vertical steps go down by the item's height plus cellHeight.
                    lineHeight -= Mathf.RoundToInt(size.y + cellHeight);
                }
            }

            // Spring motion is used only in play mode with animateSmoothly set; otherwise children
            // snap to place.
            if (animateSmoothly && Application.isPlaying)
            {
                SpringPosition sp = SpringPosition.Begin(t.gameObject, pos, 15);
                sp.updateScrollView = true;
                sp.ignoreTimeScale = true;
            }
            else
            {
                t.localPosition = pos;
            }
        }
    }
}
