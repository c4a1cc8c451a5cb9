using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.Headless;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>
/// Starts the game or the editor as the example does, on a save folder of the test's own, with the console
/// (Debug.Log and the stand-ins' lines) captured; runs input lines as the example reads them; plays levels.
/// </summary>
public static class Play
{
    public static StringWriter Log { get; private set; }
    public static string DataPath { get; private set; }

    public static void Game(string dataPath = null)
    {
        Setup(dataPath);
        Assert.True(Runner.StartGame(), Log.ToString());
    }

    public static void Editor()
    {
        Setup(null);
        EditorScene.Start();
    }

    public static void Lines(params string[] lines)
    {
        foreach (var line in lines) InputLines.Run(line);
    }

    /// <summary>Writes progress through the game's own data calls into a fresh save, then starts the game on it.</summary>
    public static void Seed(Action data)
    {
        var path = Directory.CreateTempSubdirectory("game-test").FullName;
        Environment.SetEnvironmentVariable("GAME_DATA_PATH", path);
        data();
        Game(path);
    }

    /// <summary>A tap on the screen point of a world point.</summary>
    public static void Tap(Vector3 world)
    {
        var p = GameManager.Instance.MainCamera.WorldToScreenPoint(world);
        Lines(FormattableString.Invariant($"tap {p.x} {p.y}"));
    }

    /// <summary>Loads a level as the nav menu does and waits until its load has finished.</summary>
    public static void Load(int id)
    {
        bool done = false;
        Action finished = () => done = true;
        LevelManager.Instance.OnLevelLoadFinished += finished;
        LevelManager.LoadLevel(id);
        Assert.True(Host.RunUntil(() => done, 10f));
        LevelManager.Instance.OnLevelLoadFinished -= finished;
    }

    /// <summary>Plays the current level to its end: each tap is on a visible handle of a first move the Solver finds.</summary>
    public static void Solve()
    {
        bool done = false;
        Action completed = () => done = true;
        GameManager.Instance.OnLevelCompleted += completed;
        for (int i = 0; i < 20 && !done; i++)
        {
            var next = Solver.SolveLevel().Select(s => s.Peek()).ToList();
            Tap(Object.FindObjectsOfType<AxisContainer>().First(h => h.CanBeTriggered(h.transform) && next.Contains(h.axis)).transform.position);
        }
        GameManager.Instance.OnLevelCompleted -= completed;
        Assert.True(done, "level not solved");
    }

    /// <summary>How often the text occurs in the log.</summary>
    public static int Count(string text) => Log.ToString().Split(text).Length - 1;

    private static void Setup(string dataPath)
    {
        DataPath = dataPath ?? Directory.CreateTempSubdirectory("game-test").FullName;
        Environment.SetEnvironmentVariable("GAME_DATA_PATH", DataPath);
        Console.SetOut(Log = new StringWriter());
        GameScenes.Register();
        EditorScene.Register();
    }
}
