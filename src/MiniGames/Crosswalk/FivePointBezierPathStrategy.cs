/*
 * Moves a car along a five-point route made of three segments, chosen by the integer part of a
 * running parameter t: a straight line from point 0 to 1, a cubic Bézier curve from point 1 to 3,
 * and a straight line from point 3 to 4. Each call computes the position for the current t, then
 * advances t by the car's velocity for that segment's length unless the car is stopped at a
 * semaphore, and reports t back to the car. Past the last segment the car is told it finished and
 * t restarts at 0.
 */
using System.Collections.Generic;
using UnityEngine;

namespace MiniGames.Crosswalk
{
    public class FivePointBezierPathStrategy : IBezierPathStrategy
    {
        /// <summary>
        /// Accumulated path parameter kept across calls; its integer part picks the segment and its
        /// fraction is the position inside it.
        /// </summary>
        private float t;

        /// <summary>
        /// Kept between calls, so the finishing call returns the last computed position.
        /// </summary>
        private Vector2 currentPos = Vector2.zero;
        private Car _car;

        private float CoeffOfSlowDownLinesOfCarsOnCorner = 0.4f;

        public FivePointBezierPathStrategy(Car car)
        {
            _car = car;
        }

        void SlowDown()
        {
        }


        public Vector2 GetPositionOnPath(Car car, List<Vector2> Points)
        {
            float velocity = 0;

            int index = Mathf.FloorToInt(t);
            // Example: t = 1.25 gives index 1 and localT 0.25, a quarter of the way along the
            // curve.
            float localT = t - index;

                switch (index)
                {
                    case 0:
                        currentPos = new Vector2((1 - localT) * Points[0].x + localT * Points[1].x,
                            (1 - localT) * Points[0].y + localT * Points[1].y);
                        velocity = _car.GetVelocity(Vector2.Distance(Points[0], Points[1]));
                        // Stopping at a semaphore is checked only on the first straight segment.
                        car.StopAtSemaphore(t);
                        break;

                    case 1:

                        // Each handle extends a tenth of the adjoining straight segment beyond
                        // points 1 and 3, so the curve leaves and joins the straights along their
                        // direction.
                        Vector2 startHandlePosition = Points[1] + (Points[1] - Points[0])/10;
                        Vector2 endHandlePosition = Points[3] + (Points[3] - Points[4])/10;

                        currentPos =
                            new Vector2(
                                Mathf.Pow(1 - localT, 3)*Points[1].x +
                                    3*Mathf.Pow(1 - localT, 2)*localT*startHandlePosition.x +
                                    3*(1 - localT)*Mathf.Pow(localT, 2)*endHandlePosition.x +
                                    Mathf.Pow(localT, 3)*Points[3].x,

                                Mathf.Pow(1 - localT, 3)*Points[1].y +
                                    3*Mathf.Pow(1 - localT, 2)*localT*startHandlePosition.y +
                                    3*(1 - localT)*Mathf.Pow(localT, 2)*endHandlePosition.y +
                                    Mathf.Pow(localT, 3)*Points[3].y
                                );
                        // Point 2 is not a control point of the curve; it only lengthens the
                        // distance used for speed.
                        velocity = _car.GetVelocity(Vector2.Distance(Points[1], Points[2]) +
                                                    Vector2.Distance(Points[2], Points[3]));
                        break;
                    case 2:
                        currentPos = new Vector2((1 - localT) * Points[3].x + localT * Points[4].x,
                            (1 - localT) * Points[3].y + localT * Points[4].y);
                        velocity = _car.GetVelocity(Vector2.Distance(Points[3], Points[4]));
                        break;
                    default:

                        car.Finished();
                        t = 0;
                        break;
                }
            // The stop flag is read from the car passed in, while velocity and SetBezierParam use
            // the car given to the constructor; when stopped, t stays the same and the same
            // position comes back.
            if(car.isStopAtSemaphore == false)
            t += velocity;
            _car.SetBezierParam(t);
            return currentPos;
        }
    }
}
