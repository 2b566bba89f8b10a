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
                .Field("currentActivity", typeof(AndroidJavaObject), () => new AndroidJavaObject(_classes[Activity]));
            Define(Activity)
                .Method("getContentResolver", typeof(AndroidJavaObject), a => new AndroidJavaObject(_classes[Resolver]));
            Define(Resolver);
            Define("android.provider.Settings$Secure")
                .Static("getString", typeof(string), a => (string)a[1] == "android_id" ? Device.AndroidId : null, typeof(AndroidJavaObject), typeof(string));
            // PERMISSION_GRANTED is 0, PERMISSION_DENIED -1.
            Define("android.support.v4.content.ContextCompat")
                .Static("checkSelfPermission", typeof(int), a => Device.GrantedPermissions.Contains((string)a[1]) ? 0 : -1, typeof(AndroidJavaObject), typeof(string));

            // The account is readable only with the contacts permission; without it, or without an
            // account, the plugin answers an empty name.
            Define(Plugin + "PluginsActivity")
                .Static("GetGoogleUsername", typeof(string), a => Device.GrantedPermissions.Contains(GetAccounts) ? Device.AccountName ?? "" : "")
                .Static("IsTablet", typeof(bool), a => Device.IsTablet)
                .Static("SaveScreenshotToLibrary", typeof(bool), a => SaveScreenshot((byte[])a[0]), typeof(byte[]));
            Define(Plugin + "PermissionProvider")
                .Static("verifyPermissions", typeof(void), a => VerifyPermissions((string)a[0], (int)a[1], (string[])a[2]), typeof(string), typeof(int), typeof(string[]));
            Define(Plugin + "UnityNotificationManager")
                .Static("SetNotification", typeof(void), SetNotification, typeof(int), typeof(long), typeof(string), typeof(string), typeof(string),
                    typeof(int), typeof(int), typeof(int), typeof(string), typeof(string), typeof(int))
                .Static("CancelNotification", typeof(void), a => { Device.Notifications.RemoveAll(n => n.Id == (int)a[0]); return null; }, typeof(int))
                .Static("CancelAllLocalNotifications", typeof(void), a => { Device.Notifications.Clear(); return null; });
        }

        internal static JavaClass FindClass(string name)
        {
            if (name != null && _classes.TryGetValue(name, out var found)) return found;
            throw new AndroidJavaException("java.lang.ClassNotFoundException: " + name);
        }

        internal static object GetStatic(JavaClass cls, string name, Type type)
        {
            if (name != null && cls.Fields.TryGetValue(name, out var field) && field.Type == type) return field.Get();
            throw new AndroidJavaException("java.lang.NoSuchFieldError: no \"" + Signature(type) + "\" field \"" + name + "\" in class \"" + JavaName(cls) + "\"");
        }

        internal static object Invoke(JavaClass cls, bool isStatic, string name, Type returns, object[] args)
        {
            args = args ?? new object[0];
            var method = cls.Methods.FirstOrDefault(m => m.Name == name && m.IsStatic == isStatic && m.Returns == returns && Fits(m.Parameters, args));
            if (method == null)
                throw new AndroidJavaException("java.lang.NoSuchMethodError: no " + (isStatic ? "static" : "non-static") + " method with name='" + name
                    + "' signature='(" + string.Concat(args.Select(ArgSignature)) + ")" + Signature(returns) + "' in class L" + JavaName(cls) + ";");
            return method.Body(args);
        }

        private static bool Fits(Type[] parameters, object[] args)
        {
            if (parameters.Length != args.Length) return false;
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == null ? parameters[i].IsValueType
                    : parameters[i] == typeof(AndroidJavaObject) ? !(args[i] is AndroidJavaObject) : args[i].GetType() != parameters[i])
                    return false;
            }
            return true;
        }

        private static string JavaName(JavaClass cls) { return cls.Name.Replace('.', '/'); }

        private static string ArgSignature(object arg)
        {
            return arg is AndroidJavaObject o ? "L" + JavaName(o.javaClass) + ";" : arg == null ? "Ljava/lang/Object;" : Signature(arg.GetType());
        }

        private static string Signature(Type t)
        {
            if (t == typeof(void)) return "V";
            if (t == typeof(int)) return "I";
            if (t == typeof(long)) return "J";
            if (t == typeof(bool)) return "Z";
            if (t == typeof(byte)) return "B";
            if (t == typeof(string)) return "Ljava/lang/String;";
            if (t.IsArray) return "[" + Signature(t.GetElementType());
            return "Ljava/lang/Object;";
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
            if (go == null) Debug.LogWarning("SendMessage: object " + gameObjectName + " not found!");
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

        internal class JavaClass
        {
            public readonly string Name;
            public readonly Dictionary<string, (Type Type, Func<object> Get)> Fields = new Dictionary<string, (Type, Func<object>)>();
            public readonly List<JavaMethod> Methods = new List<JavaMethod>();

            public JavaClass(string name) { Name = name; }

            public JavaClass Field(string name, Type type, Func<object> get)
            {
                Fields[name] = (type, get);
                return this;
            }

            public JavaClass Static(string name, Type returns, Func<object[], object> body, params Type[] parameters)
            {
                Methods.Add(new JavaMethod { Name = name, IsStatic = true, Returns = returns, Body = body, Parameters = parameters });
                return this;
            }

            public JavaClass Method(string name, Type returns, Func<object[], object> body, params Type[] parameters)
            {
                Methods.Add(new JavaMethod { Name = name, IsStatic = false, Returns = returns, Body = body, Parameters = parameters });
                return this;
            }
        }

        internal class JavaMethod
        {
            public string Name;
            public bool IsStatic;
            public Type Returns;
            public Type[] Parameters;
            public Func<object[], object> Body;
        }

        private class Message
        {
            public int Frame;
            public Action Send;
        }
    }
}
