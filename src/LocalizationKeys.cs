/// <summary>
/// Holds the string keys used to look up localized text, and in HintDialog spoken clips, grouped in
/// nested classes by game or screen. A few arrays also list related keys in a fixed order. All keys
/// are const, so their values are copied into every caller at compile time, and changing one needs
/// those callers rebuilt. The arrays are static readonly, which fixes only the reference: any code
/// can still overwrite their elements, and that change is seen everywhere.
/// </summary>
public class LocalizationKeys
{
    public const string Feedback = "UI.Shop.Support";
    /// <summary>
    /// HintDialog plays this key and HintDialogCanIHelp through AudioManager.PlayOneShot rather
    /// than showing them as label text.
    /// </summary>
    public const string DoYouWantToStopTutorial = "TutorialDialog.DoYouWantToStop";
    public const string Skip = "Zenrivia.SkipText";
    public const string HintDialogCanIHelp = "HintDialog.CanIHelpYou";

    #region Puzzle

    public class Puzzle
    {
        /// <summary>
        /// Tutorial keys follow the pattern Game.Tutorial.n; here n runs from 1 to 4.
        /// </summary>
        public const string Tutorial1 = "Puzzle.Tutorial.1";
        public const string Tutorial2 = "Puzzle.Tutorial.2";
        public const string Tutorial3 = "Puzzle.Tutorial.3";
        public const string Tutorial4 = "Puzzle.Tutorial.4";

        /// <summary>
        /// These keys use the ZenriviaComments prefix, not Puzzle.
        /// </summary>
        public const string Comments1 = "ZenriviaComments.1";
        public const string Comments2 = "ZenriviaComments.2";
        public const string Comments3 = "ZenriviaComments.3";
        public const string Comments4 = "ZenriviaComments.4";

        public const string Mission1 = "Puzzle.Mission.1";
        public const string Mission2 = "Puzzle.Mission.2";
        public const string Mission3 = "Puzzle.Mission.3";
        public const string Mission4 = "Puzzle.Mission.4";
        public const string Mission5 = "Puzzle.Mission.5";
        public const string Mission6 = "Puzzle.Mission.6";
        public const string Mission7 = "Puzzle.Mission.7";
        public const string Mission8 = "Puzzle.Mission.8";
        public const string Mission9 = "Puzzle.Mission.9";
        public const string Mission10 = "Puzzle.Mission.10";

        /// <summary>
        /// Index i holds Mission i+1, so PuzzleMissions[0] is Puzzle.Mission.1 and
        /// PuzzleMissions[9], the last of ten, is Puzzle.Mission.10.
        /// </summary>
        public static readonly string[] PuzzleMissions = new string[]
        {
            Mission1,
            Mission2, 
            Mission3, 
            Mission4,
            Mission5,
            Mission6,
            Mission7,
            Mission8,
            Mission9,
            Mission10
        };

        /// <summary>
        /// Four entries, index 0 to 3, matching Comments1 to Comments4 in order.
        /// </summary>
        public static readonly string[] Comments = new string[]
        {
            Comments1,
            Comments2, 
            Comments3, 
            Comments4
        };
    }
    #endregion

    #region Memory
    public class Memory
    {
        public const string Tutorial1 = "Memory.Tutorial.1";
        public const string Tutorial2 = "Memory.Tutorial.2";
        public const string Tutorial3 = "Memory.Tutorial.3";
        public const string Tutorial4 = "Memory.Tutorial.4";
        public const string Tutorial5 = "Memory.Tutorial.5";
        public const string Tutorial6 = "Memory.Tutorial.6";
    }

    #endregion

    #region Search
    public class Search
    {
        public const string Tutorial1 = "Search.Tutorial.1";
        public const string Tutorial2 = "Search.Tutorial.2";
        public const string Tutorial3 = "Search.Tutorial.3";
        public const string Tutorial4 = "Search.Tutorial.4";

        public const string Transformator = "Search.Objects.Transformator";
        public const string Manhole = "Search.Objects.Manhole";

        /// <summary>
        /// The order here is Manhole then Transformator, the reverse of the declaration order, so
        /// index 0 is Search.Objects.Manhole.
        /// </summary>
        public static readonly string[] DangerousObjects = new string[]
        {
            Manhole,
            Transformator
        };
    }
    #endregion

    #region Proffessions
    public class Proffessions
    {
        /// <summary>
        /// A format pattern: filling the {0} placeholder with 3, for example, gives
        /// Proffesions.Items.3. Its prefix is spelled Proffesions, unlike the Professions keys
        /// below, so the two do not share a key group.
        /// </summary>
        public const string ItemPatterns = "Proffesions.Items.{0}";
        public const string Tutorial1 = "Professions.Tutorial.1";
        public const string Tutorial2 = "Professions.Tutorial.2";
        public const string Tutorial3 = "Professions.Tutorial.3";
        public const string Tutorial4 = "Professions.Tutorial.4";

