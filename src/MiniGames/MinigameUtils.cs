using UnityEngine;

namespace MiniGames
{
    public static class MinigameUtils
    {
        /// <summary>
        /// Spreads count points evenly along the border of area, kept in by half a piece and by
        /// offset (a share of the area's smaller side), so that pieces put there lie around the
        /// edge of the area.
        /// </summary>
        public static Vector2[] GenerateUnsolvedPuzzleFragmentsPosition(Rect area, int count, float offset, Vector2 fragmentSize)
        {
            var margin = fragmentSize / 2f + Vector2.one * offset * Mathf.Min(area.width, area.height);
            var inner = new Rect(area.xMin + margin.x, area.yMin + margin.y,
                Mathf.Max(0f, area.width - 2 * margin.x), Mathf.Max(0f, area.height - 2 * margin.y));
            var perimeter = 2 * (inner.width + inner.height);
            var points = new Vector2[count];
            for (int i = 0; i < count; i++)
            {
                var distance = perimeter * i / Mathf.Max(count, 1);
                points[i] = PointOnBorder(inner, distance);
            }
            return points;
        }

        /// <summary>
        /// The point that far along the rect's border, going round from the top-left corner.
        /// </summary>
        private static Vector2 PointOnBorder(Rect rect, float distance)
        {
            if (distance <= rect.width)
                return new Vector2(rect.xMin + distance, rect.yMax);
            distance -= rect.width;
            if (distance <= rect.height)
                return new Vector2(rect.xMax, rect.yMax - distance);
            distance -= rect.height;
            if (distance <= rect.width)
                return new Vector2(rect.xMax - distance, rect.yMin);
            distance -= rect.width;
            return new Vector2(rect.xMin, rect.yMin + distance);
        }
    }
}
