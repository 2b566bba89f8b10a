/*
 * Serialized list of missions, looked up by level index.
 */
using System;
using System.Linq;
using UnityEngine;

namespace MiniGames.Crosswalk
{
    [Serializable]
    public class MissionCollection : MonoBehaviour
    {
        [SerializeField] Mission[] _missions;

        public Mission GetMission(int level)
        {
            // Returns null for a negative or too-large level instead of throwing.
            return _missions.ElementAtOrDefault(level);
        }
    }
}
