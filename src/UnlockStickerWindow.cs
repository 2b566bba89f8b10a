/*
 * Shows a popup for a locked sticker with two routes. Buying all stickers passes the stored
 * success callback on to the purchase window. Playing the sticker's minigame loads the main menu
 * set to open that minigame, after an unlock purchase if the minigame is still locked. Init must
 * run before either click handler.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

public class UnlockStickerWindow : Zenrivia.Window
{
	public UISprite spriteSticker;

	Action<List<StoreManager.ePurchase>> onSuccess;
	StickerDragDropItem _sticker;

	public void Init(StickerDragDropItem sticker, Action<List<StoreManager.ePurchase>> OnSuccess)
	{
		_sticker = sticker;
		// Sprite names are one-based, so numSticker 0 shows "1_0".
		spriteSticker.spriteName = string.Format("{0}_0", _sticker.numSticker + 1);
		spriteSticker.MakePixelPerfect();
		onSuccess = OnSuccess;
	}


	public void PurchaseClick()
	{
		GameObject go = WindowManager.OpenWindow(WindowManager.eWindow.BUY_ALL_STICKERS, true);
		BuyAllStickersWindow item = go.GetComponent<BuyAllStickersWindow>();
		item.SetCallbacks(onSuccess);
	}

	public void PlayMiniGameClick()
	{
		CoreData cd = CoreData.Instance;
		if (cd.IsMinigameUnlocked(_sticker.stickerData.miniGame))
		{
			LoadMinigameScene();
		}
		else
		{
			GameObject go = WindowManager.OpenWindow(WindowManager.eWindow.UNLCOK_BLOCK_OF_MINGAMES, true);
			UnlockMinigamesWindow item = go.GetComponent<UnlockMinigamesWindow>();
			item.Init(cd.PurchaseForMinigame(_sticker.stickerData.miniGame), OnCompletePurchaseBlockOfMinigames);
		}
	}

	/// <summary>
	/// The purchase list is ignored; any completion goes straight to loading.
	/// </summary>
	void OnCompletePurchaseBlockOfMinigames(List<StoreManager.ePurchase> purchases)
	{
		LoadMinigameScene();
	}

	void LoadMinigameScene()
	{
		CoreData.Instance.SetNumActiveLevel(_sticker.lastOpenedLevel);
		// The main menu scene is loaded, not the minigame scene itself; this stored start window
		// tells the menu which minigame window to open.
		CoreData.Instance.mainMenuStartWindow = CoreData.Instance.MainMenuWindowForMiniGame(_sticker.stickerData.miniGame);
		SceneFadeTransition.LoadLevel(CoreData.SceneNameForMiniGame(CoreData.eMiniGame.MAIN_MENU), true);
	}
}
