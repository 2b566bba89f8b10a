using System.Collections.Generic;
using UnityEngine;

namespace MiniGames.Crosswalk
{
    /// <summary>
    ///     Берье может быть с 2-мя или 5-точками
    /// </summary>
    public class BezierCarPath : IBezierPathStrategy
    {
        public const float CornerVelocityCoeff = 0.7f;
        public const int BeziersGuideLines = 10;

        /// <param name="strategy">Стратегия расчета позиции на кривой Безье</param>
        public BezierCarPath(IBezierPathStrategy strategy)
        {
            _strategy = strategy;
        }

        public Vector2 GetPositionOnPath(Car car, List<Vector2> points)
        {
            return _strategy.GetPositionOnPath(car, points);
        }

        private readonly IBezierPathStrategy _strategy;
    }
}
