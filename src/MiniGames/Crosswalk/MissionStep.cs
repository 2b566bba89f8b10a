/*
 * One step's targets to spawn, and the side whose crosswalk's car light must turn red.
 */
using System;
using System.Collections.Generic;

namespace MiniGames.Crosswalk
{
    [Serializable]
    public class MissionStep
    {
        public List<Target> Targets;
        public Side CrosswalkSemaphoreToRed;
    }
}
