/*
 * Fetches the banner list for a zone and hands the valid entries to BannerStorage. StartDownload
 * initialises PictureCache first, even when the zone id is missing, and then starts the coroutine
 * on NormeNoMain.Instance. The coroutine waits for network, requests the JSON once and parses it
 * into BannerInfo objects. Invalid or malformed entries are dropped.
 */
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

namespace NormeNo
{
    internal class BannerMetadataDownloader
    {
        private const string UrlTemplate = "http://banner.example/www/delivery/jzbl.php?zoneid={0}";
        
        public static void StartDownload(string zoneId, BannerStorage storage)
        {
            PictureCache.Init();
            if (string.IsNullOrEmpty(zoneId))
            {
                Debug.LogError("ZoneId is not provided!");
                return;
            }

            var url = string.Format(UrlTemplate, zoneId);
            NormeNoMain.Instance.StartCoroutine(Download(url, storage));
        }

        /// <summary>
        /// Checks reachability every 30 seconds with no limit. After a request error it logs and
        /// stops, so the storage is not called.
        /// </summary>
        private static IEnumerator Download(string url, BannerStorage storage)
        {
            while (Application.internetReachability == NetworkReachability.NotReachable)
            {
                yield return new WaitForSeconds(30);
            }
            var wwwJson = new WWW(url);
            yield return wwwJson;
            if (!string.IsNullOrEmpty(wwwJson.error))
            {
                Debug.LogWarning("Can't get banner data: " + wwwJson.error);
                yield break;
            }

            var banners = ParseBannerInfos(wwwJson.text);
            storage.PutBannerMetadata(banners);
        }

        /// <summary>
        /// If the whole array fails to deserialise, an empty list is returned. A bad item is
        /// skipped on its own. Example: of three items, one lacks "pic" and throws, and the other
        /// two pass IsValid, so the result holds two banners.
        /// </summary>
        private static IEnumerable<BannerInfo> ParseBannerInfos(string text)
        {
            var res = new List<BannerInfo>();
            Dictionary<string,object>[] items;
            try
            {
                items = JsonConvert.DeserializeObject <Dictionary<string,object>[]>(text);
            }
            catch (System.Exception ex)
            {
                Debug.LogWarning("Can't get banner info from json :" + ex.ToString());
                return res;
            }

            foreach (var item in items)
            {
                try
                {
                    var bannerInfo = new BannerInfo(item);
                    if (!bannerInfo.IsValid())
                    {
                        Debug.LogWarning("Banner " + bannerInfo.Id + " in not valid");
                        continue;
                    }
                    res.Add(bannerInfo);
                }
                catch (System.Exception ex)
                {
                    Debug.LogWarning("Invalid banner item: " + ex.ToString());
                }
            }
            return res;
        }
    }
}
