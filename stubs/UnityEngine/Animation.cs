// Stand-in for the engine's animation: legacy Animation plays named clips for their length on
// the simulated clock (every clip is blank art lasting one second), Animator keeps the triggers
// it is given. Nothing moves: there is no art to move.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum WrapMode
    {
        Default = 0,
        Loop = 2
    }

    public class AnimationClip : Object
    {
    }

    public class AnimationState
    {
        internal bool playing;

        /// <summary>Every clip is blank art and lasts one second.</summary>
        public float length { get { return 1f; } }

        public float speed { get; set; } = 1f;

        public float time { get; set; }

        public float normalizedTime
        {
            get { return time / length; }
            set { time = value * length; }
        }

        public WrapMode wrapMode { get { return WrapMode.Default; } }
    }

    public class Animation : Behaviour, IFrameComponent
    {
        [NonSerialized] private readonly Dictionary<string, AnimationState> _states = new Dictionary<string, AnimationState>();

        public AnimationClip clip;

        /// <summary>The state of a clip, made when it is first asked for.</summary>
        public AnimationState this[string name]
        {
            get
            {
                if (!_states.TryGetValue(name, out var state)) state = _states[name] = new AnimationState();
                return state;
            }
        }

        public bool IsPlaying(string name) { return _states.TryGetValue(name, out var s) && s.playing; }

        public bool Play() { return clip != null && Play(clip.name); }

        /// <summary>Plays the named clip from its start, stopping the others.</summary>
        public bool Play(string animation)
        {
            var state = this[animation];
            foreach (var s in _states.Values) s.playing = false;
            state.time = 0f;
            state.playing = true;
            return true;
        }

        public void Sample() { }

        void IFrameComponent.Tick()
        {
            if (!isActiveAndEnabled) return;
            foreach (var state in _states.Values.Where(s => s.playing))
            {
                state.time += Engine.DeltaTime * state.speed;
                if (state.time < state.length) continue;
                state.time = state.length;
                state.playing = false;
            }
        }
    }

    public enum AnimatorControllerParameterType
    {
        Trigger = 9
    }

    public class AnimatorControllerParameter
    {
        public string name { get; }

        public AnimatorControllerParameterType type { get; }
    }

    public class Animator : Behaviour
    {
        [NonSerialized] private readonly List<string> _triggers = new List<string>();

        /// <summary>The controller's parameters: none, as the controller is art that is not shipped.</summary>
        public AnimatorControllerParameter[] parameters { get { return new AnimatorControllerParameter[0]; } }

        /// <summary>The triggers set so far, in order (read by the host).</summary>
        internal IReadOnlyList<string> Triggers { get { return _triggers; } }

        public void SetTrigger(string name) { _triggers.Add(name); }
    }
}
