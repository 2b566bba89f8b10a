// Stand-in for the engine's audio: a clip knows its length; a source plays a clip for that long
// on the simulated clock (scaled time unless the listener is paused), so "wait until it is done"
// code completes. Nothing is heard.
using System;

namespace UnityEngine
{
    public class AudioClip : Object
    {
        private float _length;

        public float length { get { return _length; } }

        public int samples { get; private set; }

        public int channels { get; private set; }

        public int frequency { get; private set; }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip
            {
                name = name,
                samples = lengthSamples,
                channels = channels,
                frequency = frequency,
                _length = frequency > 0 ? (float)lengthSamples / frequency : 0f
            };
        }
    }
}
