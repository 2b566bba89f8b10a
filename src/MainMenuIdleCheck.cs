/*
 * Plays a punch-scale tween on the target; a running tween is first killed with completion, so the
 * scale is back at its end value before the next punch starts.
 */
using DG.Tweening;
using UnityEngine;

public class MainMenuIdleCheck : MonoBehaviour
{
    [SerializeField] private Transform _target;
    [SerializeField] private Vector3 _punchAddition = new Vector3(.1f, .1f, .1f);
    [SerializeField] private float _duration = .5f;
    [SerializeField] private float _elasticity = 1;
    [SerializeField] private int _vibrato = 10;
    private Tweener _scaleTween;

    public void Play()
    {
        if (_target)
        {
            _scaleTween?.Kill(true);
            _scaleTween = _target.DOPunchScale(_punchAddition, _duration, _vibrato, _elasticity);
        }
    }

    private void OnDestroy()
    {
        _scaleTween?.Kill();
    }
}
