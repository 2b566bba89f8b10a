/*
 * Chooses a gameplay controller from a mission's type. Easy, Medium and Hard each get a new
 * EasyGamePlayController, and any other type throws ArgumentOutOfRangeException.
 */
using System;

namespace MiniGames.Crosswalk
{
    public class ControllerFactory
    {
        public GamePlayController GetController(Mission mission)
        {
            switch (mission.Type)
            {
                case MissionType.Easy:
                    return new EasyGamePlayController();
                case MissionType.Medium:
                    return new EasyGamePlayController();
                case MissionType.Hard:
                    return new EasyGamePlayController();
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
    }
}
