// Stand-in for the Java side of the Android phone as the scripts reach it through the bridge:
// the Unity player's activity, Settings.Secure, ContextCompat, and the game's own plugin
// (zenrivia.mult.i.androidnotifications: account name, tablet flag, gallery save, permission
// requests answered through UnitySendMessage on a later frame, local notifications). It answers
// from the settings in StandIn.Device and records there what the game asked for.
using System;
using System.Collections.Generic;
using System.Linq;
using Device = StandIn.Device;

namespace UnityEngine
{
    internal static class AndroidDevice
    {
        private const string Plugin = "zenrivia.mult.i.androidnotifications.";
        private const string Activity = "com.unity3d.player.UnityPlayerActivity";
        private const string Resolver = "android.content.ContentResolver";
        private const string GetAccounts = "android.permission.GET_ACCOUNTS";

        private static readonly Dictionary<string, JavaClass> _classes = new Dictionary<string, JavaClass>();
        private static readonly List<Message> _messages = new List<Message>();

        static AndroidDevice()
        {
            Engine.BeforeUpdate += DeliverMessages;
            Engine.Resetting += () => _messages.Clear();

            Define("com.unity3d.player.UnityPlayer")
                .Field("currentActivity", () => new AndroidJavaObject(_classes[Activity]));
            Define(Activity)
                .Method("getContentResolver", a => new AndroidJavaObject(_classes[Resolver]));
            Define(Resolver);
            Define("android.provider.Settings$Secure")
                .Method("getString", a => (string)a[1] == "android_id" ? Device.AndroidId : null);
            // PERMISSION_GRANTED is 0, PERMISSION_DENIED -1.
            Define("android.support.v4.content.ContextCompat")
                .Method("checkSelfPermission", a => Device.GrantedPermissions.Contains((string)a[1]) ? 0 : -1);

            // The account is readable only with the contacts permission; without it, or without an
            // account, the plugin answers an empty name.
            Define(Plugin + "PluginsActivity")
                .Method("GetGoogleUsername", a => Device.GrantedPermissions.Contains(GetAccounts) ? Device.AccountName ?? "" : "")
                .Method("IsTablet", a => Device.IsTablet)
                .Method("SaveScreenshotToLibrary", a => SaveScreenshot((byte[])a[0]));
            Define(Plugin + "PermissionProvider")
                .Method("verifyPermissions", a => VerifyPermissions((string)a[0], (int)a[1], (string[])a[2]));
            Define(Plugin + "UnityNotificationManager")
                .Method("SetNotification", SetNotification)
                .Method("CancelNotification", a => { Device.Notifications.RemoveAll(n => n.Id == (int)a[0]); return null; })
                .Method("CancelAllLocalNotifications", a => { Device.Notifications.Clear(); return null; });
        }

        internal static JavaClass FindClass(string name)
        {
            if (name != null && _classes.TryGetValue(name, out var found)) return found;
            throw new InvalidOperationException("The Android stand-in has no Java class " + name + ".");
        }

        internal static object GetStatic(JavaClass cls, string name)
        {
            if (name != null && cls.Fields.TryGetValue(name, out var get)) return get();
            throw new InvalidOperationException("The Android stand-in's " + cls.Name + " has no field " + name + ".");
        }

        internal static object Invoke(JavaClass cls, string name, object[] args)
        {
            if (name != null && cls.Methods.TryGetValue(name, out var body)) return body(args ?? new object[0]);
            throw new InvalidOperationException("The Android stand-in's " + cls.Name + " has no method " + name + ".");
        }

        private static bool SaveScreenshot(byte[] png)
        {
            if (!Device.ScreenshotSaves) return false;
            Device.SavedScreenshots.Add(png);
            return true;
        }

        /// <summary>
        /// Asks the user for what is not granted yet; the answer comes back on a later frame as
        /// OnGranted or OnDenied with the request code, sent to the object of that name.
        /// </summary>
        private static object VerifyPermissions(string gameObjectName, int requestCode, string[] permissions)
        {
            Device.PermissionRequests.Add(new Device.PermissionRequest { GameObjectName = gameObjectName, RequestCode = requestCode, Permissions = permissions });
            _messages.Add(new Message
            {
                Frame = Engine.FrameCount,
                Send = () =>
                {
                    bool granted = permissions.All(Device.GrantedPermissions.Contains) || Device.UserGrants;
                    if (granted) Device.GrantedPermissions.UnionWith(permissions);
                    UnitySendMessage(gameObjectName, granted ? "OnGranted" : "OnDenied", requestCode.ToString());
                }
            });
            return null;
        }

        private static void UnitySendMessage(string gameObjectName, string method, string arg)
        {
            var go = GameObject.Find(gameObjectName);
            if (go == null) Debug.LogWarning("UnitySendMessage: no object named " + gameObjectName + " for " + method + "; the answer is lost.");
            else go.SendMessage(method, arg);
        }

        private static void DeliverMessages()
        {
            foreach (var m in _messages.Where(m => m.Frame < Engine.FrameCount).ToList())
            {
                _messages.Remove(m);
                m.Send();
            }
        }

        /// <summary>A notification is kept by id, as an alarm is: a new one with the same id replaces it.</summary>
        private static object SetNotification(object[] a)
        {
            var id = (int)a[0];
            Device.Notifications.RemoveAll(n => n.Id == id);
            Device.Notifications.Add(new Device.Notification
            {
                Id = id,
                DelayMs = (long)a[1],
                Title = (string)a[2],
                Message = (string)a[3],
                Ticker = (string)a[4],
                Sound = (int)a[5] != 0,
                Vibrate = (int)a[6] != 0,
                Lights = (int)a[7] != 0,
                BigIcon = (string)a[8],
                SmallIcon = (string)a[9],
                Color = (int)a[10]
            });
            return null;
        }

        private static JavaClass Define(string name)
        {
            var cls = new JavaClass(name);
            _classes[name] = cls;
            return cls;
        }

        /// <summary>A Java class as the scripts reach it: its fields and methods by name.</summary>
        internal class JavaClass
        {
            public readonly string Name;
            public readonly Dictionary<string, Func<object>> Fields = new Dictionary<string, Func<object>>();
            public readonly Dictionary<string, Func<object[], object>> Methods = new Dictionary<string, Func<object[], object>>();

            public JavaClass(string name) { Name = name; }

            public JavaClass Field(string name, Func<object> get)
            {
                Fields[name] = get;
                return this;
            }

            public JavaClass Method(string name, Func<object[], object> body)
            {
                Methods[name] = body;
                return this;
            }
        }

        private class Message
        {
            public int Frame;
            public Action Send;
        }
    }
}
