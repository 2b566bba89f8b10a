/*
 * Fills an info window's message label with the localized text for one of a fixed set of notice
 * kinds. Init reads the text from LanguageManager at the moment it is called, so a later language
 * change does not update a label that is already set.
 */
using System;
using SmartLocalization;

/// <summary>
/// Окно информирования пользователя.
/// </summary>
public class InfoWindow: Zenrivia.Window
{
    public UILabel labelMessage;

    /// <summary>
    /// Each of the sixteen eType members has its own case. A value outside them, such as an int 16
    /// cast to eType, reaches the default and throws ArgumentOutOfRangeException, leaving the label
    /// unchanged.
    /// </summary>
    public void Init(eType infoType)
    {
        switch (infoType)
        {
            case eType.ERROR:
                // The generic ERROR value shows the no-internet message.
                labelMessage.text = LanguageManager.Instance.GetTextValue(LocalizationKeys.Info.ErrorNoInternet);
                break;
            case eType.PARENT_CONTROL_WRONG_NUMBER:
                labelMessage.text = LanguageManager.Instance.GetTextValue(LocalizationKeys.Info.ParentControlWrongNumber);
                break;
            case eType.BUY_ALL_STICKERS_SUCCESS:
                labelMessage.text = LanguageManager.Instance.GetTextValue(LocalizationKeys.Info.BuyAllStickersSuccess);
                break;
            case eType.BUY_PACKS_SUCCESS:
                labelMessage.text = LanguageManager.Instance.GetTextValue(LocalizationKeys.Info.BuyPacksSuccess);
                break;
            case eType.BUY_MINIGAME_PACK_SUCCESS:
                labelMessage.text = LanguageManager.Instance.GetTextValue(LocalizationKeys.Info.BuyMiniGamePackSuccess);
                break;
            case eType.ITEM_ALREADY_PURCHASED:
                labelMessage.text = LanguageManager.Instance.GetTextValue(LocalizationKeys.Info.ItemAlreadyPurchased);
                break;
            case eType.RESTORE_PURCHASE_SUCCESS:
                labelMessage.text = LanguageManager.Instance.GetTextValue(LocalizationKeys.Info.RestorePurchaseSuccess);
                break;
            case eType.RESTORE_PURCHASE_FAILD:
                labelMessage.text = LanguageManager.Instance.GetTextValue(LocalizationKeys.Info.RestorePuchaseFail);
                break;
            case eType.ALREADY_HAVE_ALL_STICKERS:
                labelMessage.text = LanguageManager.Instance.GetTextValue(LocalizationKeys.Info.AlreadyHaveAllStickers);
                break;
            case eType.ADD_GOOGLE_ACCOUNT:
                labelMessage.text = LanguageManager.Instance.GetTextValue(LocalizationKeys.Info.AddGoogleAccount);
                break;
            case eType.PHOTO_ERROR:
                labelMessage.text = LanguageManager.Instance.GetTextValue(LocalizationKeys.Info.PhotoError);
                break;
            case eType.CAMERA_ERROR:
                labelMessage.text = LanguageManager.Instance.GetTextValue(LocalizationKeys.Info.CameraError);
                break;
            case eType.CAMERA_PERMISSION_ERROR:
                labelMessage.text = LanguageManager.Instance.GetTextValue(LocalizationKeys.Info.CameraPermissionError);
                break;
            // SAVE_PERMISSION_ERROR reads the NoStoragePermission key, whose name does not follow
            // the enum member's name.
            case eType.SAVE_PERMISSION_ERROR:
                labelMessage.text = LanguageManager.Instance.GetTextValue(LocalizationKeys.Info.NoStoragePermission);
                break;
            case eType.ASK_CONTACT_PERMISSION:
                labelMessage.text = LanguageManager.Instance.GetTextValue(LocalizationKeys.Info.AskContactPermission);
                break;
            case eType.DECLINE_CONTACT_PERMISSION_INFO:
                labelMessage.text = LanguageManager.Instance.GetTextValue(LocalizationKeys.Info.DeclineContactPermission);
                break;
            default:
                throw new ArgumentOutOfRangeException("infoType", infoType, null);
        }
    }

    /// <summary>
    /// Members take implicit values 0 to 15 in declaration order, so inserting one in the middle
    /// renumbers every member after it. A new member also needs a case in Init, or Init throws for
    /// it.
    /// </summary>
    public enum eType
    {
        ERROR,
        PARENT_CONTROL_WRONG_NUMBER,
        BUY_ALL_STICKERS_SUCCESS,
        BUY_PACKS_SUCCESS,
        BUY_MINIGAME_PACK_SUCCESS,
        ITEM_ALREADY_PURCHASED,
        RESTORE_PURCHASE_SUCCESS,
        RESTORE_PURCHASE_FAILD,
        ALREADY_HAVE_ALL_STICKERS,
        ADD_GOOGLE_ACCOUNT,
        PHOTO_ERROR,
        CAMERA_ERROR,
        CAMERA_PERMISSION_ERROR,
        SAVE_PERMISSION_ERROR,
        ASK_CONTACT_PERMISSION,
        DECLINE_CONTACT_PERMISSION_INFO,
    }
}
