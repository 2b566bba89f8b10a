/*
 * Awake calls an empty bridge method, so this component does nothing when it wakes.
 */
using UnityEngine;

namespace DRARITEC.Lantern.Scripts.MainMenu.Minigames.PhotoPuzzle
{
    public class PhotoPuzzleDispatcher : MonoBehaviour
    {
        private void Awake()
        {
            BridgeToFPS();
        }

        public void BridgeToFPS()
        {
        }
    }
}
