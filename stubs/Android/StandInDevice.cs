// The host's side of the Android stand-in: the phone's settings that the Java calls answer from,
// and what the game asked of the phone (permission requests, notifications, saved screenshots).
// Defaults are a plausible phone: an android id, a Google account, no permission granted yet, a
// user who grants when asked, not a tablet.
using System.Collections.Generic;
using UnityEngine;

namespace StandIn
{
    public static class Device
    {
        static Device()
        {
            Reset();
            Engine.Resetting += Reset;
        }

        /// <summary>Settings.Secure "android_id".</summary>
        public static string AndroidId { get; set; }

        /// <summary>The Google account on the phone; null for none.</summary>
        public static string AccountName { get; set; }

        public static bool IsTablet { get; set; }

        /// <summary>Permissions granted so far, by Android name (android.permission.GET_ACCOUNTS, ...).</summary>
        public static HashSet<string> GrantedPermissions { get; } = new HashSet<string>();

        /// <summary>How the user answers a permission dialog: grants, or denies.</summary>
        public static bool UserGrants { get; set; }

        /// <summary>Whether saving a screenshot to the gallery succeeds.</summary>
        public static bool ScreenshotSaves { get; set; }

        public static List<PermissionRequest> PermissionRequests { get; } = new List<PermissionRequest>();

        /// <summary>The PNG bytes of each screenshot saved to the gallery.</summary>
        public static List<byte[]> SavedScreenshots { get; } = new List<byte[]>();

        /// <summary>The local notifications scheduled now, one per id.</summary>
        public static List<Notification> Notifications { get; } = new List<Notification>();

        private static void Reset()
        {
            AndroidId = "5f3c1a9e07b2d846";
            AccountName = "player@example.com";
            IsTablet = false;
            GrantedPermissions.Clear();
            UserGrants = true;
            ScreenshotSaves = true;
            PermissionRequests.Clear();
            SavedScreenshots.Clear();
            Notifications.Clear();
        }

        public class PermissionRequest
        {
            public string GameObjectName;
            public int RequestCode;
            public string[] Permissions;
        }

        public class Notification
        {
            public int Id;
            /// <summary>Milliseconds from when it was set.</summary>
            public long DelayMs;
            public string Title;
            public string Message;
            public string Ticker;
            public bool Sound;
            public bool Vibrate;
            public bool Lights;
            public string BigIcon;
            public string SmallIcon;
            /// <summary>0xRRGGBB.</summary>
            public int Color;
        }
    }
}
