/*
 * Resolves a user name on Android, asking once for contacts permission through in-game info
 * windows before reading it. Request returns UserName at once when the permission is already
 * granted or the prompt was shown before. Otherwise it opens an asking window, waits for that
 * window to close, and requests accounts. Any error shows a decline window instead. It then emits
 * UserName, which prefers the plugin's Google username and falls back to the Android secure ID.
 * Awake must run before Request, because Request uses the provider that Awake creates.
 */
using System;
using Zenrivia;
using UniRx;
using UnityEngine;

public class AndroidAuthManager : MonoBehaviour, IAuthManager
{
    private const string AlreadyAskedKey = "AskPermissionForContactsForSave";

    private PermissionProvider _permissionProvider;

    public static string UniqueDeviceId
    {
        get
        {
            // Goes through JNI to read Settings.Secure "android_id" via the current activity's
            // content resolver. It builds new Java proxies on every access.
            AndroidJavaClass cls_UnityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            AndroidJavaObject obj_Activity = cls_UnityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
            AndroidJavaObject obj_Resolver = obj_Activity.Call<AndroidJavaObject>("getContentResolver");
            AndroidJavaClass cls_Secure = new AndroidJavaClass("android.provider.Settings$Secure");
            return cls_Secure.CallStatic<string>("getString", obj_Resolver, "android_id");
        }
    }

    public string UserName
    {
        get
        {
            AndroidJavaClass cls_Bridge = new AndroidJavaClass("zenrivia.mult.i.androidnotifications.PluginsActivity");
            string username = cls_Bridge.CallStatic<string>("GetGoogleUsername");
            // When the plugin returns null or "", the device ID becomes the name.
            if (string.IsNullOrEmpty(username))
            {
                username = UniqueDeviceId;
            }
            return username;
        }
    }

    private void Awake()
    {
        // The provider exists only after Awake, so calling Request earlier would dereference null.
        _permissionProvider = gameObject.AddComponent<PermissionProvider>();
    }

    public IObservable<string> Request()
    {
        if (_permissionProvider.HasContactsPermission() || PlayerPrefs.HasKey(AlreadyAskedKey))
        {
            return Observable.Return(UserName);
        }
    
        // Observable.Create opens the window only when the chain is subscribed. It emits that
        // exact window so the next step can match the Closed event against it.
        return Observable.Create<Zenrivia.Window>(observer =>
            {
                GameObject go = WindowManager.OpenWindow(WindowManager.eWindow.INFO);
                InfoWindow window = go.GetComponent<InfoWindow>();
                window.Init(InfoWindow.eType.ASK_CONTACT_PERMISSION);

                observer.OnNext(window);
                observer.OnCompleted();
                return Disposable.Empty;
            })
            .SelectMany(window => Observable
                .FromEvent<Zenrivia.Window>(h => { WindowManager.Instance.Closed += h; },
                    h => { WindowManager.Instance.Closed -= h; })
                .Where(closedWindow => closedWindow == window)
                .FirstOrDefault())
            .SelectMany(_ => _permissionProvider
                .RequestAccounts()
                .DoOnSubscribe(() =>
                {
                    // This runs at subscription, before the permission result is known. The prompt
                    // therefore counts as asked even if the request later fails.
                    PlayerPrefs.SetInt(AlreadyAskedKey, 0);
                    PlayerPrefs.Save();
                }))
            .Catch<Unit, System.Exception>(_ => Observable.Create<Zenrivia.Window>(observer =>
                {
                    GameObject go = WindowManager.OpenWindow(WindowManager.eWindow.INFO);
                    InfoWindow window = go.GetComponent<InfoWindow>();
                    window.Init(InfoWindow.eType.DECLINE_CONTACT_PERMISSION_INFO);

                    observer.OnNext(window);
                    observer.OnCompleted();
                    return Disposable.Empty;
                })
                .SelectMany(window => Observable.FromEvent<Zenrivia.Window>(h => { WindowManager.Instance.Closed += h; },
                        h => { WindowManager.Instance.Closed -= h; })
                    .Where(closedWindow => closedWindow == window)
                    .FirstOrDefault().AsUnitObservable()))
            .FirstOrDefault()
            .Select(_ => UserName);
    }
}
