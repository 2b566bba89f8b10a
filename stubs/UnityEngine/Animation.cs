// Stand-in for the engine's animation: legacy Animation plays named clips for their length on
// the simulated clock (a clip that the scene would hold but nobody gave is a blank one-second
// clip), Animator keeps the triggers it is given. Nothing moves: there is no art to move.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum WrapMode
    {
        Default = 0,
        Once = 1,
        Loop = 2,
        PingPong = 4,
        ClampForever = 8
    }

    public class AnimationClip : Object
    {
        public float length { get; set; } = 1f;

        public WrapMode wrapMode { get; set; }

        public bool legacy { get; set; } = true;
    }

    public class AnimationState
    {
        internal bool playing;

        internal AnimationState(AnimationClip clip)
        {
            this.clip = clip;
            wrapMode = clip.wrapMode;
        }

        public AnimationClip clip { get; private set; }

        public string name { get { return clip.name; } }

        public float length { get { return clip.length; } }

        public float speed { get; set; } = 1f;

        public float time { get; set; }

        public float normalizedTime
        {
            get { return length > 0f ? time / length : 1f; }
            set { time = value * length; }
        }

        public WrapMode wrapMode { get; set; }

        public bool enabled { get { return playing; } set { playing = value; } }

        public float weight { get; set; } = 1f;
    }

    public class Animation : Behaviour, IEnumerable, IFrameComponent
    {
        [NonSerialized] private readonly Dictionary<string, AnimationState> _states = new Dictionary<string, AnimationState>();

        public AnimationClip clip;

        public WrapMode wrapMode { get; set; }

        /// <summary>The state of a clip; a clip the object would hold but nobody gave is blank and lasts one second.</summary>
        public AnimationState this[string name]
        {
            get
            {
                if (!_states.TryGetValue(name, out var state))
                {
                    var c = clip != null && clip.name == name ? clip : new AnimationClip { name = name };
                    state = _states[name] = new AnimationState(c);
                }
                return state;
            }
        }

        public bool isPlaying { get { return _states.Values.Any(s => s.playing); } }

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

        public void Stop()
        {
            foreach (var s in _states.Values) s.playing = false;
        }

        public void Stop(string name)
        {
            if (_states.TryGetValue(name, out var s)) s.playing = false;
        }

        public void Sample() { }

        public IEnumerator GetEnumerator() { return _states.Values.ToList().GetEnumerator(); }

        void IFrameComponent.Tick()
        {
            if (!isActiveAndEnabled) return;
            foreach (var state in _states.Values.Where(s => s.playing))
            {
                state.time += Engine.DeltaTime * state.speed;
                var mode = state.wrapMode != WrapMode.Default ? state.wrapMode : wrapMode;
                if (state.time < state.length || mode == WrapMode.Loop || mode == WrapMode.PingPong || mode == WrapMode.ClampForever) continue;
                state.time = state.length;
                state.playing = false;
            }
        }
    }

    public enum AnimatorControllerParameterType
    {
        Float = 1,
        Int = 3,
        Bool = 4,
        Trigger = 9
    }

    public class AnimatorControllerParameter
    {
        public string name { get; set; }

        public AnimatorControllerParameterType type { get; set; }
    }

    public class Animator : Behaviour
    {
        [NonSerialized] private readonly List<string> _triggers = new List<string>();

        /// <summary>The controller's parameters; a scene would give them with the controller.</summary>
        public AnimatorControllerParameter[] parameters { get; set; } = new AnimatorControllerParameter[0];

        /// <summary>The triggers set so far, in order (read by the host).</summary>
        internal IReadOnlyList<string> Triggers { get { return _triggers; } }

        public void SetTrigger(string name) { _triggers.Add(name); }

        public void Play(string stateName) { _triggers.Add(stateName); }
    }
}
