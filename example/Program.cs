/*
 * Hosts the game without a device. Main sets the data folder, builds the scene through EngineHost,
 * then reads one command per line from standard input until end of input or quit. A command
 * advances fixed 1/60 s frames, fakes input by sending mouse messages to a named active object, or
 * answers the printed dialogs through EtceteraAndroidManager. Each input command runs its own
 * frames, so the game sees press and release in separate frames.
 */
using System;
using System.Globalization;
using Prime31;
using TMPro;
using UnityEngine;

/// <summary>
/// The engine host's part: loads the scene, runs frames of 1/60 s and turns typed commands into
/// the player's taps, clicks, drags and answers to the native dialogs.
/// </summary>
public static class Program
{
    public const float frame = 1f / 60f;

    public static void Main(string[] args)
    {
        // The first argument, if given, is the folder for saved data; otherwise it is "data".
        Application.persistentDataPath = args.Length > 0 ? args[0] : "data";
        EngineHost.Load(Scene.Build);
        string line;
        while ((line = Console.ReadLine()) != null && Run(line)) { }
    }

    /// <summary>Runs one command; false once the game has quit.</summary>
    public static bool Run(string line)
    {
        var words = line.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
        string rest = words.Length > 1 ? words[1] : "";
        switch (words.Length > 0 ? words[0] : "")
        {
            case "":
                break;
            case "frames":
                Frames(int.Parse(rest));
                break;
            case "seconds":
                // "seconds 0.5" runs Round(0.5 * 60) = 30 frames; an unparsable number throws and
                // ends the program.
                Frames((int)Math.Round(float.Parse(rest, CultureInfo.InvariantCulture) / frame));
                break;
            case "tap":
                // A tap presses and releases at screen point (360, 640) with no target object.
                Press(null, new Vector3(360, 640, 0), "tap");
                break;
            case "click":
            case "drag":
                var parts = rest.Split(' ');
                // For drag the last word is the distance and the rest the name, so "drag Item 2 3"
                // drags the second active Item by 3 units.
                var target = Find(words[0] == "click" ? rest : string.Join(" ", parts, 0, parts.Length - 1));
                if (target == null) break;
                if (words[0] == "click") Press(target, Camera.main.WorldToScreenPoint(target.transform.position), "OnMouseUpAsButton");
                else Drag(target, float.Parse(parts[parts.Length - 1], CultureInfo.InvariantCulture));
                break;
            case "alert":
                EtceteraAndroidManager.instance.SendMessage("alertButtonClicked", rest);
                break;
            case "review":
                if (rest == "rate") Debug.Log("[review] the store page opens");
                // rate opens the market path, later sends nothing, and any other word is taken as
                // never asking again.
                if (rest != "later") EtceteraAndroidManager.instance.SendMessage(rest == "rate" ? "askForReviewWillOpenMarket" : "askForReviewDontAskAgain", "");
                break;
            case "screen":
                Screen();
                break;
            case "quit":
                EngineHost.Quit();
                return false;
            default:
                Console.WriteLine("unknown command: " + line);
                break;
        }
        return true;
    }

    public static void Frames(int count)
    {
        for (int i = 0; i < count; i++) EngineHost.Frame(frame);
    }

    /// <summary>The active object of that name; "NAME N" takes the Nth (from 1) of several.</summary>
    static GameObject Find(string name)
    {
        int nth = 1, space = name.LastIndexOf(' ');
        // A trailing number picks the Nth match. The else resets nth because a failed TryParse
        // leaves it 0, so a name like "Best Score" is matched whole.
        if (space > 0 && int.TryParse(name.Substring(space + 1), out nth)) name = name.Substring(0, space);
        else nth = 1;
        foreach (var go in EngineHost.Objects())
            if (go.name == name && go.activeInHierarchy && --nth == 0) return go;
        Console.WriteLine("no active object " + name);
        return null;
    }

    static void Press(GameObject target, Vector3 at, string release)
    {
        // Down and up happen in separate frames; release names the message sent on release,
        // OnMouseUpAsButton for a click.
        EngineHost.Mouse(true, at, target, "OnMouseEnter", "OnMouseDown");
        EngineHost.Frame(frame);
        EngineHost.Mouse(false, at, target, release, "OnMouseExit");
        EngineHost.Frame(frame);
    }

    static void Drag(GameObject target, float dx)
    {
        var from = target.transform.position;
        EngineHost.Mouse(true, Camera.main.WorldToScreenPoint(from), target, "OnMouseEnter", "OnMouseDown");
        EngineHost.Frame(frame);
        // Moves along x in ten equal steps of dx/10, one frame each, with no target for the move
        // events.
        for (int i = 1; i <= 10; i++)
        {
            EngineHost.Mouse(true, Camera.main.WorldToScreenPoint(from + new Vector3(dx * i / 10f, 0, 0)), null);
            EngineHost.Frame(frame);
        }
        EngineHost.Mouse(false, Camera.main.WorldToScreenPoint(from + new Vector3(dx, 0, 0)), target, "OnMouseExit");
        EngineHost.Frame(frame);
    }

    /// <summary>Every active object that shows a text or a sprite: name, position, what it shows, alpha.</summary>
    static void Screen()
    {
        foreach (var go in EngineHost.Objects())
        {
            if (!go.activeInHierarchy) continue;
            var tmp = go.GetComponent<TextMeshPro>();
            var mesh = go.GetComponent<TextMesh>();
            var sprite = go.GetComponent<SpriteRenderer>();
            string shows;
            float alpha;
            // TextMeshPro is checked first, then TextMesh, then the sprite; objects with none of
            // them are skipped.
            if (tmp != null) { shows = "\"" + tmp.text + "\""; alpha = tmp.color.a; }
            else if (mesh != null) { shows = "\"" + mesh.text + "\""; alpha = mesh.color.a; }
            else if (sprite != null) { shows = "sprite " + (sprite.sprite == null ? "none" : sprite.sprite.name); alpha = sprite.color.a; }
            else continue;
            Console.WriteLine(go.name + " " + go.transform.position + " " + shows + " alpha " + alpha.ToString("0.00", CultureInfo.InvariantCulture));
        }
    }
}
