/*
 * Requests Android runtime permissions through a native Java class and turns each answer into an
 * observable. A request sends a numeric code, and the answer returns through OnGranted or OnDenied
 * with that code as a string. Those raise a static event that every pending request listens to and
 * filters by code. Each observable emits no values: it completes on grant, fails on denial, and
 * leaves the event when disposed.
 */
using System;
using UnityEngine;
using UniRx;

public class PermissionProvider : MonoBehaviour
{
    public static event Action<string, bool> OnReceivePermission;

    private const string CameraPermission = "android.permission.CAMERA";
    private const string WriteExternalStoragePermission = "android.permission.WRITE_EXTERNAL_STORAGE";
    private const string ReadExternalStoragePermission = "android.permission.READ_EXTERNAL_STORAGE";
    public const string GetAccountsPermission = "android.permission.GET_ACCOUNTS";

    private AndroidJavaClass _request;
    /// <summary>
    /// The Java class is created on first use and then reused.
    /// </summary>
    public AndroidJavaClass Request
    {
        get
        {
            if (_request == null)
            {
                _request = new AndroidJavaClass("zenrivia.mult.i.androidnotifications.PermissionProvider");
            }
            return _request;
        }
    }
    
    public IObservable<Unit> RequestAccounts()
    {
        return VerifyRequest(1002, GetAccountsPermission);
    }

    public IObservable<Unit> VerifyCamera()
    {
        return VerifyRequest(1001, CameraPermission)
            .Catch((Exception e) =>
            {
                // Any failure from the camera request, denial included, is replaced by a
                // CameraException carrying the camera permission error type.
                return Observable.Throw<Unit>(new CameraException() { Error = InfoWindow.eType.CAMERA_PERMISSION_ERROR });
            });
    }

    public IObservable<Unit> Verify()
    {
        // Both requests are sent at once. The result completes only when both are granted and
        // fails as soon as either fails.
        return Observable.Merge(VerifyStorage(), VerifyCamera());
    }



    private IObservable<Unit> VerifyRequest(int permissionId, params string[] permissions)
    {
        // The request is sent on each subscription, after the callback is attached, so an answer
        // cannot arrive before anything is listening. Callbacks for other codes are ignored.
        return Observable.Create<Unit>(observer =>
        {
            Action<string, bool> callback = (code, state) =>
            {
                Debug.LogWarningFormat("Callback: {0} : {1}", code, state);
                if (code.Equals(permissionId.ToString()))
                {
                    if (state)
                    {
                        observer.OnCompleted();
                    }
                    else
                    {
                        observer.OnError(new Exception("No storage permission"));
                    }
                }
            };
            OnReceivePermission += callback;
            RequestPermissions(permissionId, permissions);
            return Disposable.Create(() =>
            {
                Debug.LogWarning("Unsubscribe in permission");
                OnReceivePermission -= callback;
            });
        });
    }


    public IObservable<Unit> VerifyStorage()
    {
        return VerifyRequest(1002, ReadExternalStoragePermission, WriteExternalStoragePermission);
    }


    public void RequestPermissions (int requestCode, params string[] permissions)
    {
        // The object's name goes along with the code; the native side answers through the public
        // OnGranted and OnDenied methods.
        Request.CallStatic("verifyPermissions", new object[] { gameObject.name, requestCode, permissions });
    }

    public void OnGranted(string requestCode)
    {
        if (OnReceivePermission != null)
        {
            OnReceivePermission(requestCode, true);
        }
    }

    public void OnDenied(string requestCode)
    {
        if (OnReceivePermission != null)
        {
            OnReceivePermission(requestCode, false);
        }
    }

    public bool HasContactsPermission()
    {
        AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity");

        AndroidJavaClass compat = new AndroidJavaClass("android.support.v4.content.ContextCompat");
        // Asks ContextCompat directly without prompting; a result of 0 is Android's
        // PERMISSION_GRANTED.
        return compat.CallStatic<int>("checkSelfPermission", jo, GetAccountsPermission) == 0;
    }
}
