/*
 * Serialized store of wagon game levels, plus a tutorial level that defaults to two passengers
 * with tickets 1 and 2.
 */
using System.Collections.Generic;
using UnityEngine;

namespace MiniGames.Wagons {
    public class WagonConfig : MonoBehaviour {

        [SerializeField] private List<WagonGame.WagonLevel> _levels; 
        
        
        [SerializeField] private WagonGame.WagonLevel _tutorialLevel = new WagonGame.WagonLevel() {
            passengersCount = 2,
            ticketNumbers = new List<int>() {1,2}
        };

        public WagonGame.WagonLevel GetLevel(int index) {
            // Indexes the list directly, so an out-of-range index throws
            // ArgumentOutOfRangeException.
            return _levels[index];
        }

        public WagonGame.WagonLevel TutorialLevel {
            get { return _tutorialLevel; }
        }

        /// <summary>
        /// Returns the serialized list itself, so callers' changes alter this config.
        /// </summary>
        public List<WagonGame.WagonLevel> Levels {
            get { return _levels; }
        }
    }
}
