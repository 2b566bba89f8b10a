/*
 * Gives the rest of the game one photo interface, delegating every call to the
 * PhotoManagerWebCamera component on the same object. It adds a statistics event to photo taking
 * and supplies the one file path used for the saved photo.
 */
using System;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using System.IO;


public class PhotoInfo
{
    public int Index;
    public Texture2D Texture;
}


public class PhotoManager : MonoBehaviour, IPhotoManager
{
    private IPhotoManager _currentPlatformManager;

    public static string PhotoName()
    {
        string appPath = Application.persistentDataPath;
        // The name is constant, so only one photo file exists at a time, and each save replaces
        // it.
        string pngPath = Path.Combine(appPath, "photo" + "0" + ".png");
        pngPath = pngPath.Replace("\\", "/");
        return pngPath;
    }

    public void Awake()
    {
        // The delegate is found in Awake, so the other methods work only once Awake has run and
        // the component exists.
        _currentPlatformManager = GetComponent<PhotoManagerWebCamera>();
    }

    public IObservable<Texture2D> TakePhoto()
    {
        return _currentPlatformManager.TakePhoto().Do(_ =>
        {
            // Do runs the statistics event once for each texture the camera produces, without
            // changing the texture.
            GVStatistics.Instance.MakePhotoEvent();
        });
    }

    public int CameraCount()
    {
        return _currentPlatformManager.CameraCount();
    }

    public IObservable<Texture2D> LoadPhoto()
    {
        return _currentPlatformManager.LoadPhoto();
    }

    public void DeletePhoto()
    {
        _currentPlatformManager.DeletePhoto();
    }

    public void ChangeCamera()
    {
        _currentPlatformManager.ChangeCamera();
    }
}
