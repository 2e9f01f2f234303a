// Stand-in for the local notification service: keeps the scheduled notifications by id (host side:
// Pending) and prints each call.
using System.Collections.Generic;
using UnityEngine;

public static class LocalNotification
{
    public class Action
    {
    }

    public class Scheduled
    {
        public int Id;
        public long DelayMs;
        public string Title;
        public string Message;
    }

    private static readonly SortedDictionary<int, Scheduled> mScheduled = new SortedDictionary<int, Scheduled>();

    static LocalNotification()
    {
        EngineHost.Resetting += () => mScheduled.Clear();
    }

    public static IEnumerable<Scheduled> Pending => mScheduled.Values;

    public static void SendNotification(int id, long delayMs, string title, string message, Color32 bgColor, bool sound, bool vibrate, bool lights, string bigIcon, string soundName, string channel, params Action[] actions)
    {
        mScheduled[id] = new Scheduled { Id = id, DelayMs = delayMs, Title = title, Message = message };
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
