/*
 * Level selection for one mini-game, in which levels come in groups of ten, each on a wheel with a
 * sticker that loads that group's last open level. Awake finds the highest unlocked level, builds
 * the sticker sprites and buttons, and locks every wheel past the one that holds that level. Start
 * scrolls to that wheel and rotates each wheel to its last open level. Update turns a single touch
 * that begins on a level icon into rotation of the icon's parent wheel. Back, by button or Escape,
 * returns to the mini-game list.
 */
using System.Linq;
using UnityEngine;
using System.Collections.Generic;

public class LevelSelectWindow : MonoBehaviour
{
	public CoreData.eMiniGame miniGame;
	public LevelSelectIcon[] levelIcons;
	public List<UISprite> stickers;
	public LevelButtonsWheel[] wheels;
	public UISprite[] childIcons;
	public MainMenu mainMenu;
	public int numInScroll;

	private Vector3 prevTouchPos;
	private bool isDrag;
	private LevelButtonsWheel activeWheel;

	private UIScrollView scrollView;


	private int lastOpenLevel;

	void Awake()
	{
		CoreData data = CoreData.Instance;
		// Ends holding the highest level index whose status is not LOCKED; stays 0 when nothing is
		// open.
		for (int i = 0; i < levelIcons.Length; i++)
		{
			var status = CoreData.Instance.GetLevelStatus(miniGame, i);
			if (status != CoreData.eLevelStatus.LOCKED)
				lastOpenLevel = i;
			levelIcons[i].Init(miniGame, i, status);
		}

		for(int i = 0; i < stickers.Count; i++)
		{
			bool gainWithoutHelp = true;
			for(int j = 0; j < 10; j++)
			{
				int levelNum = i * 10 + j;
				if(data.GetLevelStatus(miniGame, levelNum) != CoreData.eLevelStatus.COMPLETE_WITHOUT_HELP)
				{
					gainWithoutHelp = false;
					break;
				}
			}

			int baseMiniGames = CoreData.Instance.numMiniGame[miniGame];
			// Three stickers per mini-game offset: with numMiniGame 2 and i = 1 this gives 8, so
			// the sprite is big_8_1 when levels 10–19 are all COMPLETE_WITHOUT_HELP, else big_8_2.
			int stickerNum = (baseMiniGames * 3) + 1 + i;

			string text = "big_" + stickerNum + "_" + (gainWithoutHelp ? "1" : "2");

			stickers[i].spriteName = text;
			stickers[i].SetDimensions(444, 444);

			BoxCollider2D coll = stickers[i].gameObject.AddComponent<BoxCollider2D>();
			coll.isTrigger = true;
			stickers[i].ResizeCollider();

			// Only groups whose first level is at or below the last open level get a button: with
			// lastOpenLevel 13, stickers 0 and 1 are clickable and sticker 2 is not.
			if (i * 10 <= lastOpenLevel)
			{
				var button = stickers[i].gameObject.AddComponent<UIButton>();
				button.SetState(UIButtonColor.State.Normal, true);
				if (i == 0)
					button.onClick.Add(new EventDelegate(FirstStickerClick));
				else if (i == 1)
					button.onClick.Add(new EventDelegate(SecondStickerClick));
				else
					button.onClick.Add(new EventDelegate(ThirdStickerClick));
			}
		}

		foreach (var childicon in childIcons)
		{
			UISprite icon = childicon;
			icon.spriteName = childicon.gameObject.name;
			icon.SetDimensions(childicon.width, childicon.height);
			icon.depth = childicon.depth;
		}
		// Starts at the wheel after the one that holds the last open level; with 13 that is wheel
		// 2, whose levels 20–29 also lose interaction.
		for(int i = lastOpenLevel / 10 + 1; i < wheels.Length; i++)
		{
			wheels[i].DisableInteraction();
			for(int j = i * 10; j < i * 10 + 10; j++)
				levelIcons[j].DisableInteraction();
		}

		scrollView = GetComponentInChildren<UIScrollView>();
	}

	void OnEnable()
	{
		CoreData.Instance.activeMiniGame = miniGame;
		isDrag = false;
	}

	void Start()
	{
		int wheelNum = lastOpenLevel / 10;

		// Half a scroll per wheel: wheels 0, 1 and 2 map to 0, 0.5 and 1.
		scrollView.SetDragAmount((float)wheelNum / 2, 0, false);

		wheels[wheelNum].RotateToLevel(lastOpenLevel % 10);

		for(int i = 0; i < 3; i++)
		{
			if (i == wheelNum) continue;

			int lastOpenedLevelInWheel = LastOpenedLevelInWheel(i);

			wheels[i].RotateToLevel(lastOpenedLevelInWheel % 10);
		}
	}

