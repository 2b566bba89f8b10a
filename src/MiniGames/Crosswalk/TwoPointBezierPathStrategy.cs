/*
 * Moves a car along the straight line between Points[0] and Points[1]. Each call steps a stored
 * parameter t, unless the car is stopped at the semaphore, and reports completion when t reaches
 * 1.
 */
using System.Collections.Generic;
using UnityEngine;

namespace MiniGames.Crosswalk
{
    public class TwoPointBezierPathStrategy : IBezierPathStrategy
    {
        float t = 0;
        Vector2 currentPos = Vector2.zero;
        Car _car;

        public TwoPointBezierPathStrategy(Car car)
        {
            _car = car;
        }

        public Vector2 GetPositionOnPath(Car car, List<Vector2> Points)
        {
            if (t <= 1)
            {
                // Linear interpolation: with t = 0.25 from (0,0) to (4,2) this gives (1, 0.5).
                currentPos = new Vector2((1 - t)*Points[0].x + t * Points[1].x, (1 - t)*Points[0].y + t*Points[1].y);

                var vel = _car.GetVelocity(Vector2.Distance(Points[0], Points[1]));
                
                car.StopAtSemaphore(t);

                car.SetBezierParam(t);
                if (!car.isStopAtSemaphore)
                {
                    t += vel;
                }
            }
            if (t >= 1)
            {
                t = 0;
                car.Finished();
            }
            return currentPos;
        }
    }
}