        public const string StoryPovar = "Professions.Story.Povar";
        public const string StoryVoditel = "Professions.Story.Voditel";
        public const string StoryDoktor = "Professions.Story.Doktor";
        public const string StoryStroitel = "Professions.Story.Stroitel";
        public const string StoryProdavec = "Professions.Story.Prodavec";
        public const string StoryXudozhnik = "Professions.Story.Xudozhnik";
        public const string StoryPolicejskij = "Professions.Story.Policejskij";
        public const string StoryParikmaxer = "Professions.Story.Parikmaxer";
        public const string StoryKloun = "Professions.Story.Kloun";
        public const string StoryPozharnyj = "Professions.Story.Pozharnyj";

        /// <summary>
        /// The array order is not the declaration order: Stories[0] is Professions.Story.Doktor and
        /// Stories[9] is Professions.Story.Kloun, and any code that indexes this array depends on
        /// that order.
        /// </summary>
        public static readonly string[] Stories = new string[]
        {
            StoryDoktor,
            StoryPozharnyj,
            StoryPovar,
            StoryStroitel,
            StoryPolicejskij,
            StoryVoditel,
            StoryXudozhnik,
            StoryParikmaxer,
            StoryProdavec,
            StoryKloun,
        };
    }
    #endregion

    #region Maze
    public class Maze
    {
        public const string Tutorial1 = "Maze.Tutorial.1";
        public const string Tutorial2 = "Maze.Tutorial.2";
        public const string Tutorial3 = "Maze.Tutorial.3";
        public const string Tutorial4 = "Maze.Tutorial.4";
        public const string Tutorial5 = "Maze.Tutorial.5";
        /// <summary>
        /// Wolves and Swamp are the only non-tutorial keys in Maze.
        /// </summary>
        public const string Wolves = "Maze.Wolves";
        public const string Swamp = "Maze.Swamp";
    }
    #endregion

    #region Weather
    public class Weather
    {
        public const string Tutorial1 = "Weather.Tutorial.1";
        public const string Tutorial2 = "Weather.Tutorial.2";
        public const string Tutorial3 = "Weather.Tutorial.3";
        public const string Tutorial4 = "Weather.Tutorial.4";
        public const string Tutorial5 = "Weather.Tutorial.5";
        
        /// <summary>
        /// Each of these nine keys names one season and weather pair, and none of them is gathered
        /// into an array here.
        /// </summary>
        public const string LetoNebolshoiDozhd = "Weather.LetoNebolshoiDozhd";
        public const string LetoSolnechno = "Weather.LetoSolnechno";
        public const string LetoVetreno = "Weather.LetoVetreno";
        public const string OsenDozhdXolodno = "Weather.OsenDozhdXolodno";
        public const string OsenTeplo = "Weather.OsenTeplo";
        public const string VesnaTeplo = "Weather.VesnaTeplo";
        public const string VesnaVetreno = "Weather.VesnaVetreno";
        public const string ZimaSnezhnoIXolodno = "Weather.ZimaSnezhnoIXolodno";
        public const string ZimaSvetitSolnce = "Weather.ZimaSvetitSolnce";
    }


    #endregion

    #region Trains
    public class Trains
    {
        public const string Number1 = "Trains.Number.1";
        public const string Number2 = "Trains.Number.2";
        public const string Number3 = "Trains.Number.3";
        public const string Number4 = "Trains.Number.4";
        public const string Number5 = "Trains.Number.5";
        public const string Number6 = "Trains.Number.6";
        public const string Number7 = "Trains.Number.7";
        public const string Number8 = "Trains.Number.8";
        public const string Number9 = "Trains.Number.9";

        public const string Tutorial1 = "Trains.Tutorial.1";
        public const string Tutorial2 = "Trains.Tutorial.2";
        public const string Tutorial3 = "Trains.Tutorial.3";
        public const string Tutorial4 = "Trains.Tutorial.4";
        public const string Tutorial5 = "Trains.Tutorial.5";
        public const string Departs = "Trains.Departs";
        public const string TrainDeparts = "Trains.TrainDeparts";
            
        /// <summary>
        /// Nine entries, so train number n sits at index n-1: Numbers[0] is Trains.Number.1 and
        /// Numbers[8] is Trains.Number.9.
        /// </summary>
        public static readonly string[] Numbers = new []
        {
            Number1,
            Number2,
            Number3,
            Number4,
            Number5,
            Number6,
            Number7,
            Number8,
            Number9
        };
    }
    #endregion

