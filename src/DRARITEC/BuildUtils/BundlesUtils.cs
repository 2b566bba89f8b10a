/*
 * Builds asset-bundle ids, file names and revision-file names from a bundle name, a version and a
 * platform tag. For example, name "ui", version "3" and Android give id "ui.3.android" and file
 * name "ui.3.android.unity3d". The revision file name for that bundle is
 * "ui.3.android.unity3d.revision".
 */
using System;
using UnityEngine;

namespace DRARITEC.BuildUtils
{
    public class BundlesUtils
    {
        const string BundleFileIdPattern = "{0}.{1}.{2}";
        const string BundleFileNamePattern = "{0}.{1}.{2}.unity3d";
        const string RevisionFileNamePattern = "{0}.revision";

        public static string MakeBundleFileName(string name, string version, RuntimePlatform platform)
		{
			return string.Format(BundleFileNamePattern, name, version, PlatformString(platform));
		}

        public static string MakeBundleFileId(string name, string version, RuntimePlatform platform)
		{
			return string.Format(BundleFileIdPattern, name, version, PlatformString(platform));
		}

        /// <summary>
        /// Expects the full bundle file name and appends ".revision".
        /// </summary>
        public static string MakeRevisionFileName(string bundleFileName)
		{
			return string.Format(RevisionFileNamePattern, bundleFileName);
		}

        /// <summary>
        /// Editor and desktop players share the "pc" tag, so they resolve to the same bundle names.
        /// Any platform not listed throws NotSupportedException, so callers on other platforms get
        /// no name at all.
        /// </summary>
        public static  string PlatformString(RuntimePlatform platform)
        {
            switch (platform)
            {
                case (RuntimePlatform.Android):
                    return "android";

                case (RuntimePlatform.IPhonePlayer):
                    return "ios";

                case (RuntimePlatform.OSXEditor):
                case (RuntimePlatform.OSXPlayer):
                case (RuntimePlatform.WindowsPlayer):
                case (RuntimePlatform.WindowsEditor):
                case (RuntimePlatform.LinuxPlayer):
                    return "pc";
            }

            throw new NotSupportedException("platform=" + platform);
        }
    }
}
