/*
 * A crosswalk lane between two anchor transforms; whether it is occupied comes from whether either
 * anchor has children.
 */
using System;
using UnityEngine;
using Random = UnityEngine.Random;

namespace MiniGames.Crosswalk
{
    [Serializable]
    public class Line
    {
        public Transform Start;
        public Transform End;

        public bool IsBusy
        {
            // Any child counts, including one whose destruction is still pending this frame.
            get { return Start.childCount > 0 || End.childCount > 0; }
        }

        public Vector3 Position(bool isStart)
        {
            return isStart ? Start.position : End.position;
        }
    }
}
