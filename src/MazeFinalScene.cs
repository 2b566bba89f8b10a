/*
 * Moves the given character and telvavel objects onto this scene's marker transforms and activates
 * them, then plays each listed Animation after a delay of one twentieth of the fade-out duration.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MazeFinalScene : MonoBehaviour
{
    public Transform characterTransform;
    public Transform telvavelTransform;
    public Animation[] animations;

    public void Init(float fadeOutDuration, Transform character, Transform telvavel)
    {
        SetUpTransforms(characterTransform, character);
        SetUpTransforms(telvavelTransform, telvavel);

        // For example, a fadeOutDuration of 2 gives a 0.1-second wait.
        StartCoroutine(WaitAndPlayAnimations(fadeOutDuration/20));
    }

    IEnumerator WaitAndPlayAnimations(float waitTime)
    {
        yield return new WaitForSeconds(waitTime);

        foreach (var anim in animations)
        {
            anim.Play();
        }
    }

    void SetUpTransforms(Transform from, Transform to)
    {
        // Reparenting first makes the copied localScale relative to the same parent as the
        // marker's.
        to.transform.parent = from.transform.parent;
        to.position = from.position;
        to.rotation = from.rotation;
        to.localScale = from.localScale;
        to.gameObject.SetActive(true);
    }
}
