/*
 * PlayNext sets the trigger named by _triggerName (default Next) on the assigned Animator, so each
 * call moves its controller on by one triggered transition.
 */
using System.Linq;
using UnityEngine;

public class AnimationSlider : MonoBehaviour
{
    [SerializeField] private Animator _animator;
    [SerializeField] private string _triggerName = "Next";

    private void Start()
    {
        if (_animator)
        {
            var p = _animator.parameters.FirstOrDefault(x => (x.name == _triggerName && x.type == AnimatorControllerParameterType.Trigger));

        }
    }

    public void PlayNext()
    {
        _animator.SetTrigger(_triggerName);
    }
}
