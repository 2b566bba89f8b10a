// Stand-in for the Appodeal ads SDK (AppodealAds.Unity.Api.Appodeal): initialize loads the ad
// types asked for, show plays a loaded ad and reports it through the listeners, all on later
// frames of the simulated clock (unscaled: an ad runs outside the game's time). Nothing is
// fetched or drawn; what was shown is recorded in StandIn.Ads.
using System;
using System.Collections.Generic;
using System.Linq;
using AppodealAds.Unity.Common;
using UnityEngine;

namespace AppodealAds.Unity.Api
{
    public static class Appodeal
    {
        public const int INTERSTITIAL = 1;
        public const int SKIPPABLE_VIDEO = 2;
        public const int NON_SKIPPABLE_VIDEO = 256;

        private const float LoadSeconds = 1f;
        /// <summary>How long an ad stays on screen: a video plays, an interstitial waits to be closed.</summary>
        private const float ShowSeconds = 2f;

        private static readonly int[] Types = { INTERSTITIAL, SKIPPABLE_VIDEO, NON_SKIPPABLE_VIDEO };
        private static readonly List<Pending> _pending = new List<Pending>();

        private static int _confirmed;
        private static int _initialized;
        private static int _loaded;
        private static int _showing;
        private static bool _logging;
        private static IInterstitialAdListener _interstitialListener;
        private static ISkippableVideoAdListener _skippableListener;
        private static INonSkippableVideoAdListener _nonSkippableListener;

        static Appodeal()
        {
            Engine.AfterUpdate += RunDue;
            Engine.Resetting += Reset;
        }

        internal static int Initialized { get { return _initialized; } }

        public static void setLogging(bool logging) { _logging = logging; }

        /// <summary>Nothing to check here: no location is asked for.</summary>
        public static void disableLocationPermissionCheck() { }

        public static void setInterstitialCallbacks(IInterstitialAdListener listener) { _interstitialListener = listener; }

        public static void setSkippableVideoCallbacks(ISkippableVideoAdListener listener) { _skippableListener = listener; }

        public static void setNonSkippableVideoCallbacks(INonSkippableVideoAdListener listener) { _nonSkippableListener = listener; }

        /// <summary>Skippable video has to be confirmed before initialize, or it is left out.</summary>
        public static void confirm(int adTypes) { _confirmed |= adTypes; }

        public static void initialize(string appKey, int adTypes)
        {
            if (_logging) Debug.Log("Appodeal: initialize " + appKey + " types " + adTypes);
            foreach (var type in Types)
            {
                if ((adTypes & type) == 0 || (_initialized & type) != 0) continue;
                if (type == SKIPPABLE_VIDEO && (_confirmed & SKIPPABLE_VIDEO) == 0) continue;
                _initialized |= type;
                Load(type);
            }
        }

        /// <summary>True if any of the given types has an ad ready.</summary>
        public static bool isLoaded(int adTypes) { return (_loaded & adTypes) != 0; }

        /// <summary>Shows a loaded ad of one of the given types; false if none is ready or one is on screen.</summary>
        public static bool show(int adTypes)
        {
            if (_showing != 0) return false;
            var type = Types.FirstOrDefault(t => (adTypes & _loaded & t) != 0);
            if (type == 0) return false;
            _loaded &= ~type;
            _showing = type;
            StandIn.Ads.Shown.Add(type);
            Later(0f, () => Notify(type, "shown",
                () => _interstitialListener?.onInterstitialShown(),
                () => _skippableListener?.onSkippableVideoShown(),
                () => _nonSkippableListener?.onNonSkippableVideoShown()));
            Later(ShowSeconds, () =>
            {
                if (type != INTERSTITIAL)
                    Notify(type, "finished", null, () => _skippableListener?.onSkippableVideoFinished(), () => _nonSkippableListener?.onNonSkippableVideoFinished());
                _showing = 0;
                Notify(type, "closed",
                    () => _interstitialListener?.onInterstitialClosed(),
                    () => _skippableListener?.onSkippableVideoClosed(),
                    () => _nonSkippableListener?.onNonSkippableVideoClosed());
                Load(type);
            });
            return true;
        }

        private static void Load(int type)
        {
            Later(LoadSeconds, () =>
            {
                if ((_initialized & type) == 0) return;
                _loaded |= type;
                Notify(type, "loaded",
                    () => _interstitialListener?.onInterstitialLoaded(),
                    () => _skippableListener?.onSkippableVideoLoaded(),
                    () => _nonSkippableListener?.onNonSkippableVideoLoaded());
            });
        }

        private static void Notify(int type, string what, Action interstitial, Action skippable, Action nonSkippable)
        {
            if (_logging) Debug.Log("Appodeal: " + (type == INTERSTITIAL ? "interstitial" : type == SKIPPABLE_VIDEO ? "skippable video" : "non-skippable video") + " " + what);
            var call = type == INTERSTITIAL ? interstitial : type == SKIPPABLE_VIDEO ? skippable : nonSkippable;
            try { call?.Invoke(); }
            catch (Exception e) { Debug.LogException(e); }
        }

        /// <summary>Runs the action on a later frame, once this much unscaled time has passed.</summary>
        private static void Later(float delay, Action action)
        {
            _pending.Add(new Pending { Frame = Engine.FrameCount, Due = Engine.UnscaledTime + delay, Action = action });
        }

        private static void RunDue()
        {
            foreach (var p in _pending.Where(p => p.Frame < Engine.FrameCount && p.Due <= Engine.UnscaledTime).ToList())
            {
                _pending.Remove(p);
                p.Action();
            }
        }

        private static void Reset()
        {
            _pending.Clear();
            _confirmed = _initialized = _loaded = _showing = 0;
            _logging = false;
            _interstitialListener = null;
            _skippableListener = null;
            _nonSkippableListener = null;
        }

        private class Pending
        {
            public int Frame;
            public float Due;
            public Action Action;
        }
    }
}
