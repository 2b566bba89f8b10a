/*
 * Plays one of several tweened popups, with an optional random voice comment when none is already
 * playing. After a forward tween completes it waits hideDelay seconds and reverses the tween. The
 * isVisible and playForward flags track the phase, so a repeated Show reuses the current popup
 * instead of picking a new one.
 */
using System.Collections;
using UnityEngine;
using UniRx;

public class CorrectMoveDialog : MonoBehaviour
{
    public TweenPosition[] tweenPositions;

    private bool isVisible = false;
    /// <summary>
    /// True from the start of a forward play until the delayed reverse begins.
    /// </summary>
    private bool playForward = false;

    private TweenPosition activeTween;
	private void Awake ()
	{
        foreach (var tweenPos in tweenPositions)
		{
            tweenPos.transform.parent.gameObject.SetActive(false);
        }
	}

    public float hideDelay = 0.35f;

    /// <summary>
    /// A numTween of -1 picks a random popup; any other value indexes tweenPositions directly and
    /// must be in range.
    /// </summary>
    public void Show(int numTween = -1, bool needVoice = true) {
        if (!AudioManager.IsZenriviaVoice() && needVoice)
        {
            AudioManager.PlayZenriviaVoiceEmpty(LocalizationKeys.Puzzle.Comments.Random());
        }

        gameObject.SetActive(true);
        if (!isVisible)
        {
            isVisible = true;
            activeTween = numTween == -1
                ? tweenPositions[Random.Range(0, tweenPositions.Length)]
                : tweenPositions[numTween];
            foreach (var tweenPos in tweenPositions)
            {
                if (tweenPos != activeTween)
                {
                    tweenPos.transform.parent.gameObject.SetActive(false);
                }
            }

            activeTween.transform.parent.gameObject.SetActive(true);
            activeTween.PlayForward();
            playForward = true;
        }
        else if (!playForward)
        {
            // A Show during the reverse tween turns the same popup forward again.
            activeTween.PlayForward();
            playForward = true;
        }
    }

    /// <summary>
    /// A forward finish schedules the delayed hide, and a reverse finish marks the popup hidden so
    /// the next Show picks anew.
    /// </summary>
    public void OnCompleteTweenAnimation() {
        if (playForward)
        {
            StartCoroutine(WaitAndHide());
        } else
        {
            isVisible = false;
        }
    }

    IEnumerator WaitAndHide()
    {
        yield return new WaitForSeconds(hideDelay);
        playForward = false;
        activeTween.PlayReverse();
    }
}
