/*
 * Shows and hides a screen by fading its CanvasGroup toward alpha 1 or 0. Subscribing to a fade-in
 * activates the object, and a finished fade-out deactivates it; the instant variants set both
 * state and alpha at once.
 */
using System;
using UniRx;
using UnityEngine;
using UnityEngine.EventSystems;

public class AlphaScreen : UIBehaviour, IScreen
{
    [SerializeField]
    private CanvasGroup _canvasGroup;
    [SerializeField]
    private float _fadeTime = 0.5f;
    
    public IObservable<Unit> Show()
    {
        return _canvasGroup.Fade(1f, _fadeTime)
            .DoOnSubscribe(() => gameObject.SetActive(true));
    }

    public void ShowInstant()
    {
        gameObject.SetActive(true);
        _canvasGroup.alpha = 1f;
    }

    public IObservable<Unit> Hide()
    {
        return _canvasGroup.Fade(0f, _fadeTime)
            .DoOnCompleted(HideInstant);
    }

    public void HideInstant()
    {
        gameObject.SetActive(false);
        _canvasGroup.alpha = 0f;
    }
}
