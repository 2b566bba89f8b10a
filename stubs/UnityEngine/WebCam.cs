// Stand-in for the device camera (WebCamTexture): the cameras come from StandIn.Host.Cameras; a
// playing camera gives blank frames of the size asked for.
using System;
using System.Linq;

namespace UnityEngine
{
    public struct WebCamDevice
    {
        public WebCamDevice(string name, bool isFrontFacing)
        {
            this.name = name;
            this.isFrontFacing = isFrontFacing;
        }

        public string name { get; private set; }

        public bool isFrontFacing { get; private set; }
    }

    public class WebCamTexture : Texture
    {
        private bool _playing;
        private int _lastFrame = -1;

        public WebCamTexture(string deviceName, int requestedWidth, int requestedHeight, int requestedFPS)
        {
            this.deviceName = deviceName;
            width = requestedWidth;
            height = requestedHeight;
            requestedFPS_ = requestedFPS;
        }

        private readonly int requestedFPS_;

        public static WebCamDevice[] devices { get { return StandIn.Host.Cameras.ToArray(); } }

        public string deviceName { get; set; }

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
            if (!devices.Any(d => d.name == deviceName)) throw new InvalidOperationException("Could not start the camera " + deviceName);
            _playing = true;
        }

        public void Pause() { _playing = false; }

        public void Stop() { _playing = false; }

        public Color[] GetPixels() { return new Color[width * height]; }
    }
}
