/*
 * Offers a minigame pack. Init shows the icon for the given pack and stores the success callback.
 * A purchase click opens the parent-control gate, and a correct answer starts the store purchase,
 * whose result goes to that callback. Failures surface as info windows.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using SmartLocalization;
using Zenrivia;


public class UnlockMinigamesWindow : Zenrivia.Window
{
    public GameObject[] icons;

    private StoreManager.ePurchase product;
    private Action<List<StoreManager.ePurchase>> onSuccess;

    
	/// <summary>
	/// icons needs at least two entries: index 0 for MINIGAME_PACK1, index 1 for any other product.
	/// </summary>
	public virtual void Init(StoreManager.ePurchase Product, Action<List<StoreManager.ePurchase>> OnSuccess)
	{
	    product = Product;

        foreach (GameObject icon in icons)
	    {
	        icon.SetActive(false);
	    }

        if (Product == StoreManager.ePurchase.MINIGAME_PACK1)
        {
            icons[0].SetActive(true);
        }
        else
        {
            icons[1].SetActive(true);
        }

        onSuccess = OnSuccess;
	}
	
	public override void Close()
	{
		base.Close();
	}

    public void PurchaseClick()
    {
        GameObject parentControl = WindowManager.OpenWindow(WindowManager.eWindow.PARENT_CONTROL, true);
        parentControl.GetComponent<ParentControlWindow>().SetCallbacks( OnParentControlSuccess, OnParentControlFail );
    }

    void OnParentControlSuccess()
    {
        StoreManager.Instance.Purchase(product, OnCompletePurchase, OnPurchaseFail, null, false);
    }

    void OnCompletePurchase(List<StoreManager.ePurchase> purchases)
    {
        if (onSuccess != null)
        {
            onSuccess.Invoke( purchases );
        }
    }

    void OnParentControlFail()
    {
        GameObject info = WindowManager.OpenWindow(WindowManager.eWindow.INFO, false);
        info.GetComponent<InfoWindow>().Init(InfoWindow.eType.PARENT_CONTROL_WRONG_NUMBER);
    }

    /// <summary>
    /// Offline shows the generic error. On Android, when WebManager.Id equals the device's unique
    /// id, the add-account prompt is shown. Otherwise nothing is shown.
    /// </summary>
    void OnPurchaseFail()
    {
        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            StoreManager.Instance.ShowInfo(InfoWindow.eType.ERROR);
        }
        else if (WebManager.Id == AndroidAuthManager.UniqueDeviceId
            && Application.platform == RuntimePlatform.Android)
        {
            StoreManager.Instance.ShowInfo(InfoWindow.eType.ADD_GOOGLE_ACCOUNT);
        }
    }
}
