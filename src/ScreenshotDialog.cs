using DG.Tweening;
using System.Collections.Generic;
using UniRx;
using UnityEngine;

/// <summary>
/// ScreenshotDialog class.
/// </summary>
public class ScreenshotDialog : Zenrivia.Window
{
    public UITexture uiTexture;
    /// <summary>
    /// numStickers - List of used stickers.
    /// </summary>
    private List<int> numStickers;

    private static PermissionProvider _permissionProvider;

    /// <summary>
    /// Sets the image and adjusts the size of the window.
    /// </summary>
    /// <param name="texture">Screenshot image</param>
    /// <param name="NumStickers">List of used stickers</param>
    public void Show(ref Texture2D texture, List<int> NumStickers)
    {
        uiTexture.mainTexture = texture;
        // The list is kept by reference, so later changes by the caller show up in the statistics
        // event sent on save.
        numStickers = NumStickers;
        
        // Scales the widget height so its aspect ratio matches the texture: with a 400x300 widget
        // and a 1920x1080 texture, 300 * (400/300) / (1920/1080) gives 225.
        uiTexture.height = Mathf.RoundToInt(uiTexture.height * ((float)uiTexture.width / uiTexture.height) / ((float)texture.width / texture.height));

        Show(false);
    }
    /// <summary>
    /// Called when save is canceled.
    /// </summary>
    public void OnCancel()
    {
        Close();
        // The texture is dropped after closing, so the dialog never keeps the screenshot alive
        // once cancelled.
        uiTexture.mainTexture = null;
    }

    private void Awake()
    {
        // The provider is static and created only once, so every dialog instance shares it, and a
        // destroyed provider is made again.
        if (!_permissionProvider)
        {
            _permissionProvider = new GameObject("Permission provider").AddComponent<PermissionProvider>();
        }
    }
    /// <summary>
    /// Called when save is confirmed.
    /// First, save screenchot to statistic.
    /// Then, once the storage permission is verified, the image is saved to the device library.
    /// </summary>
    public void OnOK()
    {
        // The statistics event is sent before the permission check, so it is recorded even when
        // the save later fails or is refused.
        GVStatistics.Instance.SaveScreenshotEvent(CoreData.Instance.nActiveLevel, numStickers);
        _permissionProvider.VerifyStorage()
            .DoOnCompleted(() =>
            {
                // The save runs only after VerifyStorage completes; an error goes to the error
                // handler and skips this block.
                var unityPlayer = new AndroidJavaClass("zenrivia.mult.i.androidnotifications.PluginsActivity");
                bool isSaved = unityPlayer.CallStatic<bool>("SaveScreenshotToLibrary", ((Texture2D)uiTexture.mainTexture).EncodeToPNG());
                unityPlayer.Dispose();
                if (!isSaved)
                {
                    GameObject infoWnd = WindowManager.OpenWindow(WindowManager.eWindow.INFO, false);
                    infoWnd.GetComponent<InfoWindow>().Init(InfoWindow.eType.PHOTO_ERROR);
                }

                // The texture is released on both the success path and the error path, because
                // each one ends the save attempt.
                uiTexture.mainTexture = null;
            })
            .Subscribe(_ =>
            {

            }, e =>
            {
                Debug.LogException(e);

                GameObject infoWnd = WindowManager.OpenWindow(WindowManager.eWindow.INFO, false);
                infoWnd.GetComponent<InfoWindow>().Init(InfoWindow.eType.SAVE_PERMISSION_ERROR);
                uiTexture.mainTexture = null;
            })
            .AddTo(gameObject);
        // The dialog closes at once while the permission check and the save carry on
        // asynchronously; the subscription is tied to this gameObject.
        Close();
    }

    private void OnImageSaved(ISN_Result result)
    {
        // The handler unsubscribes first, so it runs once for each save request.
        IOSCamera.OnImageSaved -= OnImageSaved;
        if (result.IsSucceeded) {
            Debug.Log("OnImageSaved success");
        }
        else {
            Debug.Log("OnImageSaved faild");
            GameObject infoWnd = WindowManager.OpenWindow(WindowManager.eWindow.INFO, false);
            infoWnd.GetComponent<InfoWindow>().Init(InfoWindow.eType.PHOTO_ERROR);
        }
    }
}
