/*
 * Runs the shop screen: it labels each purchase button with a localized caption holding its price,
 * and handles back navigation, restore and options. Captions first show "..." as the price. When
 * online, StoreManager is then asked for price strings and the labels are rewritten with them; a
 * failed request puts the placeholders back.
 */
using Zenrivia;
using SmartLocalization;
using System.Collections.Generic;
using UnityEngine;
using UniRx;

public class ShopWindow : MonoBehaviour
{
    public List<ShopButtonPurchase> scrollButtons;

    /// <summary>
    /// Every button in scrollButtons must have its purchase here, because the caption lookups index
    /// this map directly and would throw otherwise.
    /// </summary>
    private Dictionary<StoreManager.ePurchase, string> _localizationKeys = new Dictionary<StoreManager.ePurchase, string>()
    {
        { StoreManager.ePurchase.BACKS_PACK1, "UI.Shop.CreativeLocationScroll.Pack1" },
        { StoreManager.ePurchase.MINIGAME_PACK2, "UI.Shop.Minigames.Scroll.Pack2" },
        { StoreManager.ePurchase.MINIGAME_PACK1, "UI.Shop.Minigames.Scroll.Pack1" },
        { StoreManager.ePurchase.STICKERS, "UI.Shop.StickerPackScroll.Pack1" },
    };

    void Awake()
    {
        ShowDefaults();

        if (Application.internetReachability != NetworkReachability.NotReachable)
        {
            // ShowDefaults doubles as the failure callback.
            StoreManager.Instance.RequestDescriptions(OnSuccessQueryInventory, ShowDefaults);
        }
    }

    private void OnSuccessQueryInventory( Dictionary<StoreManager.ePurchase, string> dict )
    {
        foreach (var scrollButton in scrollButtons)
        {
            // A product missing from the store reply keeps its "..." caption and only logs a
            // warning.
            if (dict.ContainsKey(scrollButton.purchase))
            {
                string priceString = dict[scrollButton.purchase];
                scrollButton.label.text = string.Format(LanguageManager.Instance.GetTextValue(_localizationKeys[scrollButton.purchase]), FormatString(priceString));
            }
            else
            {
                Debug.LogWarningFormat("ShopWindow.OnSuccessQueryInventory() don't exist purchase in availble purchases! For {0}", scrollButton.purchase);
            }
        }
    }

    private void ShowDefaults()
    {
        foreach (var scrollButton in scrollButtons)
        {
            scrollButton.label.text = string.Format(LanguageManager.Instance.GetTextValue(_localizationKeys[scrollButton.purchase]), "...");
        }
    }
    
    /// <summary>
    /// Copies the price string, replacing each ruble sign (U+20BD) with "руб."; for example "99 ₽"
    /// becomes "99 руб.". Only characters above 0x7F are tested, so ASCII passes through untouched.
    /// </summary>
    private string FormatString(string str)
    {
        string res = string.Empty;
        for( int i = 0; i < str.Length; ++i )
        {
            char letter = str[i];
            if (letter > 0x7F)
            {
                var hexCode = ((int)letter).ToString("x4");
                if (hexCode == "20bd") // рубли
                {
                    res += "руб.";
                    continue;
                }
            }
            res += letter;
        }
        return res;
    }

    public void BackClick()
    {
        // From the creative location it returns to "CreativeBackSelect"; from anywhere else it
        // goes to the main menu scene.
        string levelName = CoreData.Instance.activeMiniGame == CoreData.eMiniGame.CREATIVE_LOCATION ? "CreativeBackSelect" : CoreData.SceneNameForMiniGame( CoreData.eMiniGame.MAIN_MENU );
        SceneFadeTransition.LoadLevel(levelName, true );
    }

    void Update()
    {
        // Escape acts as Back only while no window is open over the shop.
        if (Input.GetKeyDown(KeyCode.Escape) && !WindowManager.Instance.activeWindow)
            BackClick();
    }

    public void RestorePurchasesClick()
    {
        StoreManager.Instance.RestorePurchases(OnSuccessRestore, onFailedRestore);
    }

    public void OpenOptions()
    {
        WindowManager.OpenWindow(WindowManager.eWindow.OPTIONS, false);
        GVStatistics.Instance.OpenSettingsEvent();
    }

    private void OnSuccessRestore(List<StoreManager.ePurchase> purchases)
    {
        StoreManager.Instance.ShowInfo( InfoWindow.eType.RESTORE_PURCHASE_SUCCESS );
    }

    private void onFailedRestore()
    {
        // Offline failures get the generic error message; online ones get the restore-failed
        // message.
        StoreManager.Instance.ShowInfo( (Application.internetReachability == NetworkReachability.NotReachable) ? InfoWindow.eType.ERROR : InfoWindow.eType.RESTORE_PURCHASE_FAILD );
    }
}
