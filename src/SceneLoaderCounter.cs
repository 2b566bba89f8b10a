/*
 * Tracks scene loads: the current scene, whether the previous one was the shop, how often a
 * minigame was left for a non-minigame scene, and how often the shop was entered. It also offers
 * helpers that classify scene names. One instance persists across loads, and it is created on
 * first access if none exists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Object = UnityEngine.Object;

public class SceneLoaderCounter : MonoBehaviour
{
    [HideInInspector]
    public int MiniGameExits;

    [HideInInspector]
    public int ShopVisited;

    [HideInInspector]
    public bool PreviousSceneIsShop;

    [HideInInspector]
    public string CurrentSceneName;
    
    private static SceneLoaderCounter _instance;

    [SerializeField]
	private List<string> _miniGameScenesNames = new List<string>
	{
		"Memory",
		"Wagons",
		"ObjectSearch",
		"Puzzle",
		"Kitchen",
		"Professions",
		"Weather",
		"Maze",
		"ProfessionalHelp",
		"Words",
        "RightThing",
        "Crosswalk"
	};

	[SerializeField]
	private string ShopSceneName = "Shop";

	[SerializeField]
	private string _mainMenuSceneName = "MainMenu";
    
    [SerializeField]
    private string _creativeBackSelect = "CreativeBackSelect";

	[SerializeField]
	private string _transitionSceneName = "TransitionScene";

	public static SceneLoaderCounter Instance
	{
		get
		{
			// When none is set, creates a GameObject carrying the component; its Awake claims
			// _instance during creation.
			return _instance ?? (_instance = new GameObject("SceneLoaderCounter", typeof(SceneLoaderCounter)).GetComponent<SceneLoaderCounter>());
		}
	}

	private void Awake()
	{
		// A duplicate logs both ids and removes only its own component.
		if (_instance != null && _instance != this)
		{
		    Debug.LogFormat("There is copy of SceneLoaderCounter with id {0} but there is {1}", GetInstanceID(), Instance.GetInstanceID());
			Destroy(this);
		}
		else
		{
			_instance = this;
			DontDestroyOnLoad(gameObject);
		}
    }

    private static string[] ReadNames()
	{
	    return new string[0];
	}

	public bool IsShopScene(string sceneName)
	{
		return ShopSceneName == sceneName;
	}

	public void TrackLevelLoad(string sceneName)
	{
		// Loads of the transition scene are skipped, so A then TransitionScene then B counts as a
		// move from A to B.
		if (sceneName != this._transitionSceneName)
		{
			var lastSceneName = this.CurrentSceneName;
			this.PreviousSceneIsShop = lastSceneName == this.ShopSceneName;
			this.CurrentSceneName = sceneName;
			// For example, Puzzle to MainMenu increments MiniGameExits, but Puzzle to Maze does
			// not.
			if (this.IsMiniGameScene(lastSceneName) && !this.IsMiniGameScene(this.CurrentSceneName))
			{
				this.MiniGameExits++;
			}
			if (this.IsShopScene(this.CurrentSceneName))
			{
				this.ShopVisited++;
			}
		}
	}

	public bool IsMiniGameScene(string sceneName)
	{
		return _miniGameScenesNames.Contains(sceneName);
	}

	public bool IsMainMenu(string sceneName)
	{
		return sceneName == this._mainMenuSceneName;
	}
    
    public bool IsCreativeLocation(string sceneName)
    {
        return sceneName == this._creativeBackSelect;
    }

}
