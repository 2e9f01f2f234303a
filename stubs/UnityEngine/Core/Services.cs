// Stand-in for the engine's Time, Input, KeyCode, Application, RuntimePlatform, Screen and Debug:
// fixed 1/60 s frames, input set by the host, a phone-sized portrait screen, logs to stdout.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public static class Time
    {
        internal static int sFrame;

        public static float deltaTime
        {
            get { return 1f / 60f; }
        }

        public static float time
        {
            get { return (float)(sFrame / 60.0); }
        }

        public static float realtimeSinceStartup
        {
            get { return time; }
        }

        public static int frameCount
        {
            get { return sFrame; }
        }
    }

    public enum KeyCode
    {
        None = 0,
        UpArrow = 273,
        DownArrow = 274,
        F6 = 287,
        F7 = 288,
        F8 = 289,
        F9 = 290
    }

    public static class Input
    {
        static readonly HashSet<KeyCode> sHeld = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> sPrevious = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> sDown = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> sUp = new HashSet<KeyCode>();
        internal static bool sMouseHeld;
        internal static Vector3 sMousePosition;

        public static bool multiTouchEnabled { get; set; } = true;

        public static Vector3 mousePosition
        {
            get { return sMousePosition; }
        }

        public static bool GetKey(KeyCode key)
        {
            return sHeld.Contains(key);
        }

        // True only in the first frame after the key became held.
        public static bool GetKeyDown(KeyCode key)
        {
            return sDown.Contains(key);
        }

        public static bool GetKeyUp(KeyCode key)
        {
            return sUp.Contains(key);
        }

        public static bool GetMouseButton(int button)
        {
            return button == 0 && sMouseHeld;
        }

        internal static void SetKey(KeyCode key, bool held)
        {
            if (held)
            {
                sHeld.Add(key);
            }
            else
            {
                sHeld.Remove(key);
            }
        }

        internal static void BeginFrame()
        {
            sDown.Clear();
            sUp.Clear();
            foreach (KeyCode k in sHeld)
            {
                if (!sPrevious.Contains(k))
                {
                    sDown.Add(k);
                }
            }
            foreach (KeyCode k in sPrevious)
            {
                if (!sHeld.Contains(k))
                {
                    sUp.Add(k);
                }
            }
            sPrevious.Clear();
            sPrevious.UnionWith(sHeld);
        }

        internal static void Reset()
        {
            sHeld.Clear();
            sPrevious.Clear();
            sDown.Clear();
            sUp.Clear();
            sMouseHeld = false;
            sMousePosition = Vector3.zero;
            multiTouchEnabled = true;
        }
    }

    public enum RuntimePlatform
    {
        OSXPlayer = 1,
        IPhonePlayer = 8,
        Android = 11,
        tvOS = 31
    }

    public static class Application
    {
        public static int targetFrameRate { get; set; } = -1;

        public static string identifier
        {
            get { return "com.example.tiltgame"; }
        }

        public static RuntimePlatform platform
        {
            get { return RuntimePlatform.Android; }
        }

        // The folder the host names; it exists once asked for, as on a device.
        public static string persistentDataPath
        {
            get
            {
                Directory.CreateDirectory(EngineHost.DataPath);
                return EngineHost.DataPath;
            }
        }

        public static void OpenURL(string url)
        {
            Console.WriteLine("OpenURL: " + url);
        }
    }

    public static class Screen
    {
        public static int width
        {
            get { return 1080; }
        }

        public static int height
        {
            get { return 1920; }
        }
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Console.WriteLine(message == null ? "Null" : message.ToString());
        }

        public static void LogWarning(object message)
        {
            Console.WriteLine(message == null ? "Null" : message.ToString());
        }
    }
}
