/*
 * Moves its object from from to to with iTween each time the object is enabled, snapping to the
 * start position first. Disabling stops every iTween animation on the object.
 */
using UnityEngine;

public class ITweenPosition : MonoBehaviour
{

    public Vector3 from;

    public Vector3 to;

    public float duration;

    public float delay;

    public iTween.LoopType loopType;

    public iTween.EaseType easeType;

    public bool delayAtStart = true;

    public bool isLocalSpace = true;

    private void OnEnable()
    {
        ResetPosition();

        // With delayAtStart, the single move waits delay seconds and repeats by loopType.
        // Otherwise a first move starts at once and snaps back to from when it completes.
        if (delayAtStart)
        {
            iTween.MoveTo(gameObject,
                iTween.Hash(
                    "position", to,
                    "time", duration,
                    "islocal", isLocalSpace,
                    "delay", delay,
                    "easetype", easeType,
                    "looptype", loopType
                ));
        }
        else
        {
            iTween.MoveTo(gameObject,
                iTween.Hash(
                    "position", to,
                    "time", duration,
                    "islocal", isLocalSpace,
                    "easetype", easeType,
                    "oncomplete", "ResetPosition"
                ));

            // A zero delay skips the second, delayed and looping move, so only the immediate one
            // runs.
            if (delay != 0)
            {
                iTween.MoveTo(gameObject,
                    iTween.Hash(
                        "position", to,
                        "time", duration,
                        "islocal", isLocalSpace,
                        "delay", delay,
                        "easetype", easeType,
                        "looptype", loopType
                    ));
            }
        }
    }

    /// <summary>
    /// Сбрасывает состояние ITweenPosition.
    /// </summary>
    public void ResetPosition()
    {
        // Uses the same space as the moves, so from is read as local coordinates when isLocalSpace
        // is set.
        if (isLocalSpace)
            transform.localPosition = from;
        else
            transform.position = from;
    }

    void OnDisable()
    {
        iTween.Stop(gameObject);
    }
}
