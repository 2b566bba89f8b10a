/*
 * Deactivates its object at Start on Android and on the Windows Store players for ARM, x64 and
 * x86.
 */
using UnityEngine;

public class HideIfAndroidOrWindows : MonoBehaviour
{
    private void Start()
    {
        switch (Application.platform)
        {
            case RuntimePlatform.Android:
            case RuntimePlatform.WSAPlayerARM:
            case RuntimePlatform.WSAPlayerX64:
			case RuntimePlatform.WSAPlayerX86:
				gameObject.SetActive(false);
                break;
        }
    }
}
