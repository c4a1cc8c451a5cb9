// The engine's part for the level editor scene: LevelEditorManager and what it reads (camera, backdrop, prefabs, the
// editor's buttons, input fields, sliders and colour picker), with the level config as its serialized copy; blank art.
using System.IO;
using System.Text;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Headless;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using static SceneKit;

public static class EditorScene
{
    public const string Name = "LevelEditor";

    public static void Register() => Host.RegisterScene(Name, Build);

    /// <summary>Loads the editor scene; the editor opens a new level at its Start.</summary>
    public static void Start()
    {
        SceneManager.LoadScene(Name);
        // Runs two frames after the load request so the scene has time to load and the editor's
        // Start can open its new level before this method returns.
        Host.RunFrames(2);
    }

    /// <summary>Writes the editor's level config where the game reads it (Resources/levelConfig.json beside the program), one level a line.</summary>
    public static string Generate()
    {
        // LevelEditorManager.Instance must be set by a loaded editor scene, or this throws a
        // NullReferenceException.
        var config = LevelEditorManager.Instance.levelConfig;
        // The JSON wrapper is built by hand, and JsonUtility serializes only one level object at a
        // time.
        var json = new StringBuilder("{\"levels\":[");
        // Every level goes on its own line, with a comma before all but the first. Two levels give
        // {"levels":[, a newline, L0 and a comma, a newline, L1, a newline, then ]}. An empty list
        // gives {"levels":[, a newline, then ]}.
        for (int i = 0; i < config.levels.Count; i++) json.Append(i == 0 ? "\n" : ",\n").Append(JsonUtility.ToJson(config.levels[i]));
        var path = Path.Combine(System.AppContext.BaseDirectory, "Resources", "levelConfig.json");
        // WriteAllText replaces any existing file, and throws if the Resources directory is not
        // there.
        File.WriteAllText(path, json.Append("\n]}\n").ToString());
        return path;
    }

