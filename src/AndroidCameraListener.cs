/*
 * Relays a camera status string received by PhotoTaken to every subscriber of the static
 * onPhotoTaken event.
 */
using UnityEngine;

public class AndroidCameraListener : MonoBehaviour {
    public delegate void SimpleEventHandler(string message);

    public static event SimpleEventHandler onPhotoTaken;

    public void PhotoTaken(string status) {
        if (onPhotoTaken != null) {
            onPhotoTaken(status);
        }
    }
}
