/*
 * Serialized mission data: its type, its mode and the ordered steps played one after another.
 */
using System;
using System.Collections.Generic;

namespace MiniGames.Crosswalk
{
    [Serializable]
    public class Mission
    {
        public MissionType Type;
        public MissionMode Mode;
        public List<MissionStep> Steps;
    }
}