    /// <summary>
    /// Registered as the LevelEditor scene's builder. It creates the camera, the backdrop, the
    /// manager with its prefabs and materials, and then the UI, which binds each control to a
    /// method on that manager.
    /// </summary>
    public static void Build()
    {
        // One cube mesh is shared by the backdrop, the arrow prefab and both cube prefabs.
        var cube = Mesh.Primitive(PrimitiveType.Cube);
        // The game's main camera in GameScenes uses the same view rotation, placed farther out
        // along the same diagonal.
        var view = Quaternion.Inverse(Quaternion.Euler(-24.096f, 50.769f, -26.567f));
        var camera = Cam("Main Camera", null, new Vector3(100f, 100f, -100f), view, 10f);
        // The MainCamera tag is what Unity's Camera.main looks up.
        camera.gameObject.tag = "MainCamera";
        var background = Backdrop(camera.transform, cube);
        var editor = Go("LevelEditorManager", null).AddComponent<LevelEditorManager>();
        editor.translationArrowPrefab = ArrowPrefab(cube);
        // This deserialized container is the config that Generate later writes back out, level by
        // level.
        editor.levelConfig = Core.Config.GetDeserializedContainer<LevelConfigNode>("levelConfig");
        Fields(editor, "cellPrefab", CubePrefab("Cell", cube, true), "cubePrefab", CubePrefab("Cube", cube, false),
            "editorBlockMaterial", Mat("EditorBlock"), "editorHandleMaterial", Mat("EditorHandle"), "background", background);

        var canvas = Ui("Canvas", null, 0, 0, 1080, 1920, typeof(Canvas), typeof(CanvasScaler));
        // With a 1080 x 1920 size centred at (540, 960), the canvas spans x 0..1080 and y 0..1920,
        // the same pixel frame InputLines uses.
        canvas.position = new Vector3(540f, 960f, 0f);
        // The editor keeps the mode and colour buttons' Image rather than the Button.
        Image Pick(string name, Transform parent, float x, float y, UnityAction onClick) => Button(name, parent, x, y, onClick, 110).GetComponent<Image>();
        InputField Field(string name, Transform parent, float x, float y, string text)
        {
            var field = Ui(name, parent, x, y, 240, 80, typeof(Image), typeof(InputField)).GetComponent<InputField>();
            field.text = text;
            return field;
        }
        Slider Bar(string name, Transform parent, float y) => Ui(name, parent, 0, y, 400, 40, typeof(Slider)).GetComponent<Slider>();
        // The label is a child named Text at the button's centre, and the editor keeps it so it
        // can change the caption.
        Text Caption(Button button) => Label("Text", button.transform, 0, 0);

        // Building: modes, the arrow pad (hex controls), cell and block commands, the stage switch and the save fields.
        editor.bAddCellImage = Pick("CellModeButton", canvas, -450, 860, () => editor.SetMode(0));
        // Mode buttons sit 120 apart along y 860 and pass SetMode the indices 0 to 5 in their
        // left-to-right order.
        editor.bAddBlockImage = Pick("BlockModeButton", canvas, -330, 860, () => editor.SetMode(1));
        editor.bAddCheckpointImage = Pick("CheckpointModeButton", canvas, -210, 860, () => editor.SetMode(2));
        editor.bAddAxisR = Pick("RotationAxisModeButton", canvas, -90, 860, () => editor.SetMode(3));
        editor.bAddAxisT = Pick("TranslationAxisModeButton", canvas, 30, 860, () => editor.SetMode(4));
        editor.bStartPointImage = Pick("StartPointModeButton", canvas, 150, 860, () => editor.SetMode(5));
        var hex = Ui("HexControls", canvas, -300, -600, 400, 400);
        editor.hexControls = hex.gameObject;
        editor.controlCubeImage = Picture("ControlCube", hex, 0, 0, 120);
        string[] arrows = { "UpButton", "DownButton", "RightButton", "LeftButton", "ForwardButton", "BackButton" };
        for (int i = 0; i < arrows.Length; i++)
        {
            // The copy is needed because the lambda would otherwise capture the shared loop
            // variable and see its final value, 6.
            int dir = i;
            // Positions traced: Up (0, 140), Down (0, -140), Right (140, 60), Left (-140, 60),
            // Forward (140, -60), Back (-140, -60). ArrowTrigger gets 0 to 5 in the array's order.
            Button(arrows[i], hex, i < 2 ? 0 : i % 2 == 0 ? 140 : -140, i == 0 ? 140 : i == 1 ? -140 : i < 4 ? 60 : -60, () => editor.ArrowTrigger(dir), 100);
        }
        Button("RemoveCellButton", canvas, 300, 700, editor.RemoveCell, 120);
        editor.removableSwitchButton = Button("RemovableButton", canvas, 440, 700, editor.ToggleRemovableStatus, 120);
        Caption(editor.removableSwitchButton);
        Button("ArrowTweakButton", canvas, 300, 560, editor.ToggleArrowTweak, 120);
        // The distance field starts with the text 1.
        editor.distanceInputField = Field("DistanceField", canvas, 400, 420, "1");
        editor.stageButtonText = Caption(Button("StageButton", canvas, 400, -860, editor.ToggleStage, 200));
        Button("NewLevelButton", canvas, -400, -860, editor.StartNewLevelEdition, 140);
        editor.saveIdField = Field("SaveIdField", canvas, 380, 300, "");
        editor.placeAfterField = Field("PlaceAfterField", canvas, 380, 200, "");
        editor.saveButton = Button("SaveButton", canvas, 260, 80, editor.SaveNewLevel, 110);
        editor.replaceButton = Button("ReplaceButton", canvas, 380, 80, editor.ReplaceLevel, 110);
        Button("LoadButton", canvas, 500, 80, editor.LoadExistingLevel, 110);

        // Shuffling: depth nudges and the auto-shuffle.
        var shuffle = Ui("ShufflePanel", canvas, 300, -400, 400, 300);
        // The shuffle panel starts inactive, so `press` in InputLines, which counts only active
        // buttons, cannot reach its buttons until the editor shows the panel.
        editor.shufflePanel = Inactive(shuffle.gameObject);
        Button("TowardsCameraButton", shuffle, -120, 60, editor.MoveBlockTowardsCamera, 110);
        Button("AwayFromCameraButton", shuffle, 0, 60, editor.MoveBlockAwayFromCamera, 110);
        Button("AutoShuffleButton", shuffle, 120, 60, editor.AutoShuffle, 110);

        // Colours and background (shown while shuffling).
        var colors = Ui("ColorPickerPanel", canvas, -343f, -284.9f, 700, 900);
        editor.colorPickerPanel = Inactive(colors.gameObject);
        // The InputLines `color` line finds this picker with FindObjectOfType, which by default
        // skips inactive objects, so it fails while this panel is hidden.
        editor.colorPicker = Ui("ColorPicker", colors, 0, 250, 500, 400).gameObject.AddComponent<uCPf.ColorPicker>();
        // SetColorPickerMode gets 0 to 4 in the order block, shadow, top, middle, bottom.
        editor.bColorBlock = Pick("BlockColorButton", colors, -240, 0, () => editor.SetColorPickerMode(0));
        editor.bColorShadow = Pick("ShadowColorButton", colors, -120, 0, () => editor.SetColorPickerMode(1));
        editor.bColorBgTop = Pick("TopColorButton", colors, 0, 0, () => editor.SetColorPickerMode(2));
        editor.bColorBgMid = Pick("MiddleColorButton", colors, 120, 0, () => editor.SetColorPickerMode(3));
        editor.bColorBgBot = Pick("BottomColorButton", colors, 240, 0, () => editor.SetColorPickerMode(4));
        editor.bBgFlat = Pick("FlatBackgroundButton", colors, -120, -120, () => editor.SetBackgroundType(0));
        editor.bBgBlock = Pick("BlocksBackgroundButton", colors, 0, -120, () => editor.SetBackgroundType(1));
        editor.bBgHex = Pick("HexBackgroundButton", colors, 120, -120, () => editor.SetBackgroundType(2));
        // The four sliders are stacked 60 apart, from y -220 down to y -400.
        editor.sTopGradient = Bar("TopGradientSlider", colors, -220);
        editor.sBotGradient = Bar("BottomGradientSlider", colors, -280);
        editor.sLightStrength = Bar("LightStrengthSlider", colors, -340);
        editor.sAlpha = Bar("AlphaSlider", colors, -400);
        editor.iAlpha = Field("AlphaField", colors, 260, -400, "255");
    }
}
