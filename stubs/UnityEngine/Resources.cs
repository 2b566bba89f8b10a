// Stand-in for UnityEngine.Resources: what the host registered under a path
// (StandIn.Host.RegisterResource), else a file under the game's Resources folder (text as a
// TextAsset, PNG as a Texture2D), else, for art, a blank placeholder named by its path. A prefab
// nobody registered is null, as in the engine.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        private readonly byte[] _bytes;

        internal TextAsset(byte[] bytes) { _bytes = bytes; }

        public string text { get { return System.Text.Encoding.UTF8.GetString(_bytes); } }
    }

    public static class Resources
    {
        private static readonly string[] TextExtensions = { ".txt", ".json", ".bytes", ".xml", ".csv", ".resx" };

        internal static string Folder { get { return Path.Combine(AppContext.BaseDirectory, "Resources"); } }

        public static Object Load(string path) { return Load(path, typeof(Object)); }

        public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }

        public static Object Load(string path, Type systemTypeInstance)
        {
            var registered = StandIn.Host.Resource(path);
            if (registered != null)
            {
                if (systemTypeInstance.IsInstanceOfType(registered)) return registered;
                if (registered is GameObject go && typeof(Component).IsAssignableFrom(systemTypeInstance)) return go.GetComponent(systemTypeInstance);
                return null;
            }
            var file = FindFile(path);
            if (file != null)
            {
                Object loaded = file.EndsWith(".png", StringComparison.OrdinalIgnoreCase) ? LoadPng(file) : new TextAsset(File.ReadAllBytes(file));
                loaded.name = Path.GetFileName(path);
                return systemTypeInstance.IsInstanceOfType(loaded) ? loaded : null;
            }
            // Unity gives null when nothing is found at a path, but this stub makes blank art
            // instead for a texture, a sprite, a clip or an untyped load.
            return Placeholder(path, systemTypeInstance);
        }

        private static Object LoadPng(string file)
        {
            var texture = new Texture2D(2, 2);
            texture.LoadImage(File.ReadAllBytes(file));
            return texture;
        }

        private static string FindFile(string path)
        {
            var basePath = Path.Combine(Folder, path.Replace('/', Path.DirectorySeparatorChar));
            return TextExtensions.Concat(new[] { ".png" }).Select(ext => basePath + ext).FirstOrDefault(File.Exists);
        }

        /// <summary>Blank art: a texture (also when the type is not given), a sprite or a one-second clip.</summary>
        private static Object Placeholder(string path, Type type)
        {
            Object placeholder = null;
            if (type == typeof(Object) || type.IsAssignableFrom(typeof(Texture2D))) placeholder = new Texture2D(2, 2);
            else if (type == typeof(Sprite)) placeholder = Sprite.Create(new Texture2D(2, 2), new Rect(0f, 0f, 2f, 2f), new Vector2(0.5f, 0.5f));
            else if (type == typeof(AudioClip)) placeholder = AudioClip.Create(path, 44100, 1, 44100, false);
            if (placeholder != null) placeholder.name = Path.GetFileName(path);
            return placeholder;
        }

        public static ResourceRequest LoadAsync(string path) { return LoadAsync(path, typeof(Object)); }

        public static ResourceRequest LoadAsync<T>(string path) where T : Object { return LoadAsync(path, typeof(T)); }

        public static ResourceRequest LoadAsync(string path, Type type)
        {
            var request = new ResourceRequest();
            Engine.Schedule(0f, () =>
            {
                request.loaded = Load(path, type);
                request.Complete();
            });
            return request;
        }

        /// <summary>
        /// The body is empty, so nothing is freed and the asset stays as it was; Unity unloads the
        /// asset from memory.
        /// </summary>
        public static void UnloadAsset(Object assetToUnload) { }

        public static AsyncOperation UnloadUnusedAssets()
        {
            var operation = new AsyncOperation();
            Engine.Schedule(0f, operation.Complete);
            return operation;
        }
    }
}
