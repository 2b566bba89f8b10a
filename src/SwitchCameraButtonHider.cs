/*
 * Deactivates itself on enable when at most one webcam exists.
 */
using UnityEngine;

public class SwitchCameraButtonHider : MonoBehaviour
{
	public void OnEnable()
	{
        if (WebCamTexture.devices.Length <= 1)
            gameObject.SetActive(false);
    }
}
