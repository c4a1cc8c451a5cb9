using System;
using System.IO;
using Xunit;

/// <summary>
/// Starts the game or the editor as the example does, on a save folder of the test's own, with the console
/// (Debug.Log and the stand-ins' lines) captured; runs input lines as the example reads them.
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

    private static void Setup(string dataPath)
    {
        DataPath = dataPath ?? Directory.CreateTempSubdirectory("game-test").FullName;
        Environment.SetEnvironmentVariable("GAME_DATA_PATH", DataPath);
        Console.SetOut(Log = new StringWriter());
        GameScenes.Register();
        EditorScene.Register();
    }
}
