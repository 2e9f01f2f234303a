// Shared by the service stand-ins: prints one line per call that would leave the device, and runs
// callbacks on later frames through the engine stand-in's Frame event.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;

internal static class ServiceHost
{
    private static readonly List<KeyValuePair<int, Action>> mLater = new List<KeyValuePair<int, Action>>();

    static ServiceHost()
    {
        EngineHost.Frame += OnFrame;
        EngineHost.Resetting += () => mLater.Clear();
    }

    internal static void Print(string service, string call, params object[] values)
    {
        string args = values.Length > 0 ? " " + string.Join(", ", values.Select(Format)) : "";
        Console.WriteLine("[" + service + "] " + call + args);
    }

    internal static string Format(object value)
    {
        if (value == null)
        {
            return "null";
        }
        if (value is IDictionary dict)
        {
            List<string> parts = new List<string>();
            foreach (DictionaryEntry e in dict)
            {
                parts.Add(e.Key + ": " + Format(e.Value));
            }
            return "{" + string.Join(", ", parts) + "}";
        }
        return Convert.ToString(value, CultureInfo.InvariantCulture);
    }

    // Runs the action in the Frame event of a later frame: the next one for 0, the one after for 1.
    internal static void Later(int frames, Action action)
    {
        mLater.Add(new KeyValuePair<int, Action>(Time.frameCount + frames + 1, action));
    }

    private static void OnFrame()
    {
        List<KeyValuePair<int, Action>> due = mLater.Where(p => p.Key <= Time.frameCount).ToList();
        mLater.RemoveAll(p => p.Key <= Time.frameCount);
        foreach (KeyValuePair<int, Action> p in due)
        {
            p.Value();
        }
    }
}
