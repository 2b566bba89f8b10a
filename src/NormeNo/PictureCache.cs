/*
 * Stores banner pictures as PNG files in a banners folder under the temporary cache path, and
 * reports whether a picture is cached by returning its path or null. Init creates the folder and
 * deletes files older than two weeks. The public lookup and store methods log errors instead of
 * throwing.
 */
using System;
using System.IO;
using UnityEngine;

namespace NormeNo
{
    public static class PictureCache
    {
        private static readonly string CacheFolder;

        static PictureCache()
        {
            CacheFolder = Path.Combine(Application.temporaryCachePath, "banners");
        }

        public static void Init()
        {
            if (!Directory.Exists(CacheFolder))
                Directory.CreateDirectory(CacheFolder);
            ClearOldBanners();
        }

        public static void PutTextureWithFilename(string filename, Texture2D texture)
        {
            try
            {
                string path = GetFilePath(filename);
                var pngData = texture.EncodeToPNG();
                File.WriteAllBytes(path, pngData);
            }
            catch (Exception ex)
            {
                Debug.LogWarning("Can't put image \"" + filename + "\" to cache: " + ex);
            }
        }

        public static string GetPathByFilename(string filename)
        {
            try
            {
                string path = GetFilePath(filename);
                if (File.Exists(path)) return path;
            }
            catch (Exception ex)
            {
                Debug.LogWarning("Can't find file \"" + filename + "\" in cache: " + ex);
            }
            return null;
        }

        private static string GetFilePath(string filename)
        {
            var path = Path.Combine(CacheFolder, filename);
            // A name that resolves outside the folder is rejected; for example, ../x.png throws
            // here, and the public methods log it as not cached or not written. The trailing
            // separator stops a sibling folder such as banners2 from passing the prefix check.
            var baseFolder = Path.GetFullPath(CacheFolder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            if (!Path.GetFullPath(path).StartsWith(baseFolder, StringComparison.Ordinal))
                throw new ArgumentException("File name points outside the cache folder: " + filename);
            // On paths rooted at a drive letter, forward slashes are turned into backslashes
            // before the path is used in file calls.
            if (Path.IsPathRooted(path) && Path.GetPathRoot(path).Contains(":"))
                path = path.Replace('/', '\\'); //bug http://forum.unity3d.com/threads/file-exists-exception.131980/       
            return path;
        }

        private static void ClearOldBanners()
        {
            if (!Directory.Exists(CacheFolder))
                return;
            string[] files = Directory.GetFiles(CacheFolder);
            foreach (var file in files)
            {
                // Age is measured from the file's creation time, not its last write time.
                if (DateTime.Now - File.GetCreationTime(file) > TimeSpan.FromDays(14))
                    File.Delete(file);
            }
        }
    }
}
