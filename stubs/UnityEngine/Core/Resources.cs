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
        // Loaded assets stay the same objects while anything holds them; UnloadUnusedAssets lets
        // go of the ones nothing else holds.
        static readonly Dictionary<string, WeakReference<Object>> mCache = new Dictionary<string, WeakReference<Object>>();
        static readonly HashSet<Object> mLoaded = new HashSet<Object>(ReferenceEqualityComparer.Instance);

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
            WeakReference<Object> weak;
            Object asset;
            if (mCache.TryGetValue(key, out weak) && weak.TryGetTarget(out asset) && !asset.mDestroyed)
            {
                mLoaded.Add(asset);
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
            mCache[key] = new WeakReference<Object>(asset);
            mLoaded.Add(asset);
            return asset;
        }

        public static AsyncOperation UnloadUnusedAssets()
        {
            mLoaded.Clear();
            AsyncOperation op = new AsyncOperation(null);
            op.mDone = true;
            return op;
        }

        public static void UnloadAsset(Object assetToUnload)
        {
            mLoaded.Remove(assetToUnload);
            foreach (KeyValuePair<string, WeakReference<Object>> entry in new List<KeyValuePair<string, WeakReference<Object>>>(mCache))
            {
                Object asset;
                if (entry.Value.TryGetTarget(out asset) && ReferenceEquals(asset, assetToUnload))
                {
                    mCache.Remove(entry.Key);
                }
            }
        }

        internal static void Clear()
        {
            mCache.Clear();
            mLoaded.Clear();
        }
    }
}
