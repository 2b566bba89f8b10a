// Stand-in for the device camera (WebCamTexture): the device has a back and a front camera; a
// playing camera gives blank frames of the size asked for.
using System;
using System.Linq;

namespace UnityEngine
{
    public struct WebCamDevice
    {
        internal WebCamDevice(string name, bool isFrontFacing)
        {
            this.name = name;
            this.isFrontFacing = isFrontFacing;
        }

        public string name { get; private set; }

        public bool isFrontFacing { get; private set; }
    }

    public class WebCamTexture : Texture
    {
        private readonly string _deviceName;
        private bool _playing;
        private int _lastFrame = -1;

        public WebCamTexture(string deviceName, int requestedWidth, int requestedHeight, int requestedFPS)
        {
            _deviceName = deviceName;
            width = requestedWidth;
            height = requestedHeight;
        }

        public static WebCamDevice[] devices
        {
            get { return new[] { new WebCamDevice("Camera 0", false), new WebCamDevice("Camera 1", true) }; }
        }

        public bool isPlaying { get { return _playing; } }

        /// <summary>A new frame comes every frame of the engine loop while the camera plays.</summary>
        public bool didUpdateThisFrame
        {
            get
            {
                if (!_playing || _lastFrame == Engine.FrameCount) return false;
                _lastFrame = Engine.FrameCount;
                return true;
            }
        }

        public int videoRotationAngle { get { return 0; } }

        public bool videoVerticallyMirrored { get { return false; } }

        public void Play()
        {
            if (!devices.Any(d => d.name == _deviceName)) throw new InvalidOperationException("No camera named " + _deviceName);
            _playing = true;
        }

        public void Pause() { _playing = false; }

        public void Stop() { _playing = false; }

        public Color[] GetPixels() { return new Color[width * height]; }
    }
}
