/*
 * Drives a main-menu button for one mini-game. Start swaps each sticker sprite between two
 * variants according to how its block of ten levels was finished, then calls Init, which reads the
 * lock state and tints the button and its sprites; OnEnable repeats Init whenever the button is
 * shown. A click on an unlocked button logs a statistics event and opens that mini-game's
 * level-select window through mainMenu, while a locked one opens the purchase window.
 */
using System.Collections.Generic;
using UnityEngine;

public class MiniGameButton : MonoBehaviour
{
    public MainMenu mainMenu;
    /// <summary>
    /// Sticker i covers levels i*10 through i*10+9 of miniGame, so sticker 2 checks levels 20 to
    /// 29.
    /// </summary>
    public UISprite[] stickers;
    public CoreData.eMiniGame miniGame = CoreData.eMiniGame.MAZE;

    private bool unlocked;
    private Color hoverColor;
    private UIButton button;

    private void Start()
    {
        CoreData cd = CoreData.Instance;
        
        for (int i = 0; i < stickers.Length; i++)
        {
            // Stays true only if all ten levels are COMPLETE_WITHOUT_HELP; one level finished with
            // help or not finished picks the other variant.
            bool needVisible = true;
            
            for (int j = i*10; j < (i+1)*10; j++)
            {
                if (cd.GetLevelStatus(miniGame, j) != CoreData.eLevelStatus.COMPLETE_WITHOUT_HELP)
                {
                    needVisible = false;
                    break;
                }
            }
            
            string spriteName = stickers[i].spriteName;
            // The name's final character is replaced, "1" for a fully clean block and "2"
            // otherwise, so the name must be non-empty and both variants must exist.
            stickers[i].spriteName = spriteName.Substring(0, spriteName.Length-1) + (needVisible ? "1" : "2");
            stickers[i].MakePixelPerfect();
        }
        
        Init();
    }

    public void Init()
    {
        unlocked =  CoreData.Instance.IsMinigameUnlocked(miniGame);

        // The original hover colour is saved only on the first call, because locked calls
        // overwrite button.hover with gray and the colour would otherwise be lost for unlocking.
        if (button == null)
        {
            button = GetComponent<UIButton>();
            hoverColor = button.hover;
        }
        
        button.hover = unlocked ? hoverColor : Color.gray;
        button.defaultColor = unlocked ? Color.white : Color.gray;
        
        // Every UISprite under the button, stickers included, turns white when unlocked and gray
        // when locked.
        UISprite[] sprites = GetComponentsInChildren<UISprite>();
        foreach (UISprite sprite in sprites)
            sprite.color = unlocked ? Color.white : Color.gray;
    }

    void OnEnable()
    {
        Init();
    }

    public void OnClick()
    {
        AudioManager.PlaySound(AudioManager.eSound.MENU_ICON_CLICK);
        
        if (unlocked)
        {
            // The pack number is the parent name's last character parsed as an integer, so the
            // parent's name must end in a digit; "Pack3" gives 3.
            GVStatistics.Instance.OpenPackOfMiniGamesEvent(int.Parse(transform.parent.name.Substring(transform.parent.name.Length-1)), miniGame.ToString());
            
            // A miniGame value without a case opens no window, though the statistics event is
            // still sent.
            switch (miniGame)
            {
                case CoreData.eMiniGame.MAZE:
                    mainMenu.OpenWindow(MainMenu.eWindow.MAZE_LEVEL_SELECT);
                    break;
                case CoreData.eMiniGame.WEATHER:
                    mainMenu.OpenWindow(MainMenu.eWindow.WEATHER_LEVEL_SELECT);
                    break;
                case CoreData.eMiniGame.MEMORY:
                    mainMenu.OpenWindow(MainMenu.eWindow.MEMORY_LEVEL_SELECT);
                    break;
                case CoreData.eMiniGame.PUZZLE:
                    mainMenu.OpenWindow(MainMenu.eWindow.PUZZLE_LEVEL_SELECT);
                    break;
                case CoreData.eMiniGame.WAGONS:
                    mainMenu.OpenWindow(MainMenu.eWindow.WAGONS_LEVEL_SELECT);
                    break;
                case CoreData.eMiniGame.OBJECT_SEARCH:
                    mainMenu.OpenWindow(MainMenu.eWindow.OBJECT_SEARCH_LEVEL_SELECT);
                    break;
                case CoreData.eMiniGame.KITCHEN:
                    mainMenu.OpenWindow(MainMenu.eWindow.KITCHEN_LEVEL_SELECT);
                    break;
                case CoreData.eMiniGame.PROFESSIONS:
                    mainMenu.OpenWindow(MainMenu.eWindow.PROFESSIONS_LEVEL_SELECT);
                    break;
                case CoreData.eMiniGame.PROFESSIONAL_HELP:
                    mainMenu.OpenWindow(MainMenu.eWindow.PROFESSIONAL_HELP_LEVEL_SELECT);
                    break;
                case CoreData.eMiniGame.Words:
                    mainMenu.OpenWindow(MainMenu.eWindow.WORDS_LEVEL_SELECT);
                    break;
                case CoreData.eMiniGame.RightThing:
                    mainMenu.OpenWindow(MainMenu.eWindow.RIGHT_THING_LEVEL_SELECT);
                    break;
                case CoreData.eMiniGame.Crosswalk:
                    mainMenu.OpenWindow(MainMenu.eWindow.CROSSWALK_LEVEL_SELECT);
                    break;
            }
        }
        else
        {
            GVStatistics.Instance.OpenWindowBuyPackOfMiniGamesEvent(int.Parse(transform.parent.name.Substring(transform.parent.name.Length - 1)));
            
            GameObject window = WindowManager.OpenWindow(WindowManager.eWindow.BUY_BLOCK_OF_MINIGAMES, false);
            window.GetComponent<BuyMinigamesWindow>().Init(CoreData.Instance.PurchaseForMinigame(miniGame), OnCompletePurchaseBlockOfMinigames);
        }
    }

    void OnCompletePurchaseBlockOfMinigames(List<StoreManager.ePurchase> purchases)
    {
        // Turning the active window off and on runs OnEnable on its enabled components, so buttons
        // inside it re-run Init and show the new lock state.
        if (WindowManager.Instance.activeWindow != null)
        {
            WindowManager.Instance.activeWindow.SetActive(false);
            WindowManager.Instance.activeWindow.SetActive(true);
        }
    }
}
