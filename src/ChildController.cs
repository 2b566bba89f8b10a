/*
 * Shows the child model frozen in one pose: Awake caches the Animation component, Start applies
 * the pose chosen in startAnimation, and PlayAnimation can change it later.
 */
using UnityEngine;

using DG.Tweening;

public class ChildController : MonoBehaviour{

	public enum eAnimation{
		DEFAULT,
		T_POSE,
		WRONG_CLOTHES,
		CORRECT_CLOTHES,
	}

	public eAnimation startAnimation;

	public UITexture defaultObj;
	public UITexture hot;
	public UITexture cold;
	public UITexture correct_clothes;
	public UITexture collision;

	private Animation animator;

	void Awake(){
		animator = GetComponent<Animation>();
	}

	void Start(){
		PlayAnimation(startAnimation);
	}

	/// <summary>
	/// Each case plays its named clip and sets that clip's speed to 0, so the model holds still
	/// instead of animating. If the object has no Animation component, nothing happens.
	/// </summary>
	public void PlayAnimation(eAnimation anim){
		switch(anim){
		case eAnimation.DEFAULT:
			if(animator != null){
				animator.Play("Default");
				animator["Default"].speed = 0;
			}
			break;
		case eAnimation.T_POSE:
			if(animator != null){
				animator.Play("T-pose");
				animator["T-pose"].speed = 0;
			}
			break;
		case eAnimation.WRONG_CLOTHES:
			if(animator != null){
				animator.Play("No");
				animator["No"].speed = 0;
			}
			break;
		case eAnimation.CORRECT_CLOTHES:
			if(animator != null){
				animator.Play("Happy");
				animator["Happy"].speed = 0;
			}
			break;
		}
	}
}
