/*
 * Opens a support email draft. Offline it shows an error info window. Otherwise it goes through
 * the parent-control gate unless _needControl is off, then opens a mailto link with a localized
 * subject and an empty body.
 */
using UnityEngine;
using SmartLocalization;

public class SupportButton : MonoBehaviour
{
    [SerializeField]
    private bool _needControl = true;

    string MyEscapeURL (string url)
    {
        return WWW.EscapeURL(url).Replace("+","%20");
    }
	public void SupportClick() 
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
            string emailaddress = "Support@helpdesk.example";    

            string subject = MyEscapeURL(LanguageManager.Instance.GetTextValue("UI.Shop.Support"));
            string body = MyEscapeURL("");    
            // Any exception from building or opening the link shows the error info window instead.
            Application.OpenURL("mailto:" + emailaddress + "?subject=" + subject + "&body=" + body);
        }
        catch
        {
            GameObject info = WindowManager.OpenWindow(WindowManager.eWindow.INFO);
            info.GetComponent<InfoWindow>().Init(InfoWindow.eType.ERROR);
        }
	}
}
