/*
 * Scene component that lists a level's car paths by index.
 */
using UnityEngine;

namespace MiniGames.Crosswalk
{
    public class LevelPaths : MonoBehaviour
    {
	   
	   
		public Path[] PathContainer;
	
	   
        void Start()
        {
		   

        }

    }
}
