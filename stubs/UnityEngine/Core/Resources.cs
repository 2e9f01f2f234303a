// Stand-in for the engine's Resources and TextAsset: assets loaded by path from the Resources
// folder beside the build (text, materials, physics materials, PNG textures or sprites, WAV
// clips) or built once from the prefab builders the host registered; null when nothing is there.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        readonly string mText;

        public TextAsset(string text)
        {
            mText = text;
        }

        public string text
        {
            get { return mText; }
        }
    }

    public static class Resources
    {
        static readonly string[] mExtensions = { ".txt", ".mat", ".physicMaterial", ".png", ".wav" };
        // A loaded asset stays the same object until it is unloaded.
        static readonly Dictionary<string, Object> mCache = new Dictionary<string, Object>();

        public static Object Load(string path)
        {
            return Load(path, typeof(Object));
        }

        public static T Load<T>(string path) where T : Object
        {
            return Load(path, typeof(T)) as T;
        }

        static Object Load(string path, Type type)
        {
            if (type.IsAssignableFrom(typeof(GameObject)))
            {
                GameObject prefab = EngineHost.GetPrefab(path);
                if (prefab != null)
                {
                    return prefab;
                }
            }
            string file = Path.Combine(EngineHost.ResourcesPath, path);
            foreach (string ext in mExtensions)
            {
                Type made = AssetType(ext, type);
                if (File.Exists(file + ext) && type.IsAssignableFrom(made))
                {
                    return Cached(path + "|" + made.Name, file + ext, made);
                }
            }
            return null;
        }

        static Type AssetType(string ext, Type asked)
        {
            switch (ext)
            {
                case ".txt":
                    return typeof(TextAsset);
                case ".mat":
                    return typeof(Material);
                case ".physicMaterial":
                    return typeof(PhysicMaterial);
                case ".png":
                    return asked == typeof(Sprite) ? typeof(Sprite) : typeof(Texture2D);
                default:
                    return typeof(AudioClip);
            }
        }

        static Object Cached(string key, string file, Type made)
        {
            Object asset;
            if (mCache.TryGetValue(key, out asset) && !asset.mDestroyed)
            {
                return asset;
            }
            string name = Path.GetFileNameWithoutExtension(file);
            if (made == typeof(TextAsset))
            {
                asset = new TextAsset(File.ReadAllText(file));
            }
            else if (made == typeof(Material))
            {
                asset = new Material();
            }
            else if (made == typeof(PhysicMaterial))
            {
                asset = new PhysicMaterial(name);
            }
            else if (made == typeof(Texture2D))
            {
                asset = Texture2D.FromPng(File.ReadAllBytes(file));
            }
            else if (made == typeof(Sprite))
            {
                string path = key.Substring(0, key.LastIndexOf('|'));
                asset = Sprite.FromTexture((Texture2D)Load(path, typeof(Texture2D)));
            }
            else
            {
                asset = AudioClip.FromWav(File.ReadAllBytes(file));
            }
            asset.name = name;
            mCache[key] = asset;
            return asset;
        }

        public static AsyncOperation UnloadUnusedAssets()
        {
            // Nothing is released from the cache in this stub, unlike Unity, which unloads assets
            // that are no longer referenced; the operation is just returned already done.
            AsyncOperation op = new AsyncOperation(null);
            op.mDone = true;
            return op;
        }

        public static void UnloadAsset(Object assetToUnload)
        {
            // Here the asset is only dropped from the cache, so the next Load builds a new object;
            // a GameObject or Component is also accepted, which Unity rejects.
            foreach (KeyValuePair<string, Object> entry in new List<KeyValuePair<string, Object>>(mCache))
            {
                if (ReferenceEquals(entry.Value, assetToUnload))
                {
                    mCache.Remove(entry.Key);
                }
            }
        }

        internal static void Clear()
        {
            mCache.Clear();
        }
    }
}