	private int LastOpenedLevelInWheel(int numWheel)
	{
		// Falls back to the wheel's first level when all ten are locked, so rotation goes to slot
		// 0.
		int lastOpenLevelInWheel = numWheel * 10;

		for (int i = numWheel * 10; i < numWheel * 10 + 10; i++)
		{
			var status = CoreData.Instance.GetLevelStatus(miniGame, i);
			if (status != CoreData.eLevelStatus.LOCKED)
			{
				lastOpenLevelInWheel = i;
			}
		}

		return lastOpenLevelInWheel;
	}

	[ContextMenu("Grab Stickers")]
	private void GrabStickers()
	{
		UISprite[] sprites = gameObject.GetComponentsInChildren<UISprite>(true).Where(x => x.name == "sticker icon").ToArray();

		this.stickers.Clear();
		this.stickers.AddRange(sprites);
	}

	public void BackClick()
	{
		if (mainMenu.IsAnimated)
			return;

		float amount;
		// numInScroll 7 gives about 2.33 and scroll 1; 4 gives 1.33 and 0.5; 3 gives exactly 1 and
		// so 0.
		if (numInScroll / 3f > 2)
			amount = 1f;
		else if (numInScroll / 3f > 1)
			amount = .5f;
		else
			amount = 0f;

		mainMenu.ScrollAmount = amount;

		mainMenu.OpenWindow(MainMenu.eWindow.MINI_GAME_SELECT);
		GVStatistics.Instance.ExitFromPackOfMiniGamesEvent(numInScroll / 3, miniGame.ToString());
	}

	public void FirstStickerClick()
	{
		LoadLevel(LastOpenedLevelInWheel(0));
	}

	public void SecondStickerClick()
	{
		LoadLevel(LastOpenedLevelInWheel(1));
	}

	public void ThirdStickerClick()
	{
		LoadLevel(LastOpenedLevelInWheel(2));
	}

	private void LoadLevel(int level)
	{
		CoreData.Instance.SetNumActiveLevel(level);
		CoreData.Instance.activeMiniGame = miniGame;
		string sceneName = CoreData.SceneNameForMiniGame(miniGame);
		SceneFadeTransition.LoadLevel(sceneName, true);

		// Read back after SetNumActiveLevel so that statistics report the level CoreData stored.
		int levelNumberInMinigame = CoreData.Instance.nActiveLevel;
		GVStatistics.Instance.StartMiniGameEvent(
			miniGame.ToString(),
			levelNumberInMinigame,
			CoreData.Instance
				.GetLevelStatus(miniGame, levelNumberInMinigame).ToString(),
			GVStatistics.eStartMinigameLocation.MAIN_MENU);
	}

	public void ScrollToLevel(int numLevel)
    {
		// Keeps lastOpenLevel when it is the first level of a wheel and one above numLevel, so 10
		// against 9 stays 10; any other call adopts numLevel, which Start then scrolls to.
		lastOpenLevel = (lastOpenLevel - numLevel == 1 && lastOpenLevel % 10 == 0) 
			? lastOpenLevel 
			: numLevel;
    }
	void Update()
	{
		// A drag starts only when a single touch begins on a level icon whose parent is an enabled
		// wheel.
		if (Input.touches.Length == 1 && Input.touches[0].phase == TouchPhase.Began)
		{
			for (int i = 0; i < levelIcons.Length; i++)
			{
				if (UICamera.IsPressed(levelIcons[i].gameObject))
				{
					foreach (LevelButtonsWheel wheel in wheels)
					{
						if (!wheel.isDisabled && wheel.transform == levelIcons[i].transform.parent)
						{
							isDrag = true;
							prevTouchPos = UICamera.lastWorldPosition;
							activeWheel = wheel;
							activeWheel.BeginDrag();
							break;
						}
					}
				}
			}
		}

		if (isDrag)
		{
			Vector3 newTouchPos = UICamera.lastWorldPosition;

			Vector3 oldDirectionToCenter = (prevTouchPos - activeWheel.transform.position).normalized;
			Vector3 newDirectionToCenter = (newTouchPos - activeWheel.transform.position).normalized;

			// Change of the touch's angle around the wheel centre in degrees: a direction moving
			// from (1,0) to (0,1) gives 90.
			float angle = (Mathf.Atan2(newDirectionToCenter.y, newDirectionToCenter.x) -
				Mathf.Atan2(oldDirectionToCenter.y, oldDirectionToCenter.x)) * Mathf.Rad2Deg;

			if (angle != 0)
			{
				activeWheel.OnDrag(angle);
				// Moved only when the angle changed, so frames with no change keep measuring from
				// the last used point.
				prevTouchPos = newTouchPos;
			}
		}

		if (Input.touches.Length == 1 && Input.touches[0].phase == TouchPhase.Ended && isDrag)
		{
			isDrag = false;
			activeWheel.EndDrag();
		}
	}
	void LateUpdate()
	{
		if (Input.GetKeyDown(KeyCode.Escape))
		{
			// Escape acts only while this window is the active one.
			if (WindowManager.Instance.activeWindow == gameObject)
			{
				BackClick();
			}
		}
	}
}
