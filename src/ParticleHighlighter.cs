/*
 * Highlights a target with a constantly spinning particle effect. The effect is placed at the
 * target's combined renderer bounds and scaled to cover them. It stays active until the
 * subscription is disposed or the target is disabled.
 */
using System;
using System.Linq;
using DG.Tweening;
using UniRx;
using UniRx.Triggers;
using UnityEngine;

public class ParticleHighlighter : MonoBehaviour, IObjectSearchHighlighter
{
	[SerializeField] private GameObject _particleEffect;
	[SerializeField] private Vector3 _rotationSpeed = new Vector3(0, 0, 360);

	private Tweener _tweener;

	[SerializeField] private Vector3 _punchScale = new Vector3(0.1f, 0.1f, 0.1f);
	[SerializeField] private float _punchDuration = 0.56f;
	[SerializeField] private int _vibrato = 10;
	[SerializeField] private int _elasticity = 1;

	private void Start()
	{
		// SetSpeedBased makes 100 a rate in degrees per second. _rotationSpeed is the rotation of
		// one loop, and -1 repeats it without end.
		_tweener = _particleEffect.transform.DORotate(_rotationSpeed, 100, RotateMode.FastBeyond360)
			.SetEase(Ease.Linear)
			.SetLoops(-1)
			.SetSpeedBased();
	}

	private void OnDestroy()
	{
		_tweener.Kill();
	}

	public IObservable<Unit> Highlight(GameObject target)
	{
		return Observable.Create<Unit>(observer =>
				{
					_particleEffect.SetActive(true);

					var renderers = target.GetComponentsInChildren<Renderer>();

					// Joins all child renderer bounds into one box that encloses them.
					var bounds = renderers
						.Select(x => x.bounds)
						.Aggregate((x,y) => new Bounds{min = Vector3.Min(x.min, y.min),max = Vector3.Max(x.max, y.max)});

					var sphereRadius = _particleEffect.GetComponent<ParticleSystem>().shape.radius;
					// Scales the effect's shape radius to the largest extent. With extents (0.5,
					// 1, 0.2) and radius 0.5, the factors are (1, 2, 0.4), so the scale is 2.
					var scaleFactor = bounds.extents / sphereRadius;
					var scale = Mathf.Max(scaleFactor.x, scaleFactor.y, scaleFactor.z);

					_particleEffect.transform.localScale = new Vector3(scale, scale, scale);
					_particleEffect.transform.position = bounds.center;

					return Disposable.Create(() =>
					{
						if (_particleEffect != null)
						{
							_particleEffect.SetActive(false);
						}
					});
				})
				.TakeUntil(target.OnDisableAsObservable());
	}
}
