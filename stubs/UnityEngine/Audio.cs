// Stand-in for the engine's audio: a clip knows its length; a source plays a clip for that long
// on the simulated clock (unscaled time, stopped while the listener is paused), so "wait until it
// is done" code completes. Nothing is heard.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class AudioClip : Object
    {
        private float _length;

        public float length { get { return _length; } }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip { name = name, _length = frequency > 0 ? (float)lengthSamples / frequency : 0f };
        }
    }

    public static class AudioListener
    {
        /// <summary>Pauses every audio source, as the engine does; they go on when it is cleared.</summary>
        public static bool pause { get; set; }
    }

    public class AudioSource : Behaviour, IFrameComponent
    {
        [NonSerialized] private bool _playing;
        [NonSerialized] private bool _paused;
        [NonSerialized] private float _time;
        [NonSerialized] private readonly List<float> _oneShots = new List<float>();

        public AudioClip clip { get; set; }

        public float volume { get; set; } = 1f;

        public bool loop { get; set; }

        public bool mute { get; set; }

        public bool playOnAwake { get; set; } = true;

        /// <summary>Playing the clip, or a one-shot, and not paused.</summary>
        public bool isPlaying { get { return !_paused && (_playing || _oneShots.Count > 0); } }

        public float time { get { return _time; } }

        public void Play()
        {
            _time = 0f;
            _paused = false;
            _playing = clip != null;
        }

        public void Stop()
        {
            _playing = false;
            _paused = false;
            _time = 0f;
            _oneShots.Clear();
        }

        public void Pause() { if (_playing || _oneShots.Count > 0) _paused = true; }

        public void UnPause() { _paused = false; }

        public void PlayOneShot(AudioClip clip) { PlayOneShot(clip, 1f); }

        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
            if (clip != null) _oneShots.Add(clip.length);
        }

        /// <summary>Audio runs on unscaled time: the engine's Time.timeScale does not slow it.</summary>
        void IFrameComponent.Tick()
        {
            if (_paused || AudioListener.pause || !isActiveAndEnabled) return;
            float dt = Engine.UnscaledDeltaTime;
            for (int i = _oneShots.Count - 1; i >= 0; i--)
            {
                _oneShots[i] -= dt;
                if (_oneShots[i] <= 0f) _oneShots.RemoveAt(i);
            }
            if (!_playing || clip == null) return;
            _time += dt;
            if (_time < clip.length) return;
            if (loop && clip.length > 0f) _time %= clip.length;
            else
            {
                _time = 0f;
                _playing = false;
            }
        }
    }
}
