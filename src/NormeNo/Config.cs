/*
 * Holds the banner display interval and an on/off switch. Both start from saved values (default
 * interval 1440 minutes, one day) and are refreshed from a remote JSON file. The constructor
 * starts the refresh coroutine on the main behaviour. That coroutine waits for a network
 * connection, then tries candidate URLs from most to least specific and applies the first one that
 * downloads and parses.
 */
using System;
using System.Collections;
using Newtonsoft.Json;
using UnityEngine;

namespace NormeNo
{
    class Config
    {
        private const string ShowBannerIntervalKey = "normeno.show_banner_interval";
        const string FileName = "banner_config.json";
        const string Root = "http://cdn.banners.example";

        /// <summary>
        /// Format slots: {0} root, {1} lowercase product name, {2} bundle identifier, {3} config
        /// file name, {4} platform. For example, on Android the first template gives
        /// Root/&lt;bundle&gt;/android/banner_config.json.
        /// </summary>
        readonly string[] Templates = {
            "{0}/{2}/{4}/{3}",
            "{0}/{2}/{3}",
            "{0}/{1}/{3}",
            "{0}/{3}"
        };
        public Config()
        {
            ShowBannerEnabled = true;
            var interval = PlayerPrefs.GetInt(ShowBannerIntervalKey, 1440);
            ShowBannerInterval = TimeSpan.FromMinutes(interval);
            NormeNoMain.Instance.StartCoroutine(UpdateConfig());
        }

        public TimeSpan ShowBannerInterval { get; private set; }
        public bool ShowBannerEnabled { get; private set; }

        public IEnumerator UpdateConfig()
        {
            while (Application.internetReachability == NetworkReachability.NotReachable)
                yield return new WaitForSeconds(60);

            bool enabled = true;
            for (int i = 0; i < Templates.Length; ++i)
            {
                string url = String.Format(Templates[i], Root, Application.productName.ToLower(), Application.bundleIdentifier, FileName, GetPlatform());
                var wwwJson = new WWW(url);
                yield return wwwJson;
                if (!String.IsNullOrEmpty(wwwJson.error))
                    Debug.LogWarning("Can't get banner config: " + wwwJson.error);
                else
                {
                    int showBannerInterval;
                    try
                    {
                        var json = JsonConvert.DeserializeObject<System.Collections.Generic.Dictionary<string, object>>(wwwJson.text);
                        // A missing or non-integer interval throws, and the next URL is tried. A
                        // missing "enabled" key counts as enabled, and any value other than "true"
                        // in any letter case disables banners.
                        showBannerInterval = int.Parse(json["show_banner_interval"].ToString());
                        enabled = !json.ContainsKey("enabled") || json["enabled"].ToString().ToLower() == "true";
                    }
                    catch (Exception ex)
                    {
                        Debug.LogWarning("Can't parse config: " + ex);
                        continue;
                    }
                    ShowBannerInterval = TimeSpan.FromMinutes(showBannerInterval);
                    ShowBannerEnabled = enabled;
                    PlayerPrefs.SetInt(ShowBannerIntervalKey, showBannerInterval);
                    PlayerPrefs.Save();
                    // Stops at the first config that was applied. If every URL fails, the values
                    // set by the constructor stay.
                    break;
                }
            }
        }

        private static string GetPlatform()
        {
            if (Application.platform == RuntimePlatform.Android) return "android";
            if (Application.platform == RuntimePlatform.IPhonePlayer) return "ios";
            return "other";
        }


    }
}
