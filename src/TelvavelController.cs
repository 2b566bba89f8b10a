/*
 * Plays the clip chosen by startAnimation on the object's Animation component each time the object
 * is enabled, and lets other code switch to one of three named clips.
 */
using UnityEngine;

public class TelvavelController : MonoBehaviour
{
    public enum eAnimation
    {
        DEFAULT = 0,
        ATTENTION2,
        SUPERMAN2,
        LOOK_AT_1
    }

    public eAnimation startAnimation;

    // анимации
    private Animation mAnimation = null;

    private void Awake()
    {
        // анимации
        mAnimation = GetComponent<Animation>();
    }

    private void OnEnable()
    {
        PlayAnimation(startAnimation);
    }

    // воспроизвести анимацию
    public void PlayAnimation(eAnimation anim)
    {
        // DEFAULT has no case, so it starts no clip and leaves the current animation as it is.
        switch (anim)
        {
            case eAnimation.ATTENTION2:
                mAnimation.Play("Attention 2");
                break;

            case eAnimation.SUPERMAN2:
                mAnimation.Play("Superman 2");
                break;

            case eAnimation.LOOK_AT_1:
                mAnimation.Play("Look At 1");
                break;
        }
    }
}
