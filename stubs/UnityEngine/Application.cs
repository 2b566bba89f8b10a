// Stand-in for UnityEngine.Application, Screen and SystemInfo: the device is an Android phone
// whose settings (data folder, network, screen) come from StandIn.Host.
using System.IO;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        OSXEditor = 0,
        OSXPlayer = 1,
        WindowsPlayer = 2,
        WindowsEditor = 7,
        IPhonePlayer = 8,
        Android = 11,
        LinuxPlayer = 13,
        WSAPlayerX86 = 18,
        WSAPlayerX64 = 19,
        WSAPlayerARM = 20
    }

    public enum NetworkReachability
    {
        NotReachable = 0,
        ReachableViaLocalAreaNetwork = 2
    }

    public static class Application
    {
        public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }

        public static bool isEditor { get { return false; } }

        public static bool isPlaying { get { return true; } }

        public static string bundleIdentifier { get { return StandIn.Host.BundleIdentifier; } }

        public static string productName { get { return StandIn.Host.ProductName; } }

        public static int targetFrameRate { get; set; } = -1;

        public static NetworkReachability internetReachability
        {
            get { return StandIn.Host.InternetReachable ? NetworkReachability.ReachableViaLocalAreaNetwork : NetworkReachability.NotReachable; }
        }

        public static string persistentDataPath { get { return Folder("persistent"); } }

        public static string temporaryCachePath { get { return Folder("cache"); } }

        private static string Folder(string name)
        {
            var path = Path.Combine(StandIn.Host.DataFolder, name);
            Directory.CreateDirectory(path);
            return path;
        }

        /// <summary>Recorded for the host; nothing is opened.</summary>
        public static void OpenURL(string url) { StandIn.Host.OpenedUrls.Add(url); }

        /// <summary>Sends OnApplicationQuit and tells the host that the game asked to quit.</summary>
        public static void Quit()
        {
            if (StandIn.Host.QuitRequested) return;
            StandIn.Host.QuitRequested = true;
            Engine.Broadcast("OnApplicationQuit");
        }
    }

    public static class Screen
    {
        public static int width { get { return StandIn.Host.ScreenWidth; } }

        public static int height { get { return StandIn.Host.ScreenHeight; } }
    }

    public static class SystemInfo
    {
        /// <summary>
        /// A fixed string on every run, where Unity gives an identifier of the actual device;
        /// operatingSystem below is likewise a fixed value.
        /// </summary>
        public static string deviceUniqueIdentifier { get { return "standin-device-0001"; } }

        public static string operatingSystem { get { return "Android OS 7.0 / API-24"; } }
    }
}
