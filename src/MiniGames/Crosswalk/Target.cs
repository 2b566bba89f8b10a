/*
 * Serializable pairing of a Character with the Sides it crosses between.
 */
using System;

namespace MiniGames.Crosswalk
{
    [Serializable]
    public class Target
    {
        public Character Character;
        public Side From;
        public Side To;
    }
}
