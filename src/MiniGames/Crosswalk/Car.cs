using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System;

namespace MiniGames.Crosswalk
{
    /// <summary>
    /// Класс описывает поведение одной машинки на карте
    /// </summary>
    public class Car : MonoBehaviour
    {
        //Event
        public event Action<int,int> Finish;

        /// <summary>
        /// Это скорость машины алгоритм для проверки не равен 0!
        /// </summary>
        [SerializeField] private float Velocity = 10f;
        /// <summary>
        /// Used together with distanceBetweenCarsCoeff to work out the minimal Bezier-parameter gap
        /// between queued cars.
        /// </summary>
        [SerializeField] private float CarLength = 1.44f;
        [SerializeField] private float distanceBetweenCarsCoeff = 1.2f;

        private BezierCarPath _bezierCarPath;
        private SemaphoreStopPlace _semaphoreStopPlace;

        private const float VelocityCoeffConst = 0.0051f;

        public Path _path;
        private List<Vector2> MovePoints = new List<Vector2>();

        private float nearestPlaceToSemaphore;
        private float StartSemaphoreBezierParam;
        private float EndSemaphoreBezierParam;

        [HideInInspector] public float bezierDistanceBetweenCars;
        private float _previousFrameBezierParam;

        /// <summary>
        /// Infinity marks "no previous frame", so the first frame sets a position without turning
        /// the car.
        /// </summary>
        private Vector2 PreviousPosition = new Vector2(float.PositiveInfinity, float.PositiveInfinity);
        [HideInInspector] public bool isStopAtSemaphore;
        [HideInInspector] public int carIndexInCarRow = -1;
        private int carDefaultIndexInCarRaw = -1;
        private int carIndex;
        private float bezierParam;
        private const float epsilon = 0.01f;

        #region MainData

        /// <summary>
        /// Метод - Команда перемещает машинку по Пути
        /// </summary>
        public void Move()
        {
            Move(MovePoints);
        }

        /// <summary>
        /// Marking car kinetics
        /// </summary>
        /// <param name="points">Points of bezie curve</param>
        private void Move(List<Vector2> points)
        {
            Vector2 currentPosition = CalculateNextPosition(points);
            SetPosition(currentPosition);
            PreviousPosition = currentPosition;
        }

        /// <summary>
        /// Calculate current car position in bezie curve
        /// </summary>
        /// <returns>Current position</returns>
        private Vector2 CalculateNextPosition(List<Vector2> points)
        {
            return _bezierCarPath.GetPositionOnPath(this, points);
        }

        /// <summary>
        /// Set koordinate for render
        /// </summary>
        private void SetPosition(Vector2 CurrentPosition)
        {
            transform.position = CurrentPosition;
            SetAngle(CurrentPosition);           
        }

        /// <summary>
        /// Calculate angle of current position
        /// </summary>
        private void SetAngle(Vector2 CurrentPositon)
        {
            // Skips the rotation when the car has not moved, because a zero direction vector has
            // no angle.
            if (!(CurrentPositon == PreviousPosition) && !(PreviousPosition.x == float.PositiveInfinity) &&
                !(PreviousPosition.y == float.PositiveInfinity))
            {
                // The cross product sign gives the turn direction, because Vector2.Angle alone is
                // always unsigned (0..180).
                int crossSign = Vector3.Cross(CurrentPositon - PreviousPosition, Vector2.down).z < 0 ? -1 : 1;
                float angle = -crossSign*Vector2.Angle(CurrentPositon - PreviousPosition, Vector2.down);
                transform.eulerAngles = new Vector3(transform.eulerAngles.x, transform.eulerAngles.y, angle);
            }
        }

        #endregion

        /// <summary>
        /// Called when it has reached the target point
        /// </summary>
        public void Finished()
        {
            carIndexInCarRow = carDefaultIndexInCarRaw;
            // Finish must have a subscriber, otherwise this call throws.
            Finish(_path.index, carIndex);
        }

        /// <summary>
        /// Мотод обновляет состояние стопа машинки у светофора
        /// </summary>
        /// <param name="bezierParam">Текущая точка машинки по параметру кривой Безье </param>
        public void StopAtSemaphore(float bezierParam)
        {
            // Queue logic runs only while at least one semaphore on the path is fired; otherwise
            // the car releases its stop place.
            int firedSemaphoreCount = GetFiredSemaphoreCountOnPath();

            if (firedSemaphoreCount > 0)
            {
                CheckStopAtSemaphore(bezierParam);
                CheckMoveInTrafficAtSemaphore();
            }
            else
            {
                isStopAtSemaphore = false;
                ResetSemaphoreStopPlaceState();
            }
            // The previous parameter lets the checks fire only on the frame the car crosses a stop
            // mark, not on every frame after it.
            _previousFrameBezierParam = bezierParam;
        }

        private void CheckStopAtSemaphore(float bezierParam)
        {
            for (int i = 0; i < _path.maxCarOnPath; i++)
            {
                // Stop place i+1 sits (i+1) gaps before the semaphore stop; with a stop at 0.5 and
                // a gap of 0.1, place 1 is at 0.4 and place 2 at 0.3.
                float distanceIndicator = (i + 1)*bezierDistanceBetweenCars;

                if (bezierParam >= nearestPlaceToSemaphore - distanceIndicator
                    && _previousFrameBezierParam < nearestPlaceToSemaphore - distanceIndicator
                    && _semaphoreStopPlace.GetSemaphoreStopPlaceState()[i])
                {
                    isStopAtSemaphore = true;
                    _semaphoreStopPlace.SetSemaphoreStopPlaceState(i + 1, true);
                    carIndexInCarRow = (i + 1);
                }
            }

            if (bezierParam >= nearestPlaceToSemaphore
                && _previousFrameBezierParam < nearestPlaceToSemaphore)
            {
                isStopAtSemaphore = true;
                _semaphoreStopPlace.SetSemaphoreStopPlaceState(0, true);
                carIndexInCarRow = 0;
            }
        }

