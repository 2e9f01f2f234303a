// Boots the game as the start does (its scene and prefab builders, the first scene, focus) in a
// fresh data folder, and drives it with the start's typed commands, capturing what it prints.
using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public static class Boot
{
    static bool sRegistered;

    public static string DataPath { get; private set; }

    // A new player: empty data folder, SplashScene, focus, frames until the level scene's menu.
    public static string Start()
    {
        return Start(NewDataPath());
    }

    // A new, empty temporary folder.
    public static string NewDataPath()
    {
        string dir = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        return dir;
    }

    // Starts again on the given data folder (a second launch when it holds a main.dat).
    public static string Start(string dataPath)
    {
        EngineHost.Reset();
        DataPath = dataPath;
        EngineHost.DataPath = dataPath;
        if (!sRegistered)
        {
            Scenes.Register();
            sRegistered = true;
        }
        return Capture(() =>
        {
            EngineHost.LoadScene("SplashScene");
            EngineHost.Broadcast("OnApplicationFocus", true);
            EngineHost.RunSeconds(5f);
        });
    }

    // Runs typed commands, one a line, and returns what the game printed.
    public static string Run(params string[] commands)
    {
        return Capture(() =>
        {
            foreach (string c in commands)
            {
                Commands.Run(c);
            }
        });
    }

    public static string Capture(Action action)
    {
        TextWriter old = Console.Out;
        StringWriter writer = new StringWriter();
        Console.SetOut(writer);
        try
        {
            action();
        }
        finally
        {
            Console.SetOut(old);
        }
        return writer.ToString();
    }

    public static LevelController Level
    {
        get { return GameObject.Find("LevelController").GetComponent<LevelController>(); }
    }

    public static SaveData Data
    {
        get { return Profile.GetInstance().data; }
    }
}