    #region ProfessionalHelp
    public class ProfessionalHelp
    {
        public const string Tutorial1 = "ProfessionalHelp.Tutorial.1";
        public const string Tutorial2 = "ProfessionalHelp.Tutorial.2";
        public const string Tutorial3 = "ProfessionalHelp.Tutorial.3";
    }
    #endregion

    #region Info
    public class Info
    {
        /// <summary>
        /// InfoWindow.Init reads these keys, one for each eType member.
        /// </summary>
        public const string ErrorNoInternet = "UI.Info.ErrorNoInternet";
        public const string ItemAlreadyPurchased = "UI.Info.ItemAlreadyPurchased";
        public const string ParentControlWrongNumber = "UI.Info.ParentControlWrongNumber";
        public const string PhotoError = "UI.Info.PhotoError";
        public const string CameraError = "UI.Info.CameraError";
        /// <summary>
        /// The key text keeps the spelling RestorePuchaseFail, and lookup is by exact string, so
        /// the localization table has to use that same spelling.
        /// </summary>
        public const string RestorePuchaseFail = "UI.Info.RestorePuchaseFail";
        public const string RestorePurchaseSuccess = "UI.Info.RestorePurchaseSuccess";
        public const string BuyPacksSuccess = "UI.Info.BuyPacksSuccess";
        public const string BuyMiniGamePackSuccess = "UI.Info.BuyMiniGamePackSuccess";
        public const string BuyAllStickersSuccess = "UI.Info.BuyAllStickersSuccess";
        public const string AlreadyHaveAllStickers = "UI.Info.AlreadyHaveAllStickers";
        public const string AddGoogleAccount = "UI.Info.AddGoogleAccount";
        /// <summary>
        /// The constant name differs from its key: CameraPermissionError resolves to
        /// UI.Info.NoCameraPermission.
        /// </summary>
        public const string CameraPermissionError = "UI.Info.NoCameraPermission";
        public const string NoStoragePermission = "UI.Info.NoStoragePermission";
        public const string AskContactPermission = "UI.Info.AskContactPermission";
        public const string DeclineContactPermission = "UI.Info.DeclineContactPermission";
    }
    #endregion

    #region Notofocation

    public class Notification
    {
        /// <summary>
        /// A title key plus one body key for each of days 1, 3, 7 and 21.
        /// </summary>
        public const string Title = "UI.Notifications.Title";
        public const string FirstDay = "UI.Notifications.FirstDay";
        public const string ThirdDay = "UI.Notifications.ThirdDay";
        public const string SeventhDay = "UI.Notifications.SeventhDay";
        public const string TwentyFirstDay = "UI.Notifications.TwentyFirstDay";
    }


    #endregion

    #region Shop

    public class Shop
    {
        public const string MiniGamePack2 = "UI.Shop.Minigames.Scroll.Pack2";
        public const string MiniGamePack1 = "UI.Shop.Minigames.Scroll.Pack1";
        public const string Stickers = "UI.Shop.StickerPackScroll.Pack1";
        public const string BackPacks1 = "UI.Shop.CreativeLocationScroll.Pack1";
    }
    #endregion

    public class RightThingGame
    {
        public const string Tutorial1 = "RightThing.Tutorial.1";
        public const string Tutorial2 = "RightThing.Tutorial.2";
        public const string Tutorial3 = "RightThing.Tutorial.3";
        public const string Tutorial4 = "RightThing.Tutorial.4";
    }

    public class Words
    {
        /// <summary>
        /// Words has no key text of its own. Its tutorials reuse Puzzle, Trains and Maze key text,
        /// so Words.Tutorial2 and Trains.Tutorial2 look up the same entry, and editing that entry
        /// changes both.
        /// </summary>
        public const string Tutorial1 = "Puzzle.Tutorial.1";
        public const string Tutorial2 = "Trains.Tutorial.2";
        public const string Tutorial3 = "Trains.Tutorial.3";
        public const string Tutorial4 = "Maze.Tutorial.4";
    }

    public class Crosswalk
    {
        /// <summary>
        /// Crosswalk's four tutorial keys are identical to RightThingGame's, so both resolve to the
        /// same localized entries.
        /// </summary>
        public const string Tutorial1 = "RightThing.Tutorial.1";
        public const string Tutorial2 = "RightThing.Tutorial.2";
        public const string Tutorial3 = "RightThing.Tutorial.3";
        public const string Tutorial4 = "RightThing.Tutorial.4";
    }
}
