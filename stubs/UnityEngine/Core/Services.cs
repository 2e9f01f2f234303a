// Stand-in for the engine's Time, Input, KeyCode, Application, RuntimePlatform, Screen and Debug:
// fixed 1/60 s frames, input set by the host, a phone-sized portrait screen, logs to stdout.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public static class Time
    {
        internal static int mFrame;

        /// <summary>
        /// Fixed at 1/60 s in this stub, however long a frame really takes; the engine measures the
        /// time between frames.
        /// </summary>
        public static float deltaTime
        {
            get { return 1f / 60f; }
        }

        public static int frameCount
        {
            get { return mFrame; }
        }
    }

    public enum KeyCode
    {
        UpArrow = 273,
        DownArrow = 274,
        F6 = 287,
        F7 = 288,
        F8 = 289,
        F9 = 290
    }

    public static class Input
    {
        static readonly HashSet<KeyCode> mHeld = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> mPrevious = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> mDown = new HashSet<KeyCode>();
        internal static bool mMouseHeld;
        internal static Vector3 mMousePosition;

        public static bool multiTouchEnabled { get; set; } = true;

        public static Vector3 mousePosition
        {
            get { return mMousePosition; }
        }

        public static bool GetKey(KeyCode key)
        {
            return mHeld.Contains(key);
        }

        // True only in the first frame after the key became held.
        public static bool GetKeyDown(KeyCode key)
        {
            return mDown.Contains(key);
        }

        public static bool GetMouseButton(int button)
        {
            return button == 0 && mMouseHeld;
        }

        internal static void SetKey(KeyCode key, bool held)
        {
            if (held)
            {
                mHeld.Add(key);
            }
            else
            {
                mHeld.Remove(key);
            }
        }

        internal static void BeginFrame()
        {
            mDown.Clear();
            foreach (KeyCode k in mHeld)
            {
                if (!mPrevious.Contains(k))
                {
                    mDown.Add(k);
                }
            }
            mPrevious.Clear();
            mPrevious.UnionWith(mHeld);
        }

        internal static void Reset()
        {
            mHeld.Clear();
            mPrevious.Clear();
            mDown.Clear();
            mMouseHeld = false;
            mMousePosition = Vector3.zero;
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
            get { return "com.example.game"; }
        }

        /// <summary>
        /// Always Android in this stub, whereas the engine reports the platform that is actually
        /// running.
        /// </summary>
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

    /// <summary>
    /// Fixed at 1080 by 1920 in this stub, whereas the engine reports the real display's size.
    /// </summary>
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

        /// <summary>
        /// Printed the same way as Log in this stub, whereas the engine marks the entry as a
        /// warning.
        /// </summary>
        public static void LogWarning(object message)
        {
            Console.WriteLine(message == null ? "Null" : message.ToString());
        }
    }
}
