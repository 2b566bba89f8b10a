using System.Collections.Generic;
using UnityEngine;

namespace MiniGames.Crosswalk
{
    /// <summary>
    /// Расчет позиции машины на кривой Безье
    /// </summary>
    public interface IBezierPathStrategy
    {
        Vector2 GetPositionOnPath(Car car, List<Vector2> points);
    }
}
