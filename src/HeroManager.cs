/*
 * Switches one character's visible emotion. Each emotion has an animation clip played on the
 * Animation component and a sprite object that becomes the only active one of four. SetEmotion
 * records the new emotion, ignores repeats, and acts only while emotionActive is set or when
 * forced.
 */
using UnityEngine;
using System.Collections.Generic;

public class HeroManager : MonoBehaviour
{
    public AnimationClip aNormal;
    public AnimationClip aGood;
    public AnimationClip aBad;
    public AnimationClip aEatUp;

    public GameObject sNormal;
    public GameObject sGood;
    public GameObject sBad;
    public GameObject sEatUp;


    public enum eEmotion
    {
        NORMAL,
        GOOD,
        BAD,
        EAT_UP
    }

    public List<GameObject> heroes = new List<GameObject>();

    public bool emotionActive = false;

    public eEmotion currentEmotion;

    void Start()
    {
        // Seeds a different emotion so the following NORMAL request is not skipped as a repeat and
        // the normal sprite gets shown.
        currentEmotion = eEmotion.EAT_UP;
        emotionActive = true;
        SetEmotion(eEmotion.NORMAL,false);
    }

    public void SetEmotion(eEmotion emotion, bool force = false)
    {
        if (emotionActive || force) 
        {
            if (emotion == currentEmotion)
                return;

            // Recorded before ChangeEmotion checks activity, so on an inactive object the emotion
            // is stored with no visual change, and a later request for the same emotion returns
            // early.
            currentEmotion = emotion;

            switch (emotion)
            {
                case eEmotion.GOOD:
                    ChangeEmotion(aGood, sGood, true);
                    break;
                case eEmotion.NORMAL:
                    ChangeEmotion(aNormal, sNormal, true);
                    break;
                case eEmotion.BAD:
                    ChangeEmotion(aBad, sBad, true);
                    break;
                case eEmotion.EAT_UP:
                    ChangeEmotion(aEatUp, sEatUp, true);
                    break;
            }
        }
    }

    void ChangeEmotion(AnimationClip aClip, GameObject targetEmotion, bool animated)
    {
        if (gameObject != null && gameObject.activeInHierarchy)
        {

            if (aClip != null)
            {
                Animation animation = transform.GetComponent<Animation>();

                if (animation != null && animated)
                {
                    animation.Play(aClip.name);
                }
            }
            if (targetEmotion != null)
            {
                // Expects all four sprite objects to be assigned; they are hidden first so exactly
                // the target stays visible.
                sNormal.gameObject.SetActive(false);
                sGood.gameObject.SetActive(false);
                sBad.gameObject.SetActive(false);
                sEatUp.gameObject.SetActive(false);

                targetEmotion.gameObject.SetActive(true);
             
            }
        }
    }
}
