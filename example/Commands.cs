// The typed commands: each runs frames or plays the part of the player's input, the physics
// engine's contacts or the operating system's focus and pause messages.
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using UnityEngine.UI;

public static class Commands
{
    // Runs one command line; false when it is "quit".
    public static bool Run(string line)
    {
        // Splitting on spaces with empty entries removed makes repeated spaces harmless: "click
        // Start   2" gives click, Start, 2. A blank or all-space line yields no words and returns
        // true, so the input loop just reads on.
        string[] a = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (a.Length == 0)
        {
            return true;
        }
        // Arguments are taken by position with no count check. "wait" with no number throws
        // IndexOutOfRangeException, and a bad number throws FormatException. Both leave Run for
        // the catch in Program.Main, which prints them and keeps reading. Extra words are ignored.
        switch (a[0])
        {
            case "wait":
                EngineHost.RunSeconds(Number(a[1]));
                break;
            case "click":
                // The optional third word is a 1-based index among the matching buttons, so "click
                // CloseButton 2" presses the second active one; without it the first is pressed.
                Click(a[1], a.Length > 2 ? int.Parse(a[2]) : 1);
                break;
            case "drag":
                Drag(Number(a[1]), Number(a[2]));
                break;
            case "key":
                // A key press is a hold of one sixtieth of a second of engine time, followed by
                // the release frame that Hold adds.
                Hold(a[1], 1f / 60f);
                break;
            case "hold":
                Hold(a[1], Number(a[2]));
                break;
            case "touch":
                Touch(a[1]);
                break;
            case "focus":
                // Only the exact word "on" sends true; "off", "On" or anything else sends false.
                EngineHost.Broadcast("OnApplicationFocus", a[1] == "on");
                break;
            case "pause":
                EngineHost.Broadcast("OnApplicationPause", a[1] == "on");
                break;
            case "show":
                Show();
                break;
            case "quit":
                return false;
            default:
                // Unknown commands are reported but still return true, so a typo doesn't end the
                // session.
                Console.WriteLine("unknown command: " + line);
                break;
        }
        return true;
    }

    static float Number(string s)
    {
        // The invariant culture makes "0.5" read the same under every machine locale.
        return float.Parse(s, CultureInfo.InvariantCulture);
    }

    static void Click(string name, int n)
    {
        // Buttons are gathered in the order EngineHost.SceneObjects lists them, so the index n
        // depends on that order.
        List<Button> buttons = new List<Button>();
        foreach (GameObject go in EngineHost.SceneObjects)
        {
            Button b = go.GetComponent<Button>();
            // A match is the exact name or the name with a "(Clone)" suffix. The object must be
            // active in the hierarchy, with its Button enabled and interactable. Buttons in
            // inactive dialogs are therefore skipped, which lets several objects share a name such
            // as CloseButton.
            if ((go.name == name || go.name == name + "(Clone)") && go.activeInHierarchy && b != null && b.enabled && b.interactable)
            {
                buttons.Add(b);
            }
        }
        // An n below 1 or past the count invokes nothing; the message adds the index only when n
        // is over 1.
        if (n < 1 || n > buttons.Count)
        {
            Console.WriteLine("no active button " + name + (n > 1 ? " " + n : string.Empty));
            return;
        }
        // Invoking onClick calls the button's listeners directly, with no pointer events and no
        // frames run.
        buttons[n - 1].onClick.Invoke();
    }

    static void Drag(float dx, float dy)
    {
        // The drag starts at the screen centre: on an 800 by 600 screen, (400, 300, 0).
        Vector3 centre = new Vector3(Screen.width / 2f, Screen.height / 2f, 0f);
        EngineHost.SetMouse(true, centre);
        EngineHost.RunFrames(1);
        // The pointer moves in ten steps of a tenth of the offset, one frame each. For "drag 100
        // -50" it goes (410, 295), (420, 290) and so on to (500, 250), which is also where the
        // release frame lands. Twelve frames run in all.
        for (int i = 1; i <= 10; i++)
        {
            EngineHost.SetMouse(true, centre + new Vector3(dx, dy, 0f) * (i / 10f));
            EngineHost.RunFrames(1);
        }
        EngineHost.SetMouse(false, centre + new Vector3(dx, dy, 0f));
        EngineHost.RunFrames(1);
    }

