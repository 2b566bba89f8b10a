/*
 * Runs the level-complete dialog. Init shows the dialog, starts the fly-in sound loop, plays the
 * icon tween that matches whether help was used, and may open the sticker window. Restart and Next
 * handlers come from IWinDialogCallbacks. They are attached in OnEnable, so SetCallbacks must
 * happen before the object is enabled. Each Fire method invokes its event and then detaches the
 * callbacks. Escape fires the back event.
 */
using System;
using UnityEngine;
using System.Collections;
using UniRx;

public class WinDialog : MonoBehaviour, IWinDialog 
{
    public TweenPosition tweenCompleteWithoutHelp;
    public TweenPosition tweenCompleteWithHelp;
	public ITweenPosition telvavelTweenPosition;
	
	TweenPosition activeTween;

    private event Action RestartClicked;
	
    private event Action NextClicked;
	
	public event Action BackClicked;

    private IWinDialogCallbacks _callbacks;

    private void Update()
    {
        if(Input.GetKeyDown(KeyCode.Escape))
			FireBackClicked();
    }

    public void Init(bool completeWithHelp)
    {
        // On active level 29, the parents of any buttons whose parent is named "Button Play Next"
        // are deactivated, including inactive ones.
        if (CoreData.Instance.nActiveLevel == 29) 
		{
			UIButton[] btns = gameObject.GetComponentsInChildren<UIButton>(true);
			foreach(var e in btns) 
			{
				if (e.transform.parent.name == "Button Play Next") 
				{
					e.transform.parent.gameObject.SetActive(false);
				}
			}
		}

        gameObject.SetActive(true);

		if (telvavelTweenPosition == null)
			telvavelTweenPosition = GetComponentInChildren<ITweenPosition>();

		// Stopping earlier coroutines keeps a repeated Init from running two sound loops.
		StopAllCoroutines();
		StartCoroutine(PlayTelvavelFlySound());

		activeTween = completeWithHelp ? tweenCompleteWithHelp : tweenCompleteWithoutHelp;
		tweenCompleteWithHelp.gameObject.SetActive(completeWithHelp);
		tweenCompleteWithoutHelp.gameObject.SetActive(!completeWithHelp);
		// Resetting before PlayForward replays the icon animation from its start on every Init.
		activeTween.ResetToBeginning();
		activeTween.PlayForward();

        // Opens the sticker window once this level's block of ten is all won without help; the
        // statistic records whether a hint was used.
        CheckAndShowWinStickerWindow();
        GVStatistics.Instance.CompleteGameEvent(CoreData.Instance.activeMiniGame.ToString(), CoreData.Instance.nActiveLevel, completeWithHelp);
    }
    
    public void SetCallbacks(IWinDialogCallbacks winDialogCallbacks)
    {
        _callbacks = winDialogCallbacks;
    }

    public IObservable<Unit> Show()
    {
        return Observable.Empty<Unit>()
                         .DoOnSubscribe(() => gameObject.SetActive(true));
    }

    /// <summary>
    /// Callbacks are attached on every enable and removed on disable. This pairing keeps the same
    /// handler from being added twice.
    /// </summary>
    private void OnEnable()
    {
        if (_callbacks != null)
        {
            RestartClicked += _callbacks.Restart;
            NextClicked += _callbacks.NextLevel;
        }
    }

    private void OnDisable()
    {
        Unsubscribe();
    }

    /// <summary>
    /// Removes only the Restart and Next handlers. BackClicked keeps whatever was added to it from
    /// outside.
    /// </summary>
    private void Unsubscribe()
    {
        if (_callbacks != null)
        {
            RestartClicked -= _callbacks.Restart;
            NextClicked -= _callbacks.NextLevel;
        }
    }

    private void OnDestroy()
    {
        RestartClicked = null;
        NextClicked = null;
    }
	
	// Return true if sticker won
	private bool CheckAndShowWinStickerWindow(){
		CoreData cdata = CoreData.Instance;
		if (!cdata.numMiniGame.ContainsKey(cdata.activeMiniGame)) {
			Debug.LogWarning("!coreData.numMiniGame.ContainsKey(coreData.activeMiniGame)", null);
			return false;
		}
		// Each mini-game owns three stickers, one per block of ten levels. Example: mini-game
		// number 2, level 14 gives 2*3 + 14/10 = 7, and the loop below checks levels 10 to 19.
		int numSticker = cdata.numMiniGame[cdata.activeMiniGame] * 3 + cdata.nActiveLevel / 10;
		// Check already show window
		if (cdata.IsStickerWon (numSticker))
			return false;
		
		bool bWinSticker = true;
		for (int i=(cdata.nActiveLevel/10)*10; i<((cdata.nActiveLevel/10)+1)*10; i++) {
			if(cdata.GetLevelStatus(cdata.activeMiniGame,i) != CoreData.eLevelStatus.COMPLETE_WITHOUT_HELP) {
				bWinSticker = false;
				break;
			}
		}
		// if won sticker
		if(bWinSticker) {
			// Saved in CoreData
			cdata.WinSticker(numSticker);
			GameObject stickerWin = WindowManager.OpenWindow(WindowManager.eWindow.WIN_STICKER,false);
			WinStickerWindow win = stickerWin.GetComponent<WinStickerWindow>();
			win.Init (numSticker);
			return true;
		}
		return false;
	}

    /// <summary>
    /// Plays the sound once at once. It then finds the first looping iTween under the telvavel
    /// object and plays the sound again each time that tween goes from stopped to running.
    /// </summary>
    private IEnumerator PlayTelvavelFlySound()
    {
		AudioManager.PlaySound(AudioManager.eSound.TELVAVEL_FLY_IN_WIN_DIALOG);

		iTween tween = null;
		iTween[] tweens = telvavelTweenPosition.GetComponentsInChildren<iTween>();
		foreach(var t in tweens)
			if (t.loopType == iTween.LoopType.loop) 
			{
				tween = t;
				break;
			}

		while(true)
		{
			while(!tween.isRunning)
				yield return null;

			AudioManager.PlaySound(AudioManager.eSound.TELVAVEL_FLY_IN_WIN_DIALOG);

			while(tween.isRunning)
				yield return null;
        }
    }

	public void HideLevelCompleteIcon()
	{
		// Uses the tween chosen by the last Init.
		activeTween.PlayReverse();
	}

    public void Hide()
    {
        gameObject.SetActive(false);
        StopAllCoroutines();
    }

    /// <summary>
    /// After firing, the handlers are detached, so later clicks do nothing until the dialog is
    /// enabled again.
    /// </summary>
    public void FireRestartClicked()
    {
        if (RestartClicked != null)
        {
            RestartClicked();
            Unsubscribe();
        }
    }

    public void FireNextClicked()
    {
        if (NextClicked != null)
        {
            NextClicked();
            Unsubscribe();
        }
    }

	public void FireBackClicked()
	{
		if (BackClicked != null)
		{
			BackClicked();
			Unsubscribe();
		}
	}
}
