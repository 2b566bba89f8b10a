/*
 * MonoBehaviour that serves as the single entry point for banners. It owns the config, the
 * storage, the show timer and the current banner. Awake claims the static instance and keeps the
 * object across scene loads. Init creates the config, storage and timer and starts the metadata
 * download; it must run before ShowBannerIfPossible, which reads _config. ShowBannerIfPossible
 * checks the config flag, the timer and the storage, then shows a banner built from the prefab or
 * from a preinstantiated object. Events from the banner are relayed to this class's own events.
 * Application pause and resume are forwarded to the timer.
 */
using System;
using Newtonsoft.Json;
using UnityEngine;

namespace NormeNo
{
    public class NormeNoMain : MonoBehaviour
    {
        public event Action InternetNotReachable;
        public event Action BannerClosed;
        public event Action PageOpened;

        public event Action<string> BannerShown;

        public GameObject BannerPrefab
        {
            get
            {
                return _bannerPrefab;
            }
        }

        private static NormeNoMain _instance;

        public static NormeNoMain Instance
        {
            get
            {
                return _instance;
            }
        }

        #region Privates

        private Config _config;

        private BannerStorage _storage;

        private Banner _banner;

        private BannerTimer _bannerTimer;
        private GameObject _preinstantiatedBanner;

        #endregion

        [SerializeField]
        private GameObject _bannerPrefab;
        
        #region Built in methods
        public void Awake()
        {
            // A duplicate only destroys this component; its GameObject stays in the scene.
            if (_instance != null)
            {
                Debug.LogWarning("NormeNoMain instance already created");
                Destroy(this);
                return;
            }

            DontDestroyOnLoad(gameObject);
            _instance = this;
        }
        #endregion

        /// <summary>
        /// This overload needs the serialized prefab; without it, initialisation does not happen.
        /// </summary>
        public void Init(string zoneId)
        {
            if (_bannerPrefab == null)
            {
                Debug.LogWarning("Banner prefab not set!");
                return;
            }
            
            Init(zoneId, null);
        }

        /// <summary>
        /// Either a prefab or a preinstantiated banner is enough here. When showing, the prefab
        /// takes precedence if both are set.
        /// </summary>
        public void Init(string zoneId, GameObject preinstantiatedBanner)
        {
            _preinstantiatedBanner = preinstantiatedBanner;
            if (_bannerPrefab == null && _preinstantiatedBanner == null)
            {
                Debug.LogWarning("Banner prefab not set!");
                return;
            }
            
            DontDestroyOnLoad(gameObject);
            _config = new Config();
            _storage = new BannerStorage();
            _bannerTimer = new BannerTimer(_config);

            BannerMetadataDownloader.StartDownload(zoneId, _storage);
        }

        public string ShowBannerIfPossible(IParentalControl parentalControl)
        {
            if (!_config.ShowBannerEnabled)
            {
                return null;
            }

            if (!_bannerTimer.TimeToShowBanner())
            {
                return null;
            }

            _banner = _storage.GetBannerToShow();
            if (_banner == null)
            {
                return null;
            }

         
            // The timer is reset only once a banner actually exists, so an empty storage does not
            // use up the interval.
            _bannerTimer.Reset();

            _banner.Closed += OnBannerClosed;
            _banner.InternetNotReachable += OnInternetNotReachable;
            _banner.PageOpened += OnPageOpened;

            GameObject bannerInstance;
            if (_bannerPrefab != null)
            {
                bannerInstance = Instantiate(_bannerPrefab);
            }
            else
            {
                bannerInstance = _preinstantiatedBanner;
            }
            // If Show throws, only an instance created from the prefab is destroyed; a
            // preinstantiated object is kept. The handlers are removed, and null is returned as
            // for any other refusal.
            try
            {
                _banner.Show(parentalControl, bannerInstance);
            }
            catch (Exception e)
            {
                Debug.LogError("Exception: " + e);
                if (_bannerPrefab != null)
                {
                    Destroy(bannerInstance);
                }
                _banner.Closed -= OnBannerClosed;
                _banner.InternetNotReachable -= OnInternetNotReachable;
                _banner.PageOpened -= OnPageOpened;
                return null;
            }

            // BannerShown is raised only after Show succeeded, and the same id is returned.
            if (BannerShown != null)
            {
                BannerShown(_banner.Id);
            }
            return _banner.Id;
        }

        /// <summary>
        /// Before Init there is no timer, so pause events are ignored. Pausing deactivates the
        /// timer and resuming reactivates it.
        /// </summary>
        public void OnApplicationPause(bool pauseStatus)
        {
            if (_bannerTimer == null)
            {
                return;
            }
            
            if (pauseStatus)
            {
                _bannerTimer.OnDeactivate();
            }
            else
            {
                _bannerTimer.OnActivate();
            }
        }

        /// <summary>
        /// Deactivates the timer on destruction, the same step taken on pause.
        /// </summary>
        public void OnDestroy()
        {
            if (_bannerTimer != null)
            {
                _bannerTimer.OnDeactivate();
            }
        }

        #region Private
        private void OnPageOpened()
        {
            DispatchEvent(PageOpened);
        }

        private void OnInternetNotReachable()
        {
            DispatchEvent(InternetNotReachable);
        }

        /// <summary>
        /// Removes this object's handlers from the closed banner and then raises BannerClosed.
        /// </summary>
        private void OnBannerClosed()
        {
            _banner.Closed -= OnBannerClosed;
            _banner.InternetNotReachable -= OnInternetNotReachable;
            _banner.PageOpened -= OnPageOpened;

            DispatchEvent(BannerClosed);
        }

        private void DispatchEvent(Action evt)
        {
            if (evt != null)
            {
                evt();
            }
        }
        #endregion
    }
}
