using System;
using UnityEngine;

/// <summary>
/// Takes, keeps and loads the photo used as a creative background.
/// </summary>
public interface IPhotoManager
{
    IObservable<Texture2D> TakePhoto();
    int CameraCount();
    IObservable<Texture2D> LoadPhoto();
    void DeletePhoto();
    void ChangeCamera();
}
