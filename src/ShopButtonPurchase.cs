/*
 * Starts a store purchase for the product set on this button. It first rules out three cases with
 * an info window: no internet, the product already bought, and stickers when all are already won.
 * On completion it shows a success message chosen by the button's own product.
 */
using System.Collections.Generic;
using UnityEngine;
using SmartLocalization;
public class ShopButtonPurchase : MonoBehaviour
{
    public StoreManager.ePurchase purchase;
    public UILabel label;

    void OnClick()
    {
        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            GameObject infoFail = WindowManager.OpenWindow(WindowManager.eWindow.INFO, false);
            infoFail.GetComponent<InfoWindow>().Init(InfoWindow.eType.ERROR);
            return;
        }

        // Checked in order; the first matching case shows its message and ends the click.
        if (CoreData.Instance.IsPurchased(purchase))
        {
            GameObject infoFail = WindowManager.OpenWindow(WindowManager.eWindow.INFO, false);
            infoFail.GetComponent<InfoWindow>().Init(InfoWindow.eType.ITEM_ALREADY_PURCHASED);
            return;
        }
        else if (purchase == StoreManager.ePurchase.STICKERS && CoreData.Instance.IsAllStickersWon())
        {
            GameObject infoFail = WindowManager.OpenWindow(WindowManager.eWindow.INFO, false);
            infoFail.GetComponent<InfoWindow>().Init(InfoWindow.eType.ALREADY_HAVE_ALL_STICKERS);
            return;
        }

        StoreManager.Instance.Purchase( purchase, OnCompletePurchase, null, null, true );
    }

    void OnCompletePurchase(List<StoreManager.ePurchase> purchases)
    {
        // An empty list shows nothing. The message depends on this button's purchase field, not on
        // the list contents, and products without a case show nothing.
        if (purchases.Count > 0)
        {
            switch (purchase)
            {
                case StoreManager.ePurchase.BACKS_PACK1:
                        StoreManager.Instance.ShowInfo(InfoWindow.eType.BUY_PACKS_SUCCESS);
                        break;
                case StoreManager.ePurchase.STICKERS:
                        StoreManager.Instance.ShowInfo(InfoWindow.eType.BUY_ALL_STICKERS_SUCCESS);
                        break;
                case StoreManager.ePurchase.MINIGAME_PACK1:
                case StoreManager.ePurchase.MINIGAME_PACK2:
                    StoreManager.Instance.ShowInfo(InfoWindow.eType.BUY_MINIGAME_PACK_SUCCESS);
                    break;
            }
        }
    }
}
