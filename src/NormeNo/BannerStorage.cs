/*
 * Keeps the current set of banner descriptions, downloads their pictures into the picture cache,
 * and picks the banner to show next by the oldest show time. PutBannerMetadata must be called
 * first: it replaces the set, restores saved show times from PlayerPrefs and starts the download
 * coroutine. Only banners whose picture is already cached can be chosen, and choosing one stamps
 * and saves its show time.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using UnityEngine;

namespace NormeNo
{
    class BannerStorage
    {
        private const string ShowCounterKey = "normeno.show_counters";
        private BannerInfo[] _banners = new BannerInfo[0];

        public void PutBannerMetadata(IEnumerable<BannerInfo> bannerMetadata)
        {
            _banners = bannerMetadata.ToArray();
            LoadTimestamps();
            NormeNoMain.Instance.StartCoroutine(DownloadPictures());
        }

        /// <summary>
        /// Downloads run one after another and skip pictures already cached. A failed download
        /// leaves that banner unselectable until a later PutBannerMetadata tries again.
        /// </summary>
        private IEnumerator DownloadPictures()
        {
            foreach (var bannerInfo in _banners)
            {
                if (PictureCache.GetPathByFilename(bannerInfo.Filename) != null)
                    continue;
                var wwwPic = new WWW(bannerInfo.Pic);
                yield return wwwPic;
                if (!string.IsNullOrEmpty(wwwPic.error))
                    Debug.LogWarning("Can't download picture: " + wwwPic.error);
                else if (wwwPic.texture == null)
                    Debug.LogWarning("Picture was downloaded but is null");
                else
                    PictureCache.PutTextureWithFilename(bannerInfo.Filename, wwwPic.texture);

            }
            yield break;
        }

        public Banner GetBannerToShow()
        {
            var banner = FindOldestBannerWithPicture();
            if (banner == null) return null;
            // The new stamp rotates banners, because the next call prefers one that was shown
            // longer ago.
            banner.ShowTimestamp = DateTime.Now.ToUnixTimestamp();
            SaveTimestamps();
            return new Banner(banner);
        }

        private BannerInfo FindOldestBannerWithPicture()
        {
            BannerInfo result = null;
            foreach (var banner in _banners)
            {
                if (PictureCache.GetPathByFilename(banner.Filename) == null) continue;
                // Strict less-than keeps the earliest banner in array order on ties. For example,
                // show times 50, 20, 20 pick the second banner.
                if (result == null || banner.ShowTimestamp < result.ShowTimestamp) result = banner;
            }
            return result;
        }

        private void SaveTimestamps()
        {
            // Written as {"id":timestamp,...} with ids as JSON strings; LoadTimestamps reads it
            // back through a lenient JSON parser into string values.
            var pairs = new StringBuilder("{");
            for (var i = 0; i < _banners.Length; i++)
            {
                if (i > 0) pairs.Append(",");
                // Each id goes through the serializer so quotes and escapes stay valid JSON. For
                // example, ids a and b with times 120 and 0 give {"a":120,"b":0}.
                pairs.Append(JsonConvert.SerializeObject(_banners[i].Id)).Append(":").Append(_banners[i].ShowTimestamp);
            }
            pairs.Append("}");
            PlayerPrefs.SetString(ShowCounterKey, pairs.ToString());
            PlayerPrefs.Save();
        }

        private void LoadTimestamps()
        {
            var timestampsString = PlayerPrefs.GetString(ShowCounterKey);
            if (string.IsNullOrEmpty(timestampsString))
                return;
            var dict = JsonConvert.DeserializeObject<Dictionary<string, string>>(timestampsString);
            foreach (var banner in _banners)
            {
                // Banners with no saved entry, or whose entry fails to parse, keep the show time
                // they arrived with.
                if (!dict.ContainsKey(banner.Id)) continue;
                try
                {
                    banner.ShowTimestamp = int.Parse(dict[banner.Id]);
                }
                catch (Exception) { }
            }
        }
    }
}
