/*
 * Extends the standard slider with a callback that fires when the pointer is released, after the
 * base slider has handled the release.
 */
using System;
using UnityEngine.EventSystems;
using UnityEngine.UI;

using UnityEngine;

namespace DRARITEC.Lantern.Scripts.Manipulation
{
    class ExtendedSlider : Slider
    {
        public Action OnSlideEnded;

        public override void OnPointerUp(PointerEventData eventData)
        {
            base.OnPointerUp(eventData);
            if (OnSlideEnded != null) OnSlideEnded();
        }
    }
}
