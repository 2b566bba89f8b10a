/*
 * Opens the app's store page for a review. Offline it shows an error info window. Otherwise it
 * asks the parent-control gate first, or goes straight to the store when _needControl is off.
 */
using UnityEngine;

public class LeaveFeedBackButton : MonoBehaviour
{
    [SerializeField]
    private bool _needControl = true;

	public void LeaveReviewClick() 
	{
		if (Application.internetReachability == NetworkReachability.NotReachable)
		{
			GameObject info = WindowManager.OpenWindow(WindowManager.eWindow.INFO);
			info.GetComponent<InfoWindow>().Init(InfoWindow.eType.ERROR);
		}
		else
		{
            if (_needControl)
            {
                ShowParentControl();
            }
            else
            {
                OnParentControlSuccess();
            }
		}
	}

	private void ShowParentControl()
	{
		GameObject parentControl = WindowManager.OpenWindow(WindowManager.eWindow.PARENT_CONTROL, false);
		parentControl.GetComponent<ParentControlWindow>().SetCallbacks(OnParentControlSuccess, OnParentControlFailed); 
	}
	
	private void OnParentControlFailed()
	{
		GameObject info = WindowManager.OpenWindow( WindowManager.eWindow.INFO );
		info.GetComponent<InfoWindow>().Init(InfoWindow.eType.PARENT_CONTROL_WRONG_NUMBER);
	}
	
	private void OnParentControlSuccess()
	{
        try
        {
            // Builds a market: URI from the bundle identifier; any exception from opening it shows
            // the error info window.
            Application.OpenURL("market://details?id=" + Application.bundleIdentifier);
        }
        catch
        {
            GameObject info = WindowManager.OpenWindow(WindowManager.eWindow.INFO);
            info.GetComponent<InfoWindow>().Init(InfoWindow.eType.ERROR);
        }
	}

}
