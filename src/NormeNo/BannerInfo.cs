/*
 * Wraps one banner entry from the metadata JSON, reading the curl, turl, pic, surl and bid keys. A
 * missing key throws KeyNotFoundException, and a null value throws when ToString is called on it.
 * BannerMetadataDownloader catches these errors per item. IsValid checks the URLs and the id in a
 * fixed order, logs the first failure and stops there.
 */
using System;
using System.IO;
using Newtonsoft.Json;
using System.Collections.Generic;
using UnityEngine;

namespace NormeNo
{
    internal class BannerInfo
    {
        public BannerInfo(Dictionary<string,object> item)
        {
            Curl = item["curl"].ToString();
            Turl = item["turl"].ToString();
            Pic = item["pic"].ToString();
            Surl = item["surl"].ToString();
            Id = item["bid"].ToString();
        }

        public string Pic { get; private set; }

        public string Curl { get; private set; }

        public string Turl { get; private set; }

        public string Surl { get; private set; }

        public string Id { get; private set; }

        public long ShowTimestamp { get; set; }

        public string Filename
        {
            get
            {
                return Path.GetFileName(Pic);
            }
        }

        public bool IsValid()
        {
            if (!IsValidUrl(Curl))
            {
                Debug.LogWarning("CURL is not valid");
                return false;
            }
            if (!IsValidUrl(Turl))
            {
                Debug.LogWarning("TURL is not valid");
                return false;
            }
            if (!IsValidUrl(Surl))
            {
                Debug.LogWarning("SURL is not valid");
                return false;
            }
            if (!IsValidUrl(Pic))
            {
                Debug.LogWarning("PIC is not valid");
                return false;
            }
            if (String.IsNullOrEmpty(Id))
            {
                Debug.LogWarning("BannerId is not valid");
                return false;
            }

            return true;
        }

        private bool IsValidUrl(string url)
        {
            if (String.IsNullOrEmpty(url) ||
                (!url.StartsWith("http://") && !url.StartsWith("https://") && !url.StartsWith("itms-apps://itunes.apple.com")))
            {
                return false;
            }

            return true;
        }
    }
}
