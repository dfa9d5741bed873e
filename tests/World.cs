using System;
using System.IO;
using Spine;
using TMPro;
using UnityEngine;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// The game as the start runs it, loaded once for the whole run (its statics live as long), with
/// the player's moves the tests need.
/// </summary>
static class World
{
    public static readonly string data = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));
    public static bool hintAtFirstLoad;
    public static string bestAtFirstLoad;

    /// <summary>The run starts on the stats an earlier run saved: 100 points over 5 games, 40 the best.</summary>
    static World()
    {
        Application.persistentDataPath = data;
        PlayerPrefs.SetString("var_store", Encryption.Encrypt("type;last;prev;total;count;highest\nscore;12;9;100;5;40"));
        EngineHost.Load(Scene.Build);
        Program.Frames(3);
        hintAtFirstLoad = Find("Hint") != null;
        bestAtFirstLoad = Text("Best");
    }

    public static void Run(params string[] commands)
    {
        foreach (var command in commands) Program.Run(command);
    }

    /// <summary>Back to the home screen on a fresh scene, time running.</summary>
    public static void Home()
    {
        Time.timeScale = 1f;
        BackBone.instance.Reload(0f);
        Program.Frames(3);
    }

    /// <summary>From home, a game under way with nothing hit yet.</summary>
    public static void Play()
    {
        Home();
        Run("click Play", "frames 5");
    }

    /// <summary>A launch that meets the moving dot at x (0 is a perfect hit); then the dot settles.</summary>
    public static void Launch(float x)
    {
        Game.instance.moving.speed = (float)Math.Asin(x / 5f) / (Time.time + 0.3f);
        Run("tap", "frames 40");
        Game.instance.moving.speed = 0.001f;
        Run("frames 60");
    }

    /// <summary>Lets the dot fall below the screen's bottom, and waits out the game over.</summary>
    public static void Die()
    {
        Game.instance.player.tc.position = new Vector3(0f, Camera.main.transform.position.y - 9f, 0f);
        Run("seconds 4");
    }

    public static GameObject Find(string name, int nth = 1)
    {
        foreach (var go in EngineHost.Objects())
            if (go.name == name && go.activeInHierarchy && --nth == 0) return go;
        return null;
    }

    public static string Text(string name, int nth = 1)
    {
        var go = Find(name, nth);
        return go.GetComponent<TextMeshPro>() != null ? go.GetComponent<TextMeshPro>().text : go.GetComponent<TextMesh>().text;
    }

    /// <summary>What the game printed while the action ran.</summary>
    public static string Output(Action action)
    {
        var saved = Console.Out;
        var writer = new StringWriter();
        Console.SetOut(writer);
        try { action(); }
        finally { Console.SetOut(saved); }
        return writer.ToString();
    }
}
