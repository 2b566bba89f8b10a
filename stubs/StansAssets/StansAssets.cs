// Stand-in for the few Stan's Assets (iOS Native, iAd) members the scripts name. These are iOS
// parts: on the Android stand-in nothing saves through the iOS camera and no iAd is shown.
using System;

public class ISN_Result
{
    public bool IsSucceeded { get; }
}

public static class IOSCamera
{
    public static event Action<ISN_Result> OnImageSaved;
}

public class IOSNativeSettings
{
    public static IOSNativeSettings Instance { get; } = new IOSNativeSettings();

    public bool DisablePluginLogs;
}

public class iAdBannerController
{
    public static iAdBannerController instance { get; } = new iAdBannerController();

    /// <summary>iAd is iOS only: nothing is shown on this platform.</summary>
    public void StartInterstitialAd() { }
}
