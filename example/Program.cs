// The start: plays the engine player's part. Loads the first scene, gives the app focus, then
// reads commands from standard input, one a line (see Commands).
// Usage: dotnet run --project example [-- [SCENE] [--data DIR]]
using System;
using System.IO;
using UnityEngine;

public static class Program
{
    public static void Main(string[] args)
    {
        string scene = "SplashScene";
        string data = Path.Combine(Directory.GetCurrentDirectory(), "savedata");
        for (int i = 0; i < args.Length; i++)
        {
            if (args[i] == "--data" && i + 1 < args.Length)
            {
                data = args[++i];
            }
            else
            {
                scene = args[i];
            }
        }
        EngineHost.DataPath = Path.GetFullPath(data);
        Scenes.Register();
        EngineHost.LoadScene(scene);
        EngineHost.Broadcast("OnApplicationFocus", true);

        string line;
        while ((line = Console.ReadLine()) != null)
        {
            if (Console.IsInputRedirected)
            {
                Console.WriteLine("> " + line);
            }
            try
            {
                if (!Commands.Run(line))
                {
                    break;
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }
        }
    }
}
