/*
 * Captures photos from the device camera and loads the saved photo from disk. TakePhoto first
 * waits for camera permission, then starts the live feed and returns a snapshot once the camera
 * view object is disabled. Update keeps the preview rotated, mirrored and sized to match the feed.
 * ChangeCamera cycles through devices by rebuilding the WebCamTexture in a coroutine, and
 * _isChangingCamera blocks overlapping switches.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UniRx;
using UniRx.Triggers;
using UnityEngine;

public class CameraException : Exception
{
    public InfoWindow.eType Error;
}

public class PhotoManagerWebCamera : MonoBehaviour, IPhotoManager
{
    [SerializeField]
    private GameObject _webCamera;
    [SerializeField]
    private UITexture _webCameraTexture;
    [SerializeField]
    private UITexture _changeCameraTexture;
    [SerializeField]
    private Texture _frontFacingTexture;
    [SerializeField]
    private Texture _rearFacingTexture;
    [SerializeField]
    private Texture _tempTexture;

    private WebCamTexture _webCameraImage;
    private PermissionProvider _permissionProvider;

    private int _cameraIndex;
    private bool _isChangingCamera;

    #region Unity methods

    private void Awake()
    {
        _permissionProvider = gameObject.AddComponent<PermissionProvider>();
    }

    private IObservable<Texture2D> CheckPermision()
    {
        // VerifyCamera emits no values, so this Select never runs; the result only completes or
        // fails, and its element type matches for Concat.
        return _permissionProvider
            .VerifyCamera()
            .Select(_ => Texture2D.whiteTexture);
    }
    
    public IObservable<Texture2D> TakePhoto()
    {
        // Concat subscribes to the camera part only after permission completes, so a denial fails
        // the photo before StartCamera runs. The snapshot is taken the first time _webCamera is
        // disabled. Disposing before then hides the view and pauses the feed.
        return Observable.Concat(
            CheckPermision(),
            _webCamera.OnDisableAsObservable().First().Select(_ =>
            {
                Texture2D resultTexture = EndTakePhoto();
                if (_webCameraImage != null)
                    _webCameraImage.Pause();
                return resultTexture;
            }).DoOnCancel(() =>
            {
                TurnOffCamera();
                if (_webCameraImage != null)
                    _webCameraImage.Pause();
            }).DoOnSubscribe(() =>
            {
                StartCamera();
            }));
    }
    #endregion

    private void StartCamera()
    {
        // The WebCamTexture is created once at screen size with a requested 15 fps and reused by
        // later photos; only RestartCamera replaces it.
        if (_webCameraImage == null)
        {
            WebCamDevice device = SelectCameraDevice();
            _webCameraImage = new WebCamTexture(device.name, Screen.width, Screen.height, 15);
        }

        _webCameraTexture.mainTexture = _webCameraImage;

        // The switch button shows the opposite facing from the current device.
        _changeCameraTexture.mainTexture = SelectCameraDevice().isFrontFacing
            ? _rearFacingTexture
            : _frontFacingTexture;
        _webCamera.SetActive(true);
        if (!_webCameraImage.isPlaying)
        {
            _webCameraImage.Play();
        }
    }

    public IEnumerator RestartCamera()
    {
        // Shows a placeholder while the old feed is stopped and destroyed, then waits a second
        // before opening the next device.
        _webCameraTexture.mainTexture = _tempTexture;
        _webCameraImage.Stop();
        Destroy(_webCameraImage);
        _webCameraImage = null;
        System.GC.Collect();
        Resources.UnloadUnusedAssets();
        yield return new WaitForSecondsRealtime(1);

        WebCamDevice device = SelectCameraDevice();
        _webCameraImage = new WebCamTexture(device.name, Screen.width, Screen.height, 15);
        yield return new WaitForEndOfFrame();
        _changeCameraTexture.mainTexture = device.isFrontFacing
            ? _rearFacingTexture
            : _frontFacingTexture;
        _webCameraImage.Play();
        // The new feed is displayed only after it delivers its first frame. The extra second
        // afterwards keeps _isChangingCamera set, so ChangeCamera ignores taps during the whole
        // restart.
        while (!_webCameraImage.didUpdateThisFrame)
        {
            yield return new WaitForEndOfFrame();
        }
        _webCameraTexture.mainTexture = _webCameraImage;
        yield return new WaitForSecondsRealtime(1);
        _isChangingCamera = false;
    }

    public void TurnOffCamera()
    {
        _webCamera.SetActive(false);
    }

    private void OnDestroy()
    {
        if (_webCameraImage != null)
        {
            _webCameraImage.Stop();
        }
    }

    private void Update()
    {
        if (_webCameraImage != null && _webCameraImage.isPlaying)
        {
            // Mirrors the feed's reported rotation and vertical flip on the preview widget each
            // frame, and sizes it by width or height with the same rule used for the creative
            // background.
            var rotation = Quaternion.AngleAxis(_webCameraImage.videoRotationAngle, Vector3.forward);                    
            if (_webCameraTexture.transform.localRotation != rotation)
            {
                _webCameraTexture.transform.localRotation = rotation;
            }
            float flip = _webCameraImage.videoVerticallyMirrored ? -1f : 1f;
            _webCameraTexture.transform.localScale = new Vector3(1f, flip, 0f);

            float aspect = (float)_webCameraImage.width/_webCameraImage.height;
            if (aspect < Camera.main.aspect)
            {
                _webCameraTexture.keepAspectRatio = UIWidget.AspectRatioSource.BasedOnWidth;
            }
            else
            {
                _webCameraTexture.keepAspectRatio = UIWidget.AspectRatioSource.BasedOnHeight;
            }
            _webCameraTexture.aspectRatio = aspect;
        }
    }

    public Texture2D EndTakePhoto()
    {
        if (_webCameraImage != null)
        {
            var data = _webCameraImage.GetPixels();
            Texture2D tex = new Texture2D(_webCameraImage.width, _webCameraImage.height, TextureFormat.RGB24, false);
            // For rotations above 90, reversing the pixel array turns the image 180 degrees:
            // [a,b,c,d] becomes [d,c,b,a]. With an odd length the middle pixel stays in place.
            bool needFlip = _webCameraImage.videoRotationAngle > 90;
            if (needFlip)
            {
                for (int i = 0; i < data.Length / 2; i++)
                {
                    var temp = data[i];
                    data[i] = data[data.Length - i - 1];
                    data[data.Length - i - 1] = temp;
                }
                Debug.Log("Need flip");
            }
            tex.SetPixels(data);
            tex.Apply(updateMipmaps:false, makeNoLongerReadable:false);
            return tex;
        }

        // With no feed ever started, the result is Unity's shared black texture.
        return Texture2D.blackTexture;
    }

    public int CameraCount()
    {
        return WebCamTexture.devices.Length;
    }

    public static IObservable<Texture2D> LoadPhoto(string path)
    {
        // A missing file fails at call time; the check is repeated when subscribed, because the
        // file may be gone by then.
        if (!File.Exists(path))
        {
            return Observable.Throw<Texture2D>(new FileNotFoundException("Can't find file at " + path));
        }
        return Observable.Create<Texture2D>(observer =>
        {
            if (File.Exists(path))
            {
                // LoadImage resizes the 2x2 placeholder to the decoded image's size. The file is
                // read synchronously on subscribe.
                Texture2D tex = new Texture2D(2, 2);
                byte[] imageBytes = File.ReadAllBytes(path);
                tex.LoadImage(imageBytes);
                observer.OnNext(tex);
            }
            else
            {
                observer.OnError(new FileNotFoundException("Can't find file at " + path));
            }

            return Disposable.Empty;
        });
    }

    public IObservable<Texture2D> LoadPhoto()
    {
        // The path is taken on the main thread, and Switch then forwards the texture from the file
        // load.
        return Observable.Start<string>(() =>
        {
            return PhotoManager.PhotoName();
        }, Scheduler.MainThread).Select(path => LoadPhoto(path)).Switch();
    }
    
    private WebCamDevice SelectCameraDevice()
    {

        Debug.LogFormat("Devices: {0} Current: {1}", WebCamTexture.devices.Length, _cameraIndex);
        // An index past the device list falls back to the first device. With no devices,
        // FirstOrDefault returns a default WebCamDevice.
        if (_cameraIndex < WebCamTexture.devices.Length)
        {
            return WebCamTexture.devices[_cameraIndex];
        }
        return WebCamTexture.devices.FirstOrDefault();
    }

    public void DeletePhoto()
    {
        string path = PhotoManager.PhotoName();
        if(File.Exists(path))
        {
            System.IO.File.Delete(path);
        } 
    }

    public void ChangeCamera()
    {
        if (_isChangingCamera)
        {
            return;
        }

        // The index wraps around, so with two devices it goes 0, 1, 0. Calls are ignored while a
        // restart is still running.
        _cameraIndex++;
        if (_cameraIndex >= WebCamTexture.devices.Length)
            _cameraIndex = 0;
        _isChangingCamera = true;
        StartCoroutine(RestartCamera());
    }
}
