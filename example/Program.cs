// The start of the headless game: `dotnet run --project example` plays the game, `-- editor` opens the level editor;
// device input comes as lines on standard input (see InputLines.cs).
using System;
using System.IO;
using UnityEngine;
using UnityEngine.Headless;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;

public static class Program
{
    public static int Main(string[] args) => Runner.Run(args, Console.In);
}

public static class Runner
{
    /// <summary>Registers the scenes, starts the game (or the editor), then feeds the input lines; the end of input ends
    /// the run with the save (or the editor's level config) written. Returns the exit code.</summary>
    public static int Run(string[] args, TextReader input)
    {
        bool editor = args.Length > 0 && args[0] == "editor";
        GameScenes.Register();
        EditorScene.Register();
        if (editor) EditorScene.Start();
        else if (!StartGame()) return 1;

        for (string line; !Host.QuitRequested && (line = input.ReadLine()) != null;)
        {
            line = line.Trim();
            if (line.Length == 0 || line[0] == '#') continue;
            Console.WriteLine("> " + line);
            try
            {
                if (!InputLines.Run(line)) break;
            }
            catch (InputLines.BadLine e)
            {
                Console.WriteLine("[example] bad input line: " + e.Message);
            }
            catch (Exception e)
            {
                // A handler's exception (e.g. a button's click) is logged and the game goes on, as the engine does.
                Debug.LogException(e);
            }
        }
        if (editor) Console.WriteLine("[example] level config written to " + EditorScene.Generate());
        else Core.Data.SaveAll();
        return 0;
    }

    /// <summary>Loads the Loader scene and runs frames until the gameplay level has finished loading, or the game shows level select
    /// after the splash (at most 60 s).</summary>
    public static bool StartGame()
    {
        SceneManager.LoadScene(GameScenes.Loader);
        LevelManager manager = null;
        bool loaded = false, levelSelect = false;
        Host.RunUntil(() =>
        {
            levelSelect = Object.FindObjectOfType<UiManager>() != null && UiManager.CurrentState == UiManager.UiState.LevelSelect
                && Object.FindObjectOfType<LoadingSplash>() == null;
            if (levelSelect) return true;
            if (manager == null)
            {
                manager = Object.FindObjectOfType<LevelManager>();
                if (manager == null || manager.CurrentLevelId < 0) return (manager = null) != null;
                manager.OnLevelLoadFinished += () => loaded = true;
            }
            return loaded;
        }, 60f);
        if (levelSelect)
        {
            Console.WriteLine($"[example] level select shows chapter {UiManager.Instance.levelsPanel.ActivePanel.PanelId + 1}");
            return true;
        }
        if (!loaded)
        {
            Console.WriteLine("[example] the start did not reach a loaded level");
            return false;
        }
        Console.WriteLine($"[example] level {manager.CurrentLevelId + 1} loaded: {Object.FindObjectsOfType<Block>().Length} blocks, "
            + $"{Object.FindObjectsOfType<AxisContainer>().Length} handles");
        return true;
    }
}
