/*
 * Gates a sticker purchase behind the parent-control window. A purchase click opens that gate. A
 * correct answer starts the STICKERS purchase, and a wrong one opens an info window instead.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class BuyAllStickersWindow : Zenrivia.Window
{
    /// <summary>
    /// Set by SetCallbacks and null until then; while null, a completed purchase is reported to no
    /// one.
    /// </summary>
    private Action<List<StoreManager.ePurchase>> onSuccess;

    public void SetCallbacks(Action<List<StoreManager.ePurchase>> onSuccess)
    {
        this.onSuccess = onSuccess; 
    }

    public void PurchaseClick()
    {
        GameObject parentControl = WindowManager.OpenWindow(WindowManager.eWindow.PARENT_CONTROL, true);
        parentControl.GetComponent<ParentControlWindow>().SetCallbacks( OnParentControlSuccess, OnParentControlFaild );
    }

    void OnParentControlSuccess()
    {
        StoreManager.Instance.Purchase( StoreManager.ePurchase.STICKERS, OnCompletePurchase, null, null, false );
    }

    /// <summary>
    /// Forwards the purchase list unchanged to the stored callback.
    /// </summary>
    void OnCompletePurchase(List<StoreManager.ePurchase> purchases)
    {
        if (onSuccess != null)
        {
            onSuccess.Invoke( purchases );
        }
    }

    void OnParentControlFaild()
    {
        GameObject info = WindowManager.OpenWindow( WindowManager.eWindow.INFO, false );
        info.GetComponent<InfoWindow>().Init( InfoWindow.eType.PARENT_CONTROL_WRONG_NUMBER );
    }
}
