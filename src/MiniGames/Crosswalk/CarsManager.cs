/*
 * Spawns and runs a level's cars from a fixed pool. InitCarsMovement destroys earlier cars,
 * creates one car per capacity slot of every path and starts a self-rescheduling CreateCars timer.
 * Each timer tick picks a random path and starts the first free car on it if that path is below
 * capacity. Update moves started cars every frame, and a car's Finish event frees its slot and
 * lowers its path count.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

namespace MiniGames.Crosswalk
{
    /// <summary>
    /// Класс - Описывает менеджер машинок, который создает и выпускает машинки на маршрут
    /// </summary>
    public class CarsManager : MonoBehaviour
    {
        [SerializeField] private GameObject[] _carPrefabs;

        /// <summary>
        /// Update moves a car only while both of its flags are false. Init clears both, CarFinished
        /// sets the free flag, and ClearCars sets both.
        /// </summary>
        private bool[] isActiveCars;
        private bool[] isCarFree;

        [SerializeField] private LevelPaths _levelPaths;

        /// <summary>
        /// Number of started cars per path index, checked against that path's maxCarOnPath before
        /// another car starts.
        /// </summary>
        private int[] _carsCountOnPath;
        [SerializeField] private float _minAddCarTimeDelay = 1.2f;
        private float _maxAddCarTimeDelay = 3.0f;

        private readonly List<Car> _cars = new List<Car>();

        public void InitCarsMovement()
        {
            int carCountOnCarRows = GetCarsCount();
            // ClearCars loops over these arrays, so they must exist at the new pool size before it
            // runs.
            isActiveCars = new bool[carCountOnCarRows];
            isCarFree = new bool[carCountOnCarRows];
            _carsCountOnPath = new int[_levelPaths.PathContainer.Length];
            ClearCars();
            int carInCarRowIndex = 0;

            for (int i = 0; i < _levelPaths.PathContainer.Length; i++)
            {
                for (int j = 0; j < _levelPaths.PathContainer[i].maxCarOnPath; j++)
                {
                    // Each slot gets a random prefab and is not tied to a path, because TryAddCar
                    // starts whichever free slot comes first, on any path.
                    GameObject carPrefab = _carPrefabs.Random();
                    GameObject carGo = Instantiate(carPrefab);
                    carGo.hideFlags = HideFlags.HideInHierarchy;
                    _cars.Add(carGo.GetComponent<Car>());
                    _cars[carInCarRowIndex].Finish += CarFinished;
                    carInCarRowIndex++;
                }
            }
            // Invoke finds CreateCars by this name string, so the two must stay in step. Each
            // CreateCars call schedules the next one.
            Invoke("CreateCars", _minAddCarTimeDelay);
        }

        private int GetCarsCount()
        {
            // Total pool size is the sum of maxCarOnPath over all paths; paths with 2 and 3 give
            // 5.
            int sum = 0;
            for (int i = 0; i < _levelPaths.PathContainer.Length; i++)
            {
                for (int j = 0; j < _levelPaths.PathContainer[i].maxCarOnPath; j++)
                {
                    sum++;
                }
            }
            return sum;
        }
        private void CreateCars()
        {
            int pathIndex = UnityEngine.Random.Range(0, _levelPaths.PathContainer.Length);
            TryAddCar(pathIndex);
            // The delay is drawn between the two bounds, 1.2 to 3.0 seconds with the defaults.
            float carDelayTime = UnityEngine.Random.Range(_minAddCarTimeDelay, _maxAddCarTimeDelay);
            Invoke("CreateCars", carDelayTime);
        }

        /// <summary>
        /// Метод пробует запустить машину на указанный путь
        /// </summary>
        /// <param name="pathIndex">Индекс пути</param>
        private void TryAddCar(int pathIndex)
        {
            Car newCar = null;
            int carIndex = 0;
            // Takes the lowest-index free slot. If no slot is free, newCar stays null and this
            // tick adds nothing.
            for (int i = 0; i < isCarFree.Length; i++)
            {
                if (isCarFree[i])
                {
                    carIndex = i;
                    newCar = _cars[i];
                    break;
                }
            }

            // A full path also skips the tick, and the chosen free car waits for a later one.
            if (newCar != null && _carsCountOnPath[pathIndex] < _levelPaths.PathContainer[pathIndex].maxCarOnPath)
            {
                AddCar(newCar, pathIndex,carIndex);
            }
        }

        /// <summary>
        /// Метод - Добавляет машинку на указанный маршрут на карте
        /// </summary>
        /// <param name="pathIndex">Индекс пути</param>
        private void AddCar(Car car, int pathIndex,int carIndex)
        {
            var newPath = _levelPaths.PathContainer[pathIndex];
            // Stores the index on the Path so the car can report it back through its Finish event.
            newPath.index = pathIndex;
            _carsCountOnPath[pathIndex]++;
            Init(car, newPath, carIndex);
        }

        /// <summary>
        /// Метод - Вызывается когда машинка доехала и необходимо скрыть и обновить машинку, а также вычесть ее вкл. состояние у светофора
        /// </summary>
        public void CarFinished(int pathIndex, int carIndex)
        {
            _carsCountOnPath[pathIndex]--;
            isCarFree[carIndex] = true;
        }

        /// <summary>
        /// Метод инициализации машинки
        /// </summary>
        /// <param name="car">Объект машинки</param>
        /// <param name="path">Объект маршрута</param>
        private void Init(Car car, Path path, int carIndex)
        {
            car.InitPath(path);
            car.InitIndex(carIndex);
            isActiveCars[carIndex] = false;
            isCarFree[carIndex] = false;
        }

        /// <summary>
        /// Метод очищения карты и удаления всех машинок с карты
        /// </summary>
        public void ClearCars()
        {
            foreach (var car in _cars)
            {
                car.Finish -= this.CarFinished;
                Destroy(car.gameObject);
            }
            // Marks every slot active and free, so Update moves nothing until a car is started
            // again.
            for (int i = 0; i < isActiveCars.Length; i++)
            {
                isActiveCars[i] = true;
                isCarFree[i] = true;
            }
            _cars.Clear();
        }

        /// <summary>
        /// Метод - Обновление данных и перерисовка машинок
        /// </summary>
        private void Update()
        {
            for (int carIndex = 0; carIndex < _cars.Count; carIndex++)
            {
                if (!isActiveCars[carIndex] && !isCarFree[carIndex])
                {
                    _cars[carIndex].Move();
                }
            }
        }

        /// <summary>
        /// Метод - Проверяет есть ли машинки на пешеходном переходе
        /// </summary>
        /// <param name="crossWalkInstance">Экземпляр класса пешеходного перехода</param>
        /// <returns></returns>
        public bool isCarsOnCrossWalk(CrosswalkInstance crossWalkInstance)
        {
            foreach (var car in _cars)
            {
                foreach (var crossWalk in car._path.CrossWalks)
                {
                    if (crossWalk.CrossWalkInstance == crossWalkInstance)
                    {
                        // Writes this crosswalk's start and end parameters into the car before
                        // asking it, so the check uses this crosswalk even on a path with several.
                        // With start 0.4 and end 0.6, a car at 0.5 counts, but one at 0.405 does
                        // not because the start is padded by 0.01.
                        car.SetSemaphoreBezierPoints(crossWalk.SemaphoresBezierParam.StartSemaphoreBezierParam, crossWalk.SemaphoresBezierParam.EndSemaphoreBezierParam);
                        if (car.GetMovingOnCrossWalk())
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }
    }
}
