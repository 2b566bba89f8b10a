/*
 * Moves a Transform in local space from one configured point to another with DOTween. OnEnable
 * snaps the Transform to _from and builds the tween, with optional endless looping and a start
 * delay. OnDisable kills it. PlayReverse runs the tween backward.
 */
using UnityEngine;
using DG.Tweening;

public class TweenerPosition : MonoBehaviour 
{
	[SerializeField] private Vector3 _from;
	[SerializeField] private Vector3 _to;
	[SerializeField] private bool _looped = true;
	[SerializeField] private Transform _transform;
	[SerializeField] private float _duration;
	[SerializeField] private LoopType _loopType;
	[SerializeField] private AnimationCurve _ease;
	[SerializeField] private bool _hasDelay;
	[SerializeField] private float _delay = 1f;

	Tweener _tweener;

	public void OnEnable()
	{
		_transform.localPosition = _from;
		// SetAutoKill(false) keeps the tween alive after it ends, so PlayReverse can still run it
		// backward.
		_tweener = _transform.DOLocalMove(_to, _duration).SetEase(_ease).SetAutoKill(false);
		if(_looped)
			_tweener.SetLoops(-1, _loopType);
		if(_hasDelay)
			_tweener.SetDelay(_delay);
	}

	void OnDisable()
	{
		// Kill(true) completes the tween first, so a disabled object is left at the tween's end
		// state.
		_tweener.Kill(true);
	}

	public void PlayReverse()
	{
		_tweener.PlayBackwards();
	}
}
