/*
 * Keeps one flag per car slot on a path, sized from that path's maxCarOnPath and read or written
 * by index.
 */
using UnityEngine;

namespace MiniGames.Crosswalk
{
    public class SemaphoreStopPlace : MonoBehaviour
    {
        private bool[] _semaphoreStopPlace;
        [SerializeField] private LevelPaths _levelPaths;
        [SerializeField] private int _pathIndex;


        void Start()
        {
            // Without a LevelPaths reference the array stays null, and the getter then returns
            // null.
            if (_levelPaths != null)
            {
                _semaphoreStopPlace = new bool[_levelPaths.PathContainer[_pathIndex].maxCarOnPath];
            }
        }

        public bool[] GetSemaphoreStopPlaceState()
        {
            return _semaphoreStopPlace;
        }

        public void SetSemaphoreStopPlaceState(int index, bool state)
        {
            // index must be below the path's maxCarOnPath.
            _semaphoreStopPlace[index] = state;
        }
    }
}
