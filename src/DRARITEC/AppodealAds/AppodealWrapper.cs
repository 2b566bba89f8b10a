/*
 * MonoBehaviour that decides when interstitial and video ads may be shown and reports when they
 * close. Start loads AppodealConfig, starts its download coroutine and builds timers from the
 * cached intervals. When the download succeeds, OnConfigLoaded rebuilds the timers, registers this
 * object for SDK callbacks and initializes the SDK for the enabled ad types. Show calls pass
 * through CanShow checks that keep the two ad kinds from overlapping. The SDK's closed callbacks,
 * or a four-second watchdog for video, clear the visibility flags and raise BannerClosed.
 */
using System;
using System.Collections;
using AppodealAds.Unity.Api;
using AppodealAds.Unity.Common;
using UnityEngine;

namespace DRARITEC.AppodealAds
{
    public class AppodealWrapper : MonoBehaviour, IInterstitialAdListener, INonSkippableVideoAdListener, ISkippableVideoAdListener
    {
        public event Action BannerClosed;

        private bool FirstRun { get; set; }
        private const string FirstRunKey = "appodeal.first_run";

        private AppodealConfig _config;
        private AppodealTimer _interstitialTimer;
        private AppodealTimer _videoTimer;

        private bool _inited;
        private bool _videoActuallyStarted;

        private bool _interstitialVisible;
        private bool _videoVisible;

        public void Awake()
        {
        }

        public void Start()
        {
            DontDestroyOnLoad(gameObject);
            // Read before the key is written, so FirstRun is true only for the whole first
            // session.
            FirstRun = !PlayerPrefs.HasKey(FirstRunKey);
            PlayerPrefs.SetInt(FirstRunKey, 1);
            PlayerPrefs.Save();

            _config = new AppodealConfig();
            StartCoroutine(_config.UpdateConfig());
            _interstitialTimer = new AppodealTimer(_config.InterstitialInterval);
            _videoTimer = new AppodealTimer(_config.VideoInterval);

            // Subscribing after StartCoroutine still catches the event, because the coroutine
            // yields at least once, on the web request, before it can raise ConfigLoaded.
            _config.ConfigLoaded += OnConfigLoaded;
        }

        public bool ShowInterstitial()
        {
            if (CanShowInterstitial() && Appodeal.show(Appodeal.INTERSTITIAL)) {
                _interstitialVisible = true;
                // Only the interstitial timer restarts here; the video timer restarts in the video
                // Shown callbacks.
                _interstitialTimer.Reset();
                return true;
            }
            return false;
        }

        public bool ShowVideo()
        {
            // Cleared before showing so the watchdog below can tell whether a Shown callback
            // arrived.
            _videoActuallyStarted = false;

            if (CanShowVideo() && Appodeal.show(Appodeal.SKIPPABLE_VIDEO | Appodeal.NON_SKIPPABLE_VIDEO)) {
                _videoVisible = true;

                StartCoroutine(AntiHangTimer());
                return true;
            }
            return false;
        }

        private void OnConfigLoaded()
        {
            Appodeal.setLogging(true);
            Appodeal.disableLocationPermissionCheck();

            // When neither type is enabled the SDK is not initialized, yet _inited still becomes
            // true; the CanShow checks then fail on the config flags.
            if (_config.ShowInterstitial || _config.ShowVideo) {
                _interstitialTimer = new AppodealTimer(_config.InterstitialInterval);
                _videoTimer = new AppodealTimer(_config.VideoInterval);

                Appodeal.setInterstitialCallbacks(this);
                Appodeal.setSkippableVideoCallbacks(this);
                Appodeal.setNonSkippableVideoCallbacks(this);

                Appodeal.confirm(Appodeal.SKIPPABLE_VIDEO);

                // Builds the SDK bitmask. For example, interstitials on and video off gives just
                // INTERSTITIAL, while both on gives all three flags.
                int adType = _config.ShowInterstitial ? Appodeal.INTERSTITIAL : 0;
                if (_config.ShowVideo)
                    adType |= Appodeal.SKIPPABLE_VIDEO | Appodeal.NON_SKIPPABLE_VIDEO;

                string appKey = "YOUR_APPODEAL_APP_KEY";
                Appodeal.initialize(appKey, adType);
            }

            // Set only here, so no ad can be shown in a session until a config download has
            // succeeded.
            _inited = true;
        }

        private IEnumerator AntiHangTimer()
        {
            // If no Shown callback has set _videoActuallyStarted after four seconds, the video is
            // treated as closed, so BannerClosed still fires.
            yield return new WaitForSeconds(4f);
            if (!_videoActuallyStarted)
                OnBannerClosed();
        }

        private void OnBannerClosed()
        {
            _interstitialVisible = false;
            _videoVisible = false;

            if (BannerClosed != null)
                BannerClosed();
        }

        /// <summary>
        /// The local checks come first and the SDK's isLoaded is asked last. An interstitial is
        /// refused while a video is visible, on a first run unless ShowFirstTime is set, and before
        /// its interval has passed.
        /// </summary>
        private bool CanShowInterstitial()
        {
            if (!_inited)
                return false;
            if (_videoVisible)
                return false;
            if (FirstRun && !_config.ShowFirstTime)
                return false;
            if (!_interstitialTimer.TimeToShow())
                return false;

            if (_config.ShowInterstitial) {
                if (Appodeal.isLoaded(Appodeal.INTERSTITIAL))
                    return true;
                return false;
            }
            else
                return false;
        }

        private bool CanShowVideo()
        {
            if (!_inited)
                return false;
            if (_interstitialVisible)
                return false;
            if (FirstRun && !_config.ShowFirstTime)
                return false;
            if (!_videoTimer.TimeToShow())
                return false;

            if (_config.ShowVideo) {
                if (Appodeal.isLoaded(Appodeal.SKIPPABLE_VIDEO | Appodeal.NON_SKIPPABLE_VIDEO))
                    return true;
                return false;
            }
            else
                return false;
        }

        void IInterstitialAdListener.onInterstitialLoaded()
        {
        }

        void IInterstitialAdListener.onInterstitialFailedToLoad()
        {
        }

        void IInterstitialAdListener.onInterstitialShown()
        {
            _videoActuallyStarted = true;
        }

        void IInterstitialAdListener.onInterstitialClosed()
        {
            OnBannerClosed();
        }

        void IInterstitialAdListener.onInterstitialClicked()
        {
        }

        void INonSkippableVideoAdListener.onNonSkippableVideoLoaded()
        {
        }

        void INonSkippableVideoAdListener.onNonSkippableVideoFailedToLoad()
        {
        }

        void INonSkippableVideoAdListener.onNonSkippableVideoShown()
        {
            _videoActuallyStarted = true;
            _videoTimer.Reset();
        }

        void INonSkippableVideoAdListener.onNonSkippableVideoFinished()
        {
        }

        void INonSkippableVideoAdListener.onNonSkippableVideoClosed()
        {
            OnBannerClosed();
        }

        void ISkippableVideoAdListener.onSkippableVideoLoaded()
        {
        }

        void ISkippableVideoAdListener.onSkippableVideoFailedToLoad()
        {
        }

        void ISkippableVideoAdListener.onSkippableVideoShown()
        {
            _videoActuallyStarted = true;
            _videoTimer.Reset();
        }

        void ISkippableVideoAdListener.onSkippableVideoFinished()
        {
        }

        void ISkippableVideoAdListener.onSkippableVideoClosed()
        {
            OnBannerClosed();
        }
    }
}
