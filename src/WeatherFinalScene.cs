/*
 * Runs the end-of-level presentation. Show builds an observable that, on subscribe, hides the
 * pre-animation UI and enables its tweens, then runs a delay stage, the result animation and a
 * second delay stage. Hide puts the UI and the tweens back. ShowCharacter moves the child to the
 * childPosition anchor. ShowItemsWin reveals the after-animation UI whenever the caller chooses.
 */
using System;
using MiniGames.Weather;
using UniRx;
using UnityEngine;
using DG.Tweening;


public class WeatherFinalScene : MonoBehaviour
{
    public ChildController childController;
    [SerializeField] private WeatherCharacter _character;
    public Transform childPosition;

    public GameObject[] uiItemsToDisbleBeforeAnimation;
    public GameObject[] uiItemsToEnableAfterAnimation;
    public ITweenPosition[] uiTweenBeforeAnimation;
    public ITweenPosition[] uiTweenAfterAnimation;

    public void Hide()
    {
        SetUIitemVisible(uiItemsToDisbleBeforeAnimation, true);
        SetUIitemVisible(uiItemsToEnableAfterAnimation, false);
        foreach (var itemTween in uiTweenBeforeAnimation)
        {
            // Each tween returns to its starting position before being disabled, so the next Show
            // starts from the same point.
            itemTween.ResetPosition();
            itemTween.enabled = false;
        }
    }

    public IObservable<Unit> Show(bool success)
    {
        // Every stage carries no items, so subscribers only ever see completion. Concat starts
        // each stage when the previous one completes.
        return Observable.Empty<Unit>() //
            .Delay(TimeSpan.FromSeconds(1f))
            .Concat(
                ShowFinalResult(success), //
                Observable.Empty<Unit>() //
                    .Delay(TimeSpan.FromSeconds(1f))
            ).DoOnSubscribe(() =>
            {
                // Runs at subscription time, before the first delay, and again for every new
                // subscription.
                SetUIitemVisible(uiItemsToDisbleBeforeAnimation, false);
                foreach (var itemTween in uiTweenBeforeAnimation)
                {
                    itemTween.enabled = true;
                }
            });
    }

    private void SetUIitemVisible(GameObject[] uiItems, Boolean visible)
    {
        foreach (var uiItem in uiItems)
        {
            uiItem.SetActive(visible);
        }
    }

    public void ShowCharacter()
    {
        // Moves the child's parent under the anchor's parent and copies the anchor's position,
        // rotation and localScale onto it.
        SetUpTransforms(childPosition, childController.transform.parent);
        childController.PlayAnimation(ChildController.eAnimation.DEFAULT);
    }

    public IObservable<Unit> ShowFinalResult(Boolean success)
    {
        return Observable.Create<Unit>(observable =>
        {
            var mySequence = DOTween.Sequence();
            if (success)
            {
                // On success: happy face, then a bob up 0.025 and back, 0.35 s each way, looped 3
                // times, about 2.1 s in all. On failure: the collision face (1000), with no tweens
                // added.
                _character.SetEmotion(0, true);
                // The base height is captured once, so every loop returns to the same y.
                var childTransform = childController.transform.position;
                mySequence.Append(childController.transform.DOMoveY(childTransform.y + 0.025f, 0.35f));
                mySequence.Append(childController.transform.DOMoveY(childTransform.y, 0.35f));
                mySequence.SetLoops(3);
            }
            else
            {
                _character.SetEmotion(1000);
            }

            // The sequence finishing completes the observable, which lets Concat move on to the
            // final delay.
            mySequence.OnComplete(observable.OnCompleted);
            mySequence.Play();

            // Unsubscribing early kills the sequence without completing it, so the child stays
            // wherever the bob stopped.
            return Disposable.Create(() => { mySequence.Kill(false); });
        });
    }

    private void SetUpTransforms(Transform from, Transform to)
    {
        to.transform.parent = from.transform.parent;
        to.position = from.position;
        to.rotation = from.rotation;
        to.localScale = from.localScale;
    }

    public void ShowItemsWin()
    {
        SetUIitemVisible(uiItemsToEnableAfterAnimation, true);
    }
}
