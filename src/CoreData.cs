/*
 * Keeps the player's progress and creative-location layouts in one singleton that lasts across
 * scenes, and stores them with BinaryFormatter in two files under Application.persistentDataPath.
 * The Instance getter creates the object on first use. Awake builds fresh records keyed by
 * WebManager.Id, then Load swaps in the saved record for that id, or else the first saved one.
 * Each file holds a list of records for several ids, and Save puts the current records back into
 * those lists before writing both files. The other methods read or change level statuses, tutorial
 * flags, stickers and purchases on the current record, and several of them save straight away.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;
using System.Linq;

public class CoreData : MonoBehaviour {

    /// <summary>
    /// Java class that IsTablet loads through AndroidJavaClass to ask the device for its form
    /// factor.
    /// </summary>
    public const string ANDROID_PLUGIN_CLASS_NAME = "zenrivia.mult.i.androidnotifications.PluginsActivity";

    /// <summary>
    /// Length of every per-game status array, and the upper bound that SetNumActiveLevel and
    /// SetLevelStatus enforce.
    /// </summary>
    public const int NUM_LEVELS = 30;
    public const int NUM_CREATIVE_LOCATION_BACKGROUNDS = 7;

    /// <summary>
    /// The order matters: SetLevelStatus compares values with "&lt;", so a status can only move
    /// down this list, from LOCKED toward COMPLETE_WITHOUT_HELP.
    /// </summary>
    public enum eLevelStatus
    {
        LOCKED,
        OPEN,
        COMPLETE_WITH_HELP,
        COMPLETE_WITHOUT_HELP
    }

    /// <summary>
    /// One player's saved record. Instances are stored in a list and told apart by playerId, so
    /// several ids can share one file.
    /// </summary>
    [System.Serializable]
    public class PlayerData
    {
        /// <summary>
        /// Each array holds one status per level, indexed from 0. GetListStatuses rebuilds any of
        /// them that is null or empty before use.
        /// </summary>
        public eLevelStatus[] mazeLevelStatuses = new eLevelStatus[NUM_LEVELS];
        public eLevelStatus[] weatherLevelStatuses = new eLevelStatus[NUM_LEVELS];
        public eLevelStatus[] memoryLevelStatuses = new eLevelStatus[NUM_LEVELS];
        public eLevelStatus[] puzzleLevelStatuses = new eLevelStatus[NUM_LEVELS];
        public eLevelStatus[] wagonsLevelStatuses = new eLevelStatus[NUM_LEVELS];
        public eLevelStatus[] objectSearchLevelStatuses = new eLevelStatus[NUM_LEVELS];
        public eLevelStatus[] kitchenLevelStatuses = new eLevelStatus[NUM_LEVELS];
        public eLevelStatus[] professionsLevelStatuses = new eLevelStatus[NUM_LEVELS];
        public eLevelStatus[] professionalHelpLevelStatuses = new eLevelStatus[NUM_LEVELS];
        public eLevelStatus[] wordLevelStatuses = new eLevelStatus[NUM_LEVELS];
        public eLevelStatus[] rightThingLevelStatuses = new eLevelStatus[NUM_LEVELS];
        public eLevelStatus[] crosswalkLevelStatuses = new eLevelStatus[NUM_LEVELS];
        public bool bMazeTutorialComplete;
        public bool bWeatherTutorialComplete;
        public bool bMemoryTutorialComplete;
        public bool bPuzzleTutorialComplete;
        public bool bWagonsTutorialComplete;
	public bool bObjectSearchComplete;
        public bool bKitchenTutorialComplete;
        public bool bProfessionsTutorialComplete;
        public bool bProfessionalHelpTutorialComplete;
        public bool bWordTutorialComplete;
        public bool bRightThingTutorialComplete;
        public bool bCrosswalkTutorialComplete;
        /// <summary>
        /// Sticker numbers the player has won. WinSticker keeps each number once, and
        /// IsAllStickersWon counts them.
        /// </summary>
        public List<int> numWonStickers = new List<int>();
        public List<StoreManager.ePurchase> purchases = new List<StoreManager.ePurchase>();
        /// <summary>
        /// Overwritten with AudioManager's volumes on every SavePlayerData call.
        /// </summary>
        public float sfxVolume = -1;
        public float musicVolume = -1;
        public bool isRestoredAtStart = false;
        /// <summary>
        /// Set by SavePurchases to the list size each time it adds a new purchase.
        /// </summary>
        public int maxPurchasesCountInHistory = 0;
        public string playerId;
        public string lastBundleId;

        public PlayerData() { }
        public PlayerData(string currentId)
        {
            playerId = currentId;
            lastBundleId = String.Empty;
        }
    }

    /// <summary>
    /// Sticker placement for one location, looked up by numLocation through GetLocationData or
    /// GetPhotoLocationData.
    /// </summary>
    [System.Serializable]
    public class LocationData
    {
        public int numLocation;
        public List<int> numStickers = new List<int>();
        public List<float> posX = new List<float>();
        public List<float> posY = new List<float>();
        public List<int> depth = new List<int>();

        public LocationData() { }
    }

    /// <summary>
    /// One player's creative-location data, matched by playerId in the same way as PlayerData.
    /// </summary>
    [System.Serializable]
    public class CreativeLocationsData
    {
        public string playerId;
        public List<LocationData> locations = new List<LocationData>();
        public List<LocationData> photoLocations = new List<LocationData>();

        public CreativeLocationsData() { }
        public CreativeLocationsData(string currentId)
        {
            playerId = currentId;
        }
    }

    public enum eMiniGame
    {
        NONE,
        MAIN_MENU,
        CREATIVE_LOCATION,
        MAZE,
        WEATHER,
        MEMORY,
        PUZZLE,
        WAGONS,
        OBJECT_SEARCH,
        KITCHEN,
        PROFESSIONS,
        PROFESSIONAL_HELP,
        Words,
        RightThing,
        Crosswalk
    }

    /// <summary>
    /// Twelve mini-games that hold levels. IsAllStickersWon uses only the entry count, 12 × 3 = 36
    /// stickers.
    /// </summary>
    public readonly Dictionary<eMiniGame, int> numMiniGame = new Dictionary<eMiniGame, int>()
    {
        { eMiniGame.KITCHEN, 0 },
        { eMiniGame.MEMORY, 1 },
        { eMiniGame.PUZZLE, 2 },
        { eMiniGame.OBJECT_SEARCH, 3 },
        { eMiniGame.WAGONS, 4 },
        { eMiniGame.PROFESSIONS, 5 },
        { eMiniGame.MAZE, 6 },
        { eMiniGame.WEATHER, 7 },
        { eMiniGame.PROFESSIONAL_HELP, 8 },
        { eMiniGame.Words, 9 },
        { eMiniGame.RightThing, 10 },
        { eMiniGame.Crosswalk, 11 },
    };

    public bool isTutorial;
    public eMiniGame activeMiniGame;
    public MainMenu.eWindow mainMenuStartWindow;
    //Active mini-game info
    public int nActiveLevel { get; private set; }
    public CreativeLocationsData creativeLocationsData { get; private set; }

    /// <summary>
    /// True only when the record has both mini-game packs and BACKS_PACK1. It is false while no
    /// record or purchase list exists.
    /// </summary>
    public bool BoughtAllMinigames
    {
        get
        {
            return playerData != null && playerData.purchases != null &&
            playerData.purchases.Contains(StoreManager.ePurchase.MINIGAME_PACK1) &&
            playerData.purchases.Contains(StoreManager.ePurchase.MINIGAME_PACK2) &&
            playerData.purchases.Contains(StoreManager.ePurchase.BACKS_PACK1);
        }
    }
    private List<CreativeLocationsData> creativeLocationsDataList;
    private List<PlayerData> playerDataList;
    private PlayerData playerData;

    /// <summary>
    /// Set only by the Instance getter. Awake compares against it to remove extra copies of the
    /// component.
    /// </summary>
    private static CoreData instance = null;

    public static CoreData Instance
    {
        get
        {
            // The first access creates a new GameObject. AddComponent runs Awake before the field
            // is assigned, so fresh records exist by the time Load reads the files.
            if (instance == null)
            {
                instance = (new GameObject("CoreData")).AddComponent<CoreData>();
                Debug.Log("Start load core data");
                instance.Load();
            }
            return instance;
        }
    }

    public bool isTablet { get; private set; } 

    /// <summary>
    /// Sets up the fresh current records and puts each into its own list, so Save and Load always
    /// have a list to work with. DontDestroyOnLoad keeps the object, and with it the loaded data,
    /// alive across scene changes.
    /// </summary>
    void Awake()
    {
        // Once the singleton exists, any other CoreData component removes itself here, and its
        // fields are never set up.
        if (instance != this && instance != null)
        {
            Destroy(this);
            return;
        }
        playerData = new PlayerData(WebManager.Id);
        creativeLocationsData = new CreativeLocationsData(WebManager.Id);
        playerDataList = new List<PlayerData>();
        playerDataList.Add(playerData);
        creativeLocationsDataList = new List<CreativeLocationsData>();
        creativeLocationsDataList.Add(creativeLocationsData);
        isTablet = IsTablet();
        DontDestroyOnLoad(gameObject);
    }

    /// <summary>
    /// Before the lists are written, removes entries whose playerId equals the new record's id,
    /// then adds the new record at the end. The current record is usually already in the list, so
    /// it is taken out and put back last.
    /// </summary>
    void UpdateDataLists(PlayerData newPlayerData, CreativeLocationsData newCreativeLocation)
    {
        int count = playerDataList.Count;
        for (int index = 0; index < count; index++)
        {
            if (playerDataList[index].playerId == newPlayerData.playerId)
            {
                playerDataList.Remove(playerDataList[index]);
                // The list has shrunk by one, so the loop bound shrinks with it to avoid reading
                // past the end.
                count -= 1;
            }
        }
        playerDataList.Add(newPlayerData);

        count = creativeLocationsDataList.Count;
        for (int index = 0; index < count; index++)
        {
            if (creativeLocationsDataList[index].playerId == newCreativeLocation.playerId)
            {
                creativeLocationsDataList.Remove(creativeLocationsDataList[index]);
                count -= 1;
            }
        }
        creativeLocationsDataList.Add(newCreativeLocation);
    }

    public PlayerData GetPlayerData()
    {
        return playerData;
    }

    /// <summary>
    /// Replaces the current records with fresh ones for WebManager.Id and deletes both files. The
    /// in-memory lists keep their entries until the next Save swaps out the ones that share the
    /// current id.
    /// </summary>
    public void Reset()
    {
        playerData = new PlayerData(WebManager.Id);
        creativeLocationsData = new CreativeLocationsData(WebManager.Id);
        DeleteSaveData();
    }

    /// <summary>
    /// File.Delete does not throw when the file is missing, so this also works before anything has
    /// been saved.
    /// </summary>
    public static void DeleteSaveData()
    {
        File.Delete(Application.persistentDataPath + "/playerData.dat");
        File.Delete(Application.persistentDataPath + "/creativeLocationsData.dat");
    }

    /// <summary>
    /// Reads each file into its list and then picks the current record. A record whose playerId
    /// equals WebManager.Id wins. Otherwise the first record is used, keeping its own id. For
    /// example, with stored ids a and b and current id c, record a becomes current, and later saves
    /// update entry a. When a file is missing, the fresh records from Awake remain.
    /// </summary>
    void Load()
    {
        var currentId = WebManager.Id;
        BinaryFormatter bf = new BinaryFormatter();
        FileStream file;

        string filePath = Application.persistentDataPath + "/playerData.dat";
        Debug.LogFormat("Try to get file: {0}", filePath);
        if(File.Exists(filePath))
        {
            Debug.LogFormat("File exists: {0}", filePath);
            file = File.Open(filePath, FileMode.Open);
            try
            {
                playerDataList = (List<PlayerData>)bf.Deserialize(file);
            }
            catch (Exception e)
            {
                // A corrupt or cut-short file is skipped: the fresh data from Awake stays, and
                // the next save writes over the file.
                Debug.LogWarningFormat("Can't read file: {0}: {1}", filePath, e.Message);
            }

            // If deserialization failed, the list is still the one from Awake, which holds the
            // fresh record for the current id, so this search finds it.
            var isFound = false;
            foreach(var data in playerDataList)
            {
                if (data.playerId == currentId)
                {
                    Debug.LogFormat("Restore data for player: {0}", currentId);
                    playerData = data;
                    isFound = true;
                    break;
                }
            }
            if(!isFound)
            {
                Debug.LogWarningFormat("Didn't find data for player: {0}", currentId);
                // The loaded list can be empty; FirstOrDefault then gives null and the fresh
                // record stays.
                var firstData = playerDataList.FirstOrDefault();
                if (firstData != null)
                {
                    Debug.LogWarningFormat("So we use for the first one: {0}", firstData.playerId);
                    playerData = firstData;
                }
                else
                {
                    Debug.LogWarningFormat("There is no any saved id");
                }
            }
            // The stream is closed only on this path, after the search; the exception branch above
            // falls through to it as well.
            file.Close();
        }
        else
        {
            Debug.LogWarningFormat("File doesn't exist: {0}", filePath);
        }

        // Same steps as above, for the creative-location list.
        filePath = Application.persistentDataPath + "/creativeLocationsData.dat";
        Debug.LogFormat("Try to get file: {0}", filePath);
        if (File.Exists(filePath))
        {
            Debug.LogFormat("File exists: {0}", filePath);
            file = File.Open(filePath, FileMode.Open);
            try
            {
                creativeLocationsDataList = (List<CreativeLocationsData>)bf.Deserialize(file);
            }
            catch (Exception e)
            {
                // A corrupt or cut-short file is skipped: the fresh data from Awake stays, and
                // the next save writes over the file.
                Debug.LogWarningFormat("Can't read file: {0}: {1}", filePath, e.Message);
            }

            var isFound = false;
            foreach (var data in creativeLocationsDataList)
            {
                if (data.playerId == currentId)
                {
                    Debug.LogFormat("Restore data for player: {0}", currentId);
                    creativeLocationsData = data;
                    isFound = true;
                    break;
                }
            }
            if (!isFound)
            {
                Debug.LogWarningFormat("Didn't find data for player creative location: {0}", currentId);
                var firstData = creativeLocationsDataList.FirstOrDefault();
                if (firstData != null)
                {
                    Debug.LogWarningFormat("So we use for the first one: {0}", firstData.playerId);
                    creativeLocationsData = firstData;
                }
                else
                {
                    Debug.LogWarningFormat("There is no any saved id");
                }
            }
            file.Close();
        }
        else
        {
            Debug.LogFormat("File doesn't exist: {0}", filePath);
        }
    }

    /// <summary>
    /// Syncs both lists with the current records first, because the files hold whole lists, not
    /// single records.
    /// </summary>
    public void Save()
    {
        UpdateDataLists(playerData, creativeLocationsData);
        SavePlayerData();
        SaveCreativeLocationsData();
    }

    /// <summary>
    /// Copies the live audio volumes into the record, then writes playerDataList as it stands,
    /// without UpdateDataLists. The change reaches the file because the current record is an entry
    /// of that list.
    /// </summary>
    public void SavePlayerData()
    {
        playerData.sfxVolume = AudioManager.sfxVolume;
        playerData.musicVolume = AudioManager.musicVolume;

        BinaryFormatter bf = new BinaryFormatter();
        FileStream file = File.Open(Application.persistentDataPath + "/playerData.dat", FileMode.OpenOrCreate);
        bf.Serialize(file, playerDataList);
        file.Close();
    }

    /// <summary>
    /// Writes the whole creativeLocationsDataList. Like SavePlayerData, it relies on the list
    /// already holding the current record.
    /// </summary>
    public void SaveCreativeLocationsData()
    {
        BinaryFormatter bf = new BinaryFormatter();
        FileStream file = File.Open(Application.persistentDataPath + "/creativeLocationsData.dat", FileMode.OpenOrCreate);
        bf.Serialize(file, creativeLocationsDataList);
        file.Close();
    }

    /// <summary>
    /// Only the upper end is capped, for example 35 becomes 29. Values below zero pass through
    /// unchanged.
    /// </summary>
    public void SetNumActiveLevel(int nLevel)
    {
        if (nLevel >= NUM_LEVELS)
        {
            nLevel = NUM_LEVELS - 1;
        }

        nActiveLevel = nLevel;
    }

    /// <summary>
    /// Returns, through the ref parameter, the status array stored in the current record itself, so
    /// writes to that array change the player's data. A null or empty array is replaced with a new
    /// all-LOCKED array of NUM_LEVELS entries.
    /// </summary>
    void GetListStatuses(eMiniGame miniGame, ref eLevelStatus[] listStatuses)
    {
        switch (miniGame)
        {
            case eMiniGame.MAZE:
                if (playerData.mazeLevelStatuses == null || playerData.mazeLevelStatuses.Length == 0)
                {
                    playerData.mazeLevelStatuses = new eLevelStatus[NUM_LEVELS];
                }
                listStatuses = playerData.mazeLevelStatuses;
                break;
            case eMiniGame.WEATHER:
                if (playerData.weatherLevelStatuses == null || playerData.weatherLevelStatuses.Length == 0)
                {
                    playerData.weatherLevelStatuses = new eLevelStatus[NUM_LEVELS];
                }
                listStatuses = playerData.weatherLevelStatuses;
                break;
            case eMiniGame.MEMORY:
                if (playerData.memoryLevelStatuses == null || playerData.memoryLevelStatuses.Length == 0)
                {
                    playerData.memoryLevelStatuses = new eLevelStatus[NUM_LEVELS];
                }
                listStatuses = playerData.memoryLevelStatuses;
                break;
            case eMiniGame.PUZZLE:
                if (playerData.puzzleLevelStatuses == null || playerData.puzzleLevelStatuses.Length == 0)
                {
                    playerData.puzzleLevelStatuses = new eLevelStatus[NUM_LEVELS];
                }
                listStatuses = playerData.puzzleLevelStatuses;
                break;
            case eMiniGame.WAGONS:
                if (playerData.wagonsLevelStatuses == null || playerData.wagonsLevelStatuses.Length == 0)
                {
                    playerData.wagonsLevelStatuses = new eLevelStatus[NUM_LEVELS];
                }
                listStatuses = playerData.wagonsLevelStatuses;
                break;
            case eMiniGame.OBJECT_SEARCH:
                if (playerData.objectSearchLevelStatuses == null || playerData.objectSearchLevelStatuses.Length == 0)
                {
                    playerData.objectSearchLevelStatuses = new eLevelStatus[NUM_LEVELS];
                }
                listStatuses = playerData.objectSearchLevelStatuses;
                break;
            case eMiniGame.KITCHEN:
                if (playerData.kitchenLevelStatuses == null || playerData.kitchenLevelStatuses.Length == 0)
                {
                    playerData.kitchenLevelStatuses = new eLevelStatus[NUM_LEVELS];
                }
                listStatuses = playerData.kitchenLevelStatuses;
                break;
            case eMiniGame.PROFESSIONS:
                if (playerData.professionsLevelStatuses == null || playerData.professionsLevelStatuses.Length == 0)
                {
                    playerData.professionsLevelStatuses = new eLevelStatus[NUM_LEVELS];
                }
                listStatuses = playerData.professionsLevelStatuses;
                break;
            case eMiniGame.PROFESSIONAL_HELP:
                if (playerData.professionalHelpLevelStatuses == null || playerData.professionalHelpLevelStatuses.Length == 0)
                {
                    playerData.professionalHelpLevelStatuses = new eLevelStatus[NUM_LEVELS];
                }
                listStatuses = playerData.professionalHelpLevelStatuses;
                break;
            case eMiniGame.Words:
                if (playerData.wordLevelStatuses == null || playerData.wordLevelStatuses.Length == 0)
                {
                    playerData.wordLevelStatuses = new eLevelStatus[NUM_LEVELS];
                }
                listStatuses = playerData.wordLevelStatuses;
                break;
            case eMiniGame.RightThing:
                if (playerData.rightThingLevelStatuses == null || playerData.rightThingLevelStatuses.Length == 0)
                {
                    playerData.rightThingLevelStatuses = new eLevelStatus[NUM_LEVELS];
                }
                listStatuses = playerData.rightThingLevelStatuses;
                break;
            case eMiniGame.Crosswalk:
                if (playerData.crosswalkLevelStatuses == null || playerData.crosswalkLevelStatuses.Length == 0)
                {
                    playerData.crosswalkLevelStatuses = new eLevelStatus[NUM_LEVELS];
                }
                listStatuses = playerData.crosswalkLevelStatuses;
                break;
            // NONE, MAIN_MENU and CREATIVE_LOCATION have no levels of their own and share the maze
            // array.
            default:
                if (playerData.mazeLevelStatuses == null || playerData.mazeLevelStatuses.Length == 0)
                {
                    playerData.mazeLevelStatuses = new eLevelStatus[NUM_LEVELS];
                }
                listStatuses = playerData.mazeLevelStatuses;
                break;
        }
    }

    /// <summary>
    /// nLevel must be a valid index of the array; no range check happens here.
    /// </summary>
    public eLevelStatus GetLevelStatus(eMiniGame miniGame, int nLevel)
    {
        eLevelStatus[] listStatuses = new eLevelStatus[0];
        GetListStatuses(miniGame, ref listStatuses);

        // The first level always reports OPEN even while stored as LOCKED, so every game can be
        // started. The stored value itself is not changed.
        if (nLevel == 0 && listStatuses[nLevel] == eLevelStatus.LOCKED)
        {
            return eLevelStatus.OPEN;
        }
        return listStatuses[nLevel];
    }

    /// <summary>
    /// Indexes outside 0..NUM_LEVELS-1 are silently ignored.
    /// </summary>
    public void SetLevelStatus(eMiniGame miniGame, int nLevel, eLevelStatus status)
    {
        eLevelStatus[] listStatuses = new eLevelStatus[0];
        GetListStatuses(miniGame, ref listStatuses);

        if (nLevel >= 0 && nLevel < NUM_LEVELS)
        {
            // A status is only ever raised. For example, a stored COMPLETE_WITHOUT_HELP stays when
            // COMPLETE_WITH_HELP is passed, and nothing is saved. Moving OPEN to
            // COMPLETE_WITH_HELP writes both files.
            if (listStatuses[nLevel] < status)
            {
                listStatuses[nLevel] = status;
                Save();
                GetListStatuses(miniGame, ref listStatuses);
            }
        }
    }

    /// <summary>
    /// Sets the matching flag, reports the enum name to GVStatistics, and saves. A game without a
    /// case, such as NONE, still sends the event and saves.
    /// </summary>
    public void TutorialComplete(eMiniGame miniGame)
    {
        switch (miniGame)
        {
            case eMiniGame.MAZE:
                playerData.bMazeTutorialComplete = true;
                break;
            case eMiniGame.WEATHER:
                playerData.bWeatherTutorialComplete = true;
                break;
            case eMiniGame.MEMORY:
                playerData.bMemoryTutorialComplete = true;
                break;
            case eMiniGame.PUZZLE:
                playerData.bPuzzleTutorialComplete = true;
                break;
            case eMiniGame.WAGONS:
                playerData.bWagonsTutorialComplete = true;
                break;
            case eMiniGame.OBJECT_SEARCH:
                playerData.bObjectSearchComplete = true;
                break;
            case eMiniGame.KITCHEN:
                playerData.bKitchenTutorialComplete = true;
                break;
            case eMiniGame.PROFESSIONS:
                playerData.bProfessionsTutorialComplete = true;
                break;
            case eMiniGame.PROFESSIONAL_HELP:
                playerData.bProfessionalHelpTutorialComplete = true;
                break;
            case eMiniGame.Words:
                playerData.bWordTutorialComplete = true;
                break;
            case eMiniGame.RightThing:
                playerData.bRightThingTutorialComplete = true;
                break;
            case eMiniGame.Crosswalk:
                playerData.bCrosswalkTutorialComplete = true;
                break;
        }
        GVStatistics.Instance.TutorialCompleteEvent(miniGame.ToString());
        Save();
    }

    /// <summary>
    /// Games with no flag, such as MAIN_MENU, always report false.
    /// </summary>
    public bool IsTutorialComplete(eMiniGame miniGame)
    {
        switch (miniGame)
        {
            case eMiniGame.MAZE:
                return playerData.bMazeTutorialComplete;
            case eMiniGame.WEATHER:
                return playerData.bWeatherTutorialComplete;
            case eMiniGame.MEMORY:
                return playerData.bMemoryTutorialComplete;
            case eMiniGame.PUZZLE:
                return playerData.bPuzzleTutorialComplete;
            case eMiniGame.WAGONS:
                return playerData.bWagonsTutorialComplete;
            case eMiniGame.OBJECT_SEARCH:
                return playerData.bObjectSearchComplete;
            case eMiniGame.KITCHEN:
                return playerData.bKitchenTutorialComplete;
            case eMiniGame.PROFESSIONS:
                return playerData.bProfessionsTutorialComplete;
            case eMiniGame.PROFESSIONAL_HELP:
                return playerData.bProfessionalHelpTutorialComplete;
            case eMiniGame.Words:
                return playerData.bWordTutorialComplete;
            case eMiniGame.RightThing:
                return playerData.bRightThingTutorialComplete;
            case eMiniGame.Crosswalk:
                return playerData.bCrosswalkTutorialComplete;
        }
        return false;
    }

    /// <summary>
    /// Maps a game to its scene name. NONE and any unlisted value both lead to MainMenu, but only
    /// the unlisted case logs a warning.
    /// </summary>
    public static string SceneNameForMiniGame(eMiniGame miniGame)
    {
        switch (miniGame)
        {
            case eMiniGame.MAZE:
                return "Maze";
            case eMiniGame.WEATHER:
                return "Weather";
            case eMiniGame.MEMORY:
                return "Memory";
            case eMiniGame.WAGONS:
                return "Wagons";
            case eMiniGame.PUZZLE:
                return "Puzzle";
            case eMiniGame.OBJECT_SEARCH:
                return "ObjectSearch";
            case eMiniGame.KITCHEN:
                return "Kitchen";
            case eMiniGame.PROFESSIONS:
                return "Professions";
            case eMiniGame.PROFESSIONAL_HELP:
                return "ProfessionalHelp";
            case eMiniGame.MAIN_MENU:
                return "MainMenu";
            case eMiniGame.CREATIVE_LOCATION:
                return "CreativeLocation";
            case eMiniGame.Words:
                return "Words";
            case eMiniGame.RightThing:
                return "RightThing";
            case eMiniGame.Crosswalk:
                return "Crosswalk";
            case eMiniGame.NONE:
                return "MainMenu";
            default:
                Debug.LogWarning("SceneNameForMiniGame " + miniGame + " scene name == null!");
                return "MainMenu";
        }
    }

    /// <summary>
    /// CREATIVE_LOCATION and NONE have no case, so they log a warning and fall back to the
    /// mini-game select window.
    /// </summary>
    public MainMenu.eWindow MainMenuWindowForMiniGame(eMiniGame miniGame)
    {
        switch (miniGame)
        {
            case eMiniGame.MAZE:
                return MainMenu.eWindow.MAZE_LEVEL_SELECT;
            case eMiniGame.WEATHER:
                return MainMenu.eWindow.WEATHER_LEVEL_SELECT;
            case eMiniGame.MEMORY:
                return MainMenu.eWindow.MEMORY_LEVEL_SELECT;
            case eMiniGame.WAGONS:
                return MainMenu.eWindow.WAGONS_LEVEL_SELECT;
            case eMiniGame.PUZZLE:
                return MainMenu.eWindow.PUZZLE_LEVEL_SELECT;
            case eMiniGame.OBJECT_SEARCH:
                return MainMenu.eWindow.OBJECT_SEARCH_LEVEL_SELECT;
            case eMiniGame.KITCHEN:
                return MainMenu.eWindow.KITCHEN_LEVEL_SELECT;
            case eMiniGame.PROFESSIONS:
                return MainMenu.eWindow.PROFESSIONS_LEVEL_SELECT;
            case eMiniGame.PROFESSIONAL_HELP:
                return MainMenu.eWindow.PROFESSIONAL_HELP_LEVEL_SELECT;
            case eMiniGame.MAIN_MENU:
                return MainMenu.eWindow.MINI_GAME_SELECT;
            case eMiniGame.Words:
                return MainMenu.eWindow.WORDS_LEVEL_SELECT;
            case eMiniGame.RightThing:
                return MainMenu.eWindow.RIGHT_THING_LEVEL_SELECT;
            case eMiniGame.Crosswalk:
                return MainMenu.eWindow.CROSSWALK_LEVEL_SELECT;
        }

        Debug.LogWarning("MainMenuWindowForMiniGame " + miniGame + " window == null!");
        return MainMenu.eWindow.MINI_GAME_SELECT;
    }

    /// <summary>
    /// Linear search of the current player's locations. Returns the first entry with that number,
    /// or null when none exists, so callers must handle null.
    /// </summary>
    public LocationData GetLocationData(int numLocation)
    {
        foreach (LocationData data in creativeLocationsData.locations)
        {
            if (data.numLocation == numLocation)
            {
                return data;
            }
        }

        return null;
    }

    //----------------------- PHOTO LOCATIONS ------------------------//
    public LocationData GetPhotoLocationData(int numLocation)
    {
        foreach (LocationData data in creativeLocationsData.photoLocations)
        {
            if (data.numLocation == numLocation)
            {
                return data;
            }
        }

        return null;
    }

    /// <summary>
    /// The answer depends only on owning the STICKERS purchase, so it is the same for every sticker
    /// number.
    /// </summary>
    public bool IsStickerPurchased(int numSticker)
    {
        return IsPurchased(StoreManager.ePurchase.STICKERS);
    }

    /// <summary>
    /// Adds the sticker once, but saves both files on every call, even when the sticker was already
    /// won.
    /// </summary>
    public void WinSticker(int numSticker)
    {
        if (playerData.numWonStickers == null)
        {
            playerData.numWonStickers = new List<int>();
        }

        if (!playerData.numWonStickers.Contains(numSticker))
        {
            playerData.numWonStickers.Add(numSticker);
        }
        Save();
    }

    public bool IsStickerWon(int numSticker)
    {
        if (playerData.numWonStickers == null)
        {
            playerData.numWonStickers = new List<int>();
        }

        return playerData.numWonStickers.Contains(numSticker);
    }

    /// <summary>
    /// Compares only the count: 36 won stickers gives true, whichever numbers they are.
    /// </summary>
    public bool IsAllStickersWon()
    {
        return playerData.numWonStickers != null && playerData.numWonStickers.Count == numMiniGame.Count * 3;
    }

    /// <summary>
    /// Older or incomplete records may lack the list; this gives later Contains and Add calls a
    /// list to work on.
    /// </summary>
    void InitPurchases()
    {
        if (playerData.purchases == null)
        {
            playerData.purchases = new List<StoreManager.ePurchase>();
        }
    }

    /// <summary>
    /// MEMORY, PUZZLE and KITCHEN are always free. Every other game needs the pack that
    /// PurchaseForMinigame names. For example, Words has no case there, so that method logs a
    /// warning and returns MINIGAME_PACK2, and Words is unlocked exactly when pack 2 is owned.
    /// </summary>
    public bool IsMinigameUnlocked(eMiniGame miniGame)
    {
        switch (miniGame)
        {
            case eMiniGame.MEMORY:
            case eMiniGame.PUZZLE:
            case eMiniGame.KITCHEN:
                return true;
            default:
                InitPurchases();
                return playerData.purchases.Contains(PurchaseForMinigame(miniGame));
        }
    }

    /// <summary>
    /// Any game not listed, including Words, RightThing and Crosswalk, logs a warning and falls
    /// back to MINIGAME_PACK2.
    /// </summary>
    public StoreManager.ePurchase PurchaseForMinigame(eMiniGame miniGame)
    {
        switch (miniGame)
        {
            case eMiniGame.WAGONS:
            case eMiniGame.OBJECT_SEARCH:
            case eMiniGame.PROFESSIONS:
                return StoreManager.ePurchase.MINIGAME_PACK1;
            case eMiniGame.MAZE:
            case eMiniGame.WEATHER:
            case eMiniGame.PROFESSIONAL_HELP:
                return StoreManager.ePurchase.MINIGAME_PACK2;
        }
        Debug.LogWarning("PurchaseForMinigame " + miniGame + " not exist reference == null!");
        return StoreManager.ePurchase.MINIGAME_PACK2;
    }

    /// <summary>
    /// Merges the given purchases into the record, skipping ones already owned, then writes only
    /// the player file.
    /// </summary>
    public void SavePurchases(List<StoreManager.ePurchase> listPurchases)
    {
        InitPurchases();

        foreach (var purchase in listPurchases)
        {
            if (!playerData.purchases.Contains(purchase))
            {
                playerData.purchases.Add(purchase);
                playerData.maxPurchasesCountInHistory = playerData.purchases.Count;
            }
        }
        SavePlayerData();
    }

    public bool IsPurchased(StoreManager.ePurchase purchase)
    {
        return playerData.purchases.Contains(purchase);
    }

    /// <summary>
    /// Calls a static Java method through the plugin class. The using block releases the Java class
    /// reference when the call returns.
    /// </summary>
    public static bool IsTablet()
    {
        using (var pluginClass = new AndroidJavaClass(ANDROID_PLUGIN_CLASS_NAME))
        {
            return pluginClass.CallStatic<bool>("IsTablet");
        }
    }
}
