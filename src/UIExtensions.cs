using System;
using UnityEngine;
using UniRx;
using DG.Tweening;

public static class UIExtensions
{
    /// <summary>
    /// Emits no values and completes when the fade tween finishes. Disposing the stream kills the
    /// tween with complete true, which leaves the alpha at its target.
    /// </summary>
    public static IObservable<Unit> Fade(this CanvasGroup canvasGroup, float targetAlpha, float duration)
    {
        return Observable.Create<Unit>(observer =>
        {
            Tweener tweener = canvasGroup.DOFade(targetAlpha, duration).OnComplete(observer.OnCompleted);
            return Disposable.Create(() => tweener.Kill(true));
        });
    }
}