    static void Hold(string key, float seconds)
    {
        // The key name is matched to KeyCode ignoring case, so "space" gives KeyCode.Space. A name
        // that isn't a KeyCode throws ArgumentException before any key is set.
        KeyCode k = (KeyCode)Enum.Parse(typeof(KeyCode), key, true);
        EngineHost.SetKey(k, true);
        EngineHost.RunSeconds(seconds);
        EngineHost.SetKey(k, false);
        // One frame after the release lets per-frame code see the key go up.
        EngineHost.RunFrames(1);
    }

    // The ball enters the trigger of the newest active object of that name, as the physics
    // engine would report the contact.
    static void Touch(string name)
    {
        // The ball is reached through the LevelController object, so touch only works in a scene
        // that has one.
        GameObject level = GameObject.Find("LevelController");
        Collider target = null;
        foreach (GameObject go in EngineHost.SceneObjects)
        {
            // Each match overwrites target, so the last match in scene order wins. An object
            // without a Collider, such as a platform's BonusPoint, never matches.
            if (go.name == name && go.activeInHierarchy && go.GetComponent<Collider>() != null)
            {
                target = go.GetComponent<Collider>();
            }
        }
        if (level == null || target == null)
        {
            Console.WriteLine("nothing to touch named " + name);
            return;
        }
        // The message goes to the ball with the touched collider as its argument, matching the
        // shape of OnTriggerEnter(Collider).
        EngineHost.SendMessage(level.GetComponent<LevelController>().ball, "OnTriggerEnter", target);
    }

    static void Show()
    {
        // Dialog names and Text lines are collected in one pass and printed after it. Wheel, ball
        // and platform lines print as their objects are met. Only objects active in the hierarchy
        // count.
        List<string> dialogs = new List<string>();
        List<string> texts = new List<string>();
        foreach (GameObject go in EngineHost.SceneObjects)
        {
            if (!go.activeInHierarchy)
            {
                continue;
            }
            MonoBehaviour mb = go.GetComponent<MonoBehaviour>();
            // An object counts as a dialog when the MonoBehaviour that GetComponent returns has a
            // type name ending in "Dialog".
            if (mb != null && mb.GetType().Name.EndsWith("Dialog"))
            {
                dialogs.Add(go.name);
            }
            Text text = go.GetComponent<Text>();
            if (text != null)
            {
                texts.Add("  " + go.name + ": " + text.text);
            }
            ExampleWheelController wheel = go.GetComponent<ExampleWheelController>();
            if (wheel != null)
            {
                // The wheel line shows the Rigidbody's spin about x to two places and the
                // material's _MotionAmount to three.
                Console.WriteLine(string.Format(CultureInfo.InvariantCulture, "wheel spin x: {0:0.00}, _MotionAmount: {1:0.000}",
                    go.GetComponent<Rigidbody>().angularVelocity.x, wheel.motionVectorRenderer.material.GetFloat("_MotionAmount")));
            }
            BallController ball = go.GetComponent<BallController>();
            if (ball != null)
            {
                Console.WriteLine("ball at " + Vec(go.transform.position) + ", spikes " + (ball.SpikesModel.activeSelf ? "shown" : "hidden"));
            }
            PlatformController platform = go.GetComponent<PlatformController>();
            if (platform != null)
            {
                // A platform's position, scale and angles are read from its parent transform, not
                // from its own.
                Transform holder = go.transform.parent;
                Console.WriteLine("platform " + platform.LevelId + ": at " + Vec(holder.position) + ", scale " + Vec(holder.localScale) + ", angles " + Vec(holder.eulerAngles));
            }
        }
        // The dialogs line is printed only in a scene with a LevelController, so the splash and
        // wheel scenes omit it.
        if (GameObject.Find("LevelController") != null)
        {
            Console.WriteLine("dialogs: " + (dialogs.Count > 0 ? string.Join(", ", dialogs) : "none"));
        }
        foreach (string t in texts)
        {
            Console.WriteLine(t);
        }
    }

    static string Vec(Vector3 v)
    {
        // Adding 0 turns a negative zero into 0, so it doesn't print as -0.00.
        return string.Format(CultureInfo.InvariantCulture, "({0:0.00}, {1:0.00}, {2:0.00})", v.x + 0f, v.y + 0f, v.z + 0f);
    }
}