        private void CheckMoveInTrafficAtSemaphore()
        {
            // A queued car moves up once the place ahead becomes free; the car at place 0 never
            // advances here.
            if (carIndexInCarRow - 1 >= 0 && _semaphoreStopPlace.GetSemaphoreStopPlaceState()[carIndexInCarRow]
                && !_semaphoreStopPlace.GetSemaphoreStopPlaceState()[carIndexInCarRow - 1])
            {
                isStopAtSemaphore = false;
                _semaphoreStopPlace.SetSemaphoreStopPlaceState(carIndexInCarRow, false);
            }
        }

        private void ResetSemaphoreStopPlaceState()
        {
            if (carIndexInCarRow != carDefaultIndexInCarRaw)
            {
                _semaphoreStopPlace.SetSemaphoreStopPlaceState(carIndexInCarRow, false);
                carIndexInCarRow = carDefaultIndexInCarRaw;
            }
        }

        #region SemaphoreUtils

        /// <summary>
        /// Устанавливает на какой точки сейчас находится машина на кривой Безие
        /// </summary>
        /// <param name="t">Координата на кривой Безье</param>
        public void SetBezierParam(float t)
        {
            bezierParam = t;
        }

        /// <summary>
        /// Мотод - Возвращает находится ли машина на пешеходном переходе
        /// </summary>
        /// <returns></returns>
        public bool GetMovingOnCrossWalk()
        {
            // The epsilon means a car exactly at the crosswalk start does not count as being on
            // it.
            if ((bezierParam > (StartSemaphoreBezierParam) + epsilon) && (bezierParam < (EndSemaphoreBezierParam)))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Устанавливает точки координаты для расчета поведения машины у светофора
        /// </summary>
        /// <param name="p1">Первая кордината светофора по Координате Кривой Безье</param>
        /// <param name="p2">Последняя кордината светофора по Координате Кривой Безье</param>
        public void SetSemaphoreBezierPoints(float p1, float p2)
        {
            StartSemaphoreBezierParam = p1;
            EndSemaphoreBezierParam = p2;
        }

        /// <summary>
        /// Метод возвращает количество включенных светофоров на маршруте машинки
        /// </summary>
        /// <returns> Количество светофоров </returns>
        private int GetFiredSemaphoreCountOnPath()
        {
            return _path.Semaphores.Count(t => t.isSemaphoreFired);
        }
        #endregion

        #region PathUtility

        /// <summary>
        /// Метод - для вычисления минимального расстояния безье между машинками
        /// </summary>
        /// <returns>Минимальное расстояние</returns>
        private float CalculateMinimalDistanceToAnotherCar()
        {
            // These use only the first two control points, treated as a straight line: the start
            // is point 0 and the end is the lerp at nearestPlaceToSemaphore.
            var simpleBezierStartPoint = new Vector2(
                1*MovePoints[0].x + 0*MovePoints[1].x,
                1*MovePoints[0].y + 0*MovePoints[1].y);

            var simpleBezierEndPoint = new Vector2(
                (1 - nearestPlaceToSemaphore)*MovePoints[0].x + nearestPlaceToSemaphore*MovePoints[1].x,
                (1 - nearestPlaceToSemaphore)*MovePoints[0].y + nearestPlaceToSemaphore*MovePoints[1].y);

            float simpleBezierLength = Vector2.Distance(simpleBezierStartPoint, simpleBezierEndPoint);

            // Turns car length into a Bezier-parameter gap. A stop at 0.5, length 1.44,
            // coefficient 1.2 and a line length of 5 give 1.2*0.72/5 = 0.1728. A zero line length
            // divides by zero.
            return distanceBetweenCarsCoeff*(nearestPlaceToSemaphore*CarLength)/simpleBezierLength;
        }

        public void InitPath(Path path)
        {
            _path = path;
            // Needs at least two control points, because the distance calculation reads index 1.
            MovePoints = _path.ControlPoints.Select(x => (Vector2) x.transform.position).ToList();
            InitPathSemaphores();
            bezierDistanceBetweenCars = CalculateMinimalDistanceToAnotherCar();
            transform.position = _path.ControlPoints[0].transform.position;
            
            // Exactly five points select the five-point strategy; any other count falls back to
            // the two-point strategy.
            if (_path.ControlPoints.Length == 5)
            {
                _bezierCarPath = new BezierCarPath(new FivePointBezierPathStrategy(this));
            }
            else
            {
                _bezierCarPath = new BezierCarPath(new TwoPointBezierPathStrategy(this));
            }
        }

        /// <summary>
        /// Метод расчитывает скорос машины в пикселях через коэф.
        /// </summary>
        public float GetVelocity(float distance)
        {
            // Speed is divided by path length, so longer paths advance the parameter more slowly;
            // with 10 * 0.0051 / 5 the step is 0.0102. A zero distance divides by zero.
            return Velocity*VelocityCoeffConst/distance;
        }
        #endregion

        #region Init

        private void InitPathSemaphores()
        {
            _semaphoreStopPlace = _path._semaphoreStopPlace;
            nearestPlaceToSemaphore = _path._nearestPlaceToSemaphore;
        }

        public void InitIndex(int _index)
        {
            carIndex = _index;
        }
        #endregion
    }
}
