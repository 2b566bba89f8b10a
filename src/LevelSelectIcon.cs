/*
 * One level button that shows the icon matching its level status. When clicked while not locked
 * and no scene fade is running, it stores the level and minigame in CoreData, loads that
 * minigame's scene and sends a start-minigame statistic.
 */
using UnityEngine;

public class LevelSelectIcon : MonoBehaviour {

	public UISprite iconFullComplete;
	public UISprite iconCompleteWithHelp;
	public UISprite iconLock;
	public UISprite iconUnlocked;

	private int numLevel;
	private CoreData.eMiniGame miniGame;
	private bool initedColor;
    private CoreData.eLevelStatus mLevelStatus;

    public void Init(CoreData.eMiniGame MiniGame, int nLevel, CoreData.eLevelStatus levelStatus)
	{
		// Darkens the lock icon only once per component, so repeated Init calls don't compound it;
		// opaque white becomes 0.5 grey with alpha 0.75.
		if(!initedColor)
		{
			initedColor = true;
			iconLock.color = (iconLock.color + Color.black / 2f) / 2f;
		}
		
		numLevel = nLevel;
        miniGame = MiniGame;
        mLevelStatus = levelStatus;

		iconLock.gameObject.SetActive(levelStatus == CoreData.eLevelStatus.LOCKED);
		iconUnlocked.gameObject.SetActive(levelStatus == CoreData.eLevelStatus.OPEN);
		iconCompleteWithHelp.gameObject.SetActive(levelStatus == CoreData.eLevelStatus.COMPLETE_WITH_HELP);
		iconFullComplete.gameObject.SetActive(levelStatus == CoreData.eLevelStatus.COMPLETE_WITHOUT_HELP);

		// Only the locked case changes UIButton.enabled.
		if(iconLock.gameObject.activeSelf)
		{
			GetComponent<UIButton>().enabled = false;
		}
	}

	public void DisableInteraction()
	{
		GetComponent<PolygonCollider2D>().enabled = false;
	}

	public void OnClick()
	{
		if(!iconLock.gameObject.activeSelf)

		{
            // Clicks during a fade are ignored, so a second scene load isn't requested.
            if (!SceneFadeTransition.Fading)
            {
                AudioManager.PlaySound(AudioManager.eSound.MENU_LEVEL_BUTTON_CLICK);
                CoreData.Instance.SetNumActiveLevel(numLevel);
                CoreData.Instance.activeMiniGame = miniGame;
                SceneFadeTransition.LoadLevel(CoreData.SceneNameForMiniGame(miniGame), true);
                GVStatistics.Instance.StartMiniGameEvent(miniGame.ToString(), numLevel, mLevelStatus.ToString(), GVStatistics.eStartMinigameLocation.MAIN_MENU);
            }
		}
	}
}
