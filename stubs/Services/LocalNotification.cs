// Stand-in for the local notification service: keeps the scheduled notifications by id and prints
// each call.
using System.Collections.Generic;
using UnityEngine;

public static class LocalNotification
{
    public class Action
    {
    }

    private static readonly Dictionary<int, string> mScheduled = new Dictionary<int, string>();

    static LocalNotification()
    {
        EngineHost.Resetting += () => mScheduled.Clear();
    }

    public static void SendNotification(int id, long delayMs, string title, string message, Color32 bgColor, bool sound, bool vibrate, bool lights, string bigIcon, string soundName, string channel, params Action[] actions)
    {
        // Only recorded, never shown; a repeated id replaces the text, and colour, sound, icon and
        // actions are dropped.
        mScheduled[id] = title + ": " + message;
        ServiceHost.Print("LocalNotification", "SendNotification", id, delayMs + " ms", title, message, channel);
    }

    public static void CancelNotification(int id)
    {
        mScheduled.Remove(id);
        ServiceHost.Print("LocalNotification", "CancelNotification", id);
    }

    public static void ClearNotifications()
    {
        ServiceHost.Print("LocalNotification", "ClearNotifications");
    }
}
