/*
 * Rotates a level-select wheel about Z, either by whole 36-degree segments from the buttons or
 * freely by drag. OnDrag builds momentum and turns the wheel directly; after EndDrag, LateUpdate
 * keeps turning it by SpringDampen's decaying steps until momentum is negligible. A looping scroll
 * sound starts during dragging and stops when momentum drops low or the component is disabled.
 */
using UnityEngine;

public class LevelButtonsWheel : MonoBehaviour 
{
    #region properties

    /// <summary>
    /// Scales each drag offset into momentum: 35 gives a factor of 0.35.
    /// </summary>
    private float momentumAmount = 35f;
    public LevelSelectWindow levelSelectWindow;
    public const float segmentAngle = 36f;

    public bool isDisabled { get; private set; }

    #endregion

    #region vars

    private float rotationY = 0f;
    private float mMomentum = 0f;
    private bool mShouldMove = false;
    private bool mPressed = false;
    private Transform mTransform;
    private bool isPlayingSound;

    #endregion

    #region metodies

    void Awake()
    {
        mTransform = base.transform;
    }

    public void DisableInteraction()
    {
        isDisabled = true;
        // Finds the sibling buttons by name under the parent; if a child is missing, FindChild
        // returns null and this line throws.
        UIButton LeftButton = base.transform.parent.FindChild("Button Left").GetComponent<UIButton>();
        BoxCollider2D LeftButtonCollider = base.transform.parent.FindChild("Button Left").GetComponent<BoxCollider2D>();
        UIButton RightButton = base.transform.parent.FindChild("Button Right").GetComponent<UIButton>();
        BoxCollider2D RightButtonCollider = base.transform.parent.FindChild("Button Right").GetComponent<BoxCollider2D>();

        LeftButton.enabled = RightButton.enabled = LeftButtonCollider.enabled = RightButtonCollider.enabled = false;
    }

    void OnDisable()
    {
        AudioManager.StopSound(AudioManager.eSound.MENU_WHEEL_SCROLL);
    }

    public void OnPressRotateLeft()
    {
        RotateWheel(false);
    }

    public void OnPressRotateRight()
    {
        RotateWheel(true);
    }

    public void RotateWheel(bool onTheRight)
    {

        // Snaps to the segment grid, then steps one segment: from 50 degrees, FloorToInt(1.39) is
        // 1, so right goes to 72 and left goes to 0.
        rotationY = (Mathf.FloorToInt(rotationY / segmentAngle) + (onTheRight ? 1 : -1)) * segmentAngle;

        mTransform.localEulerAngles = new Vector3(0f, 0f, rotationY);

    }

    public void RotateToLevel(int numLevel)
    {
        // Moves back numLevel segments from the current floored segment; from 0, level 3 gives
        // -108 degrees.
        rotationY = (Mathf.FloorToInt(rotationY / segmentAngle) - numLevel) * segmentAngle;

        mTransform.localEulerAngles = new Vector3(0f, 0f, rotationY);
    }

    private void RotateWheel(float angleOffset)
    {
        rotationY += angleOffset;
        mTransform.localEulerAngles = new Vector3(0f, 0f, rotationY);
        // The loop sound starts only while dragging (mShouldMove false), and not again if it is
        // already playing.
        if (!isPlayingSound && !mShouldMove)
        {
            isPlayingSound = true;
            AudioManager.StopSound(AudioManager.eSound.MENU_WHEEL_SCROLL);
            AudioManager.PlaySound(AudioManager.eSound.MENU_WHEEL_SCROLL, loop: true);
        }
    }

    public void BeginDrag()
    {
        mMomentum = 0f;
        mShouldMove = false;
        mPressed = true;
    }

    public void OnDrag(float angleOffset)
    {
        // A Lerp with t 0.67 adds 67% of the scaled offset: an offset of 10 adds 10*0.35*0.67,
        // about 2.35.
        mMomentum = Mathf.Lerp(mMomentum, mMomentum + angleOffset * (0.01f * momentumAmount), (0.67f ));
        RotateWheel(angleOffset);
    }

    public void EndDrag()
    {
        mShouldMove = true;
        mPressed = false;
    }

    void LateUpdate()
    {
        float delta = RealTime.deltaTime;
        if (!mPressed)
        {
            if (mShouldMove)
            {
                // While coasting, the sound stops below 0.1, but the wheel keeps moving until
                // momentum falls under 0.0001.
                if (isPlayingSound && Mathf.Abs(mMomentum) < 0.1f)
                {
                    isPlayingSound = false;
                    AudioManager.StopSound(AudioManager.eSound.MENU_WHEEL_SCROLL);    
                }
                if (Mathf.Abs(mMomentum) > 0.0001f)
                {
                    float dampAmount = SpringDampen(ref mMomentum, 9f, delta);

                    RotateWheel(dampAmount);
                }
                else
                {
                    
                    mMomentum = 0f;
                    mShouldMove = false;
                }
            }
        }
        else
        {
            // While held, momentum decays without rotating the wheel, so a pause before release
            // leaves less coast.
            SpringDampen(ref mMomentum, 9f, delta);
            if (Mathf.Abs(mMomentum) < 0.16f && isPlayingSound)
            {
                isPlayingSound = false;
                AudioManager.StopSound(AudioManager.eSound.MENU_WHEEL_SCROLL);    
            }
        }
    }

    private float SpringDampen(ref float velocity, float strength, float deltaTime)
    {
        
        // Caps a long frame at 1 s, so the exponent below is at most 1000.
        if (deltaTime > 1f) deltaTime = 1f;

        // Decay per millisecond: strength 9 gives 0.991, so over a 16 ms frame velocity keeps
        // 0.991^16, about 0.865.
        float dampeningFactor = 1f - strength*0.001f;
        int ms = Mathf.RoundToInt(deltaTime * 1000f);
        float totalDampening = Mathf.Pow(dampeningFactor, ms);
        // Integrates the exponential decay over the frame as (f^ms-1)/ln f, about 14.9 for the 16
        // ms case, and scales the result by 0.06 into a rotation step.
        float momentum = velocity * ((totalDampening - 1f)/Mathf.Log(dampeningFactor));
        velocity = velocity * totalDampening;
        return momentum*0.06f;
    }

    #endregion
}
