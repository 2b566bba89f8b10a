/*
 * Reads build metadata from a text asset named BuildInfo in Resources and exposes it through
 * static properties of this class. The static constructor sets the string backing fields to empty
 * and then calls Load, so touching any member for the first time triggers loading. Load turns each
 * "Key = Value" line into a dictionary entry and passes it to
 * ReflectionUtils.InitObjectFromDictionary with Static and Public flags. That call writes into the
 * properties whose names match the keys exactly. AsString then formats the loaded values into a
 * single summary line.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace DRARITEC.BuildUtils
{
    /// <summary>
    /// Contains all meta data about the current build, like build number, version,
    /// timestamp and source code version.
    /// </summary>
    public class BuildInfo
    {
        /// <summary>
        /// Name of the file (located in Resources folder) which conatins all required
        /// build information. File consists of pair of values 'Key' = 'Value' with
        /// one pair per line (similar to some .ini files).
        /// </summary>
        protected const string BuildInfoPath = "BuildInfo";

        /// <summary>
        /// Format of human readable build timestamp.
        /// </summary>
        protected const string TimestampFormat = "d-MMM-yyyy HH':'mm";

        public static string BundleIdentifier
        {
            get { return _bundleIdentifier; }
            protected set { _bundleIdentifier = value; }
        }

        public static string BundleVersion
        {
            get { return _bundleVersion; }
            protected set { _bundleVersion = value; }
        }

        public static string SourceCodeVersion
        {
            get { return _sourceCodeVersion; }
            protected set { _sourceCodeVersion = value; }
        }

        public static string BuildJob
        {
            get { return _buildJob; }
            protected set { _buildJob = value; }
        }

        public static int BuildNumber
        {
            get { return _buildNumber; }
            protected set { _buildNumber = value; }
        }

        /// <summary>
        /// Stored as a Windows file time in a long; the getter converts back with
        /// DateTime.FromFileTime, so the result is local time. A stored 0 means the timestamp was
        /// never set, and AsString checks for that.
        /// </summary>
        public static DateTime BuildTimestamp
        {
            get { return DateTime.FromFileTime(_buildTimestamp); }
            protected set { _buildTimestamp = value.ToFileTime(); }
        }

        /// <summary>
        /// Kept as one '|'-joined string. An empty store splits into a single empty element, not an
        /// empty sequence; for example, "" gives [""], and AsString then joins that to "". Setting
        /// null stores an empty string.
        /// </summary>
        public static IEnumerable<string> BuildDefines
        {
            get { return _buildDefines.Split('|'); }
            protected set { _buildDefines = value != null ? string.Join("|", value.ToArray()) : String.Empty; }
        }

        /// <summary>
        /// Unlike the properties above, MilestoneCodename and IosAppID have public setters.
        /// </summary>
        public static string MilestoneCodename
        {
            get { return _milestoneCodename; }
            set { _milestoneCodename = value; }
        }

        public static string IosAppID
        {
            get { return _iOsAppId; }
            set { _iOsAppId = value; }
        }

        static string _bundleIdentifier;
        static string _bundleVersion;
        static string _sourceCodeVersion;
        static int _buildNumber;
        /// <summary>
        /// Holds BuildTimestamp as file time; 0 is the "not set" value tested in AsString.
        /// </summary>
        static long _buildTimestamp;
        static string _buildJob;
        static string _buildDefines;
        static string _milestoneCodename;
        static string _iOsAppId;


        /// <summary>
        /// Every string field starts empty before Load runs, so a missing asset or a missing key
        /// leaves "" instead of null. _buildNumber and _buildTimestamp keep 0.
        /// </summary>
        static BuildInfo()
        {
            _bundleIdentifier = String.Empty;
            _bundleVersion = String.Empty;
            _sourceCodeVersion = String.Empty;
            _buildJob = String.Empty;
            _buildDefines = String.Empty;
            _milestoneCodename = String.Empty;
            _iOsAppId = String.Empty;

            Load();
        }

        /// <summary>
        /// Builds a human readable string of a format
        /// "[version] #[build number] [timestamp]".
        /// </summary>
        public static string AsString(bool alwaysFullInfo = false)
        {
            // The defines are joined with ", " for display; ["A","B"] becomes "A, B".
            var reducedDefinesString = string.Join(", ", BuildDefines.ToArray());
            // Placeholder {4} is the separator and sits between the timestamp and the defines. It
            // is filled only when the joined defines are not blank. Example: version "1.2", build
            // 34, defines ["A","B"] gives "1.2 #34 <timestamp>  |  A, B". Empty defines give "1.2
            // #34 <timestamp>", and an empty version shows "N/A".
            var reducedInfoLine = string.Format("{0} #{1} {2}{4}{3}",
                                                !string.IsNullOrEmpty(BundleVersion) ? BundleVersion : "N/A",
                                                BuildNumber,
                                                _buildTimestamp > 0 ? BuildTimestamp.ToString(TimestampFormat) : "N/A",
                                                reducedDefinesString,
                                                !String.IsNullOrEmpty(reducedDefinesString.Trim()) ? "  |  " : String.Empty
                                                );
            return reducedInfoLine;
        }

        /// <summary>
        /// Loads content of Build Info file into memory.
        /// </summary>
        public static void Load()
        {
            // When the asset is absent, nothing is changed and the current values stay.
            var buildInfo = Resources.Load<TextAsset>(BuildInfoPath);

            if (buildInfo != null)
            {
                var reader = new StringReader(buildInfo.text);
                var dict = new Dictionary<string, string>();

                var line = string.Empty;
                // Lines without '=' are skipped, so blank lines and free text are ignored.
                while ((line = reader.ReadLine()) != null)
                {
                    // Only the first '=' splits the line, so a value may itself contain '='. For
                    // example, "BuildNumber = 42" gives key "BuildNumber" and value "42".
                    var splitterIdx = line.IndexOf('=');
                    if (splitterIdx != -1)
                    {
                        string key = line.Substring(0, splitterIdx).Trim();
                        string value = line.Substring(splitterIdx + 1).Trim();
                        // A repeated key overwrites the earlier one, so the last occurrence wins.
                        dict[key] = value;
                    }
                }

                // obj is null because the target members are static. Keys are compared
                // case-sensitively with property names, and values that fail conversion leave the
                // property unchanged.
                ReflectionUtils.InitObjectFromDictionary(typeof(BuildInfo), null, dict, BindingFlags.Static | BindingFlags.Public);
            }
        }

    }
}
