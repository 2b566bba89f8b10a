/*
 * Holds the ad pacing settings: the gap between interstitials, the gap between videos, and whether
 * ads may show on a first run. The constructor reads them from PlayerPrefs, so the values cached
 * by the last successful download apply at once. UpdateConfig, run as a coroutine by the caller,
 * then fetches a JSON file over HTTP, applies it, saves it and raises ConfigLoaded. Both intervals
 * go through SetProperties, where a negative value turns that ad type off.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

namespace DRARITEC.AppodealAds
{
    public class AppodealConfig
    {
        public event Action ConfigLoaded;

        private const string InterstitialIntervalKey = "appodeal.interstitial_interval";
        private const string VideoIntervalKey = "appodeal.video_interval";
        private const string ShowFirstTimeKey = "appodeal.show_first_time";

        // uri
        private const string FileName = "appodeal_config_v2.json";
        private const string Root = @"http://cdn.publisher.example";
        /// <summary>
        /// Format slots are {0} Root, {1} lowercased product name, {2} bundle identifier, {3}
        /// FileName and {4} platform. The templates run from most to least specific, so the first
        /// one gives Root/&lt;bundle id&gt;/android/&lt;FileName&gt;.
        /// </summary>
        private readonly string[] Templates = {
            "{0}/{2}/{4}/{3}",
            "{0}/{2}/{3}",
            "{0}/{1}/{3}",
            "{0}/{3}"
        };

        public TimeSpan InterstitialInterval { get; private set; }
        public TimeSpan VideoInterval { get; private set; }

        public bool ShowInterstitial { get; private set; }
        public bool ShowVideo { get; private set; }

        public bool ShowFirstTime { get; private set; }

        public AppodealConfig()
        {
            ShowInterstitial = false;
            ShowVideo = false;
            ShowFirstTime = false;
            LoadConfig();
        }

        /// <summary>
        /// Checks reachability once a minute, then tries each URL in turn. The first URL that both
        /// downloads and parses wins, and the loop stops. If every URL fails, the properties keep
        /// their loaded values and ConfigLoaded is never raised.
        /// </summary>
        public IEnumerator UpdateConfig()
        {
            // wait for internet
            while (Application.internetReachability == NetworkReachability.NotReachable)
                yield return new WaitForSeconds(60.0f);

            for (var i = 0; i < Templates.Length; i++) {
                var url = string.Format(Templates[i], Root, Application.productName.ToLower(), Application.bundleIdentifier, FileName, GetPlatform());

                var wwwJson = new WWW(url);
                yield return wwwJson;

                if (!string.IsNullOrEmpty(wwwJson.error)) {
                    Debug.LogWarning("Can't get banner config: " + wwwJson.error);
                    continue;
                }

                bool showFirstTime = false;

                int showVideoInterval, showInterstitialInterval;
                try {
                    // A missing interval key or a non-integer value throws here and sends the loop
                    // on to the next URL. show_first is optional and counts as true only when its
                    // text reads "true" in any letter case.
                    var json = JsonConvert.DeserializeObject<Dictionary<string, object>>(wwwJson.text);
                    showVideoInterval = int.Parse(json["show_video_interval"].ToString());
                    showInterstitialInterval = int.Parse(json["show_interstitial_interval"].ToString());

                    showFirstTime = json.ContainsKey("show_first")
                        && json["show_first"].ToString().ToLower() == "true";
                }
                catch (Exception ex) {
                    Debug.LogWarning("Can't parse config: " + ex);
                    continue;
                }

                SetProperties(showInterstitialInterval, showVideoInterval);
                ShowFirstTime = showFirstTime;

                // Saved so that LoadConfig at the next start begins from these values.
                SaveConfig();

                if (ConfigLoaded != null)
                    ConfigLoaded();

                break;
            }
        }

        private void SetProperties(int showInterstitialInterval, int showVideoInterval)
        {
            // A negative interval turns the ad type off and parks its interval at 365 days. For
            // example, 5 gives a 5-minute interval, while -1 sets ShowInterstitial to false.
            ShowInterstitial = showInterstitialInterval >= 0;
            if (ShowInterstitial)
                InterstitialInterval = TimeSpan.FromMinutes(showInterstitialInterval);
            else
                InterstitialInterval = TimeSpan.FromDays(365.0);

            ShowVideo = showVideoInterval >= 0;
            if (ShowVideo)
                VideoInterval = TimeSpan.FromMinutes(showVideoInterval);
            else
                VideoInterval = TimeSpan.FromDays(365.0);
        }

        private void LoadConfig()
        {
            // The -1 defaults keep both ad types off until a download has succeeded once.
            var showInterstitialInterval = PlayerPrefs.GetInt(InterstitialIntervalKey, -1);
            var showVideoInterval = PlayerPrefs.GetInt(VideoIntervalKey, -1);
            SetProperties(showInterstitialInterval, showVideoInterval);

            ShowFirstTime = PlayerPrefs.GetInt(ShowFirstTimeKey, 0) == 1;
        }

        private void SaveConfig()
        {
            // Disabled types are written back as -1, so LoadConfig reads them as disabled again
            // rather than as a 365-day interval.
            if (ShowInterstitial)
                PlayerPrefs.SetInt(InterstitialIntervalKey, (int)InterstitialInterval.TotalMinutes);
            else
                PlayerPrefs.SetInt(InterstitialIntervalKey, -1);

            if (ShowVideo)
                PlayerPrefs.SetInt(VideoIntervalKey, (int)VideoInterval.TotalMinutes);
            else
                PlayerPrefs.SetInt(VideoIntervalKey, -1);

            PlayerPrefs.SetInt(ShowFirstTimeKey, ShowFirstTime ? 1 : 0);

            PlayerPrefs.Save();
        }

        private static string GetPlatform()
        {
            return "android";
        }
    }
}
