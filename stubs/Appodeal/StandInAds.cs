// The host's side of the Appodeal stand-in: what tests set and read about the ads.
using System.Collections.Generic;
using AppodealAds.Unity.Api;
using UnityEngine;

namespace StandIn
{
    public static class Ads
    {
        static Ads()
        {
            Engine.Resetting += () => Shown.Clear();
        }

        /// <summary>The type of each ad shown (Appodeal.INTERSTITIAL, SKIPPABLE_VIDEO, NON_SKIPPABLE_VIDEO), in order.</summary>
        public static List<int> Shown { get; } = new List<int>();

        /// <summary>The ad types initialize took in (skippable video only if confirmed first).</summary>
        public static int Initialized { get { return Appodeal.Initialized; } }
    }
}
