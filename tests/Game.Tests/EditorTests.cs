/*
 * Drives the level editor through text commands given to Play.Lines (press, tap, type, color,
 * slide, scroll, drag and click lines), then checks the scene, the editor's fields, the materials,
 * the saved level list and the log. Every test runs inside Fresh.Run, and all but the game half of
 * the save test begin with Play.Editor. The static helpers turn scene state into strings, so one
 * assertion can compare a block's cells, its checkpoint marks or the whole layout. Refused pairs
 * Layout with a slice of Play.Log to show that a rejected command logged its error and changed
 * nothing. The save test rewrites levelConfig.json and puts the old text back afterwards.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

public class EditorTests
{
    /// <summary>
    /// Evaluated on every use, so each access returns whatever LevelEditorManager.Instance is at
    /// that moment; this class caches nothing.
    /// </summary>
    static LevelEditorManager Editor => LevelEditorManager.Instance;

    /// <summary>A click on the screen point of a world point (e.g. the middle of a cell's top face).</summary>
    static string Click(float x, float y, float z)
    {
        // Camera.main maps the world point to the screen, and the "0" format rounds each
        // coordinate to a whole pixel, so a point landing at (512.4, 300.6) becomes "tap 512 301".
        // Cell centres sit on whole numbers, so y + 0.5 hits a top face and z - 0.5 hits the face
        // toward -z.
        var p = Camera.main.WorldToScreenPoint(new Vector3(x, y, z));
        return FormattableString.Invariant($"tap {p.x:0} {p.y:0}");
    }

    /// <summary>
    /// Single throws when no block, or more than one, has this pivot, so a test also fails if a
    /// block it names is missing or duplicated.
    /// </summary>
    static EditableBlock At(int x, int y, int z) => Object.FindObjectsOfType<EditableBlock>().Single(b => b.Pivot == new IntVec3(x, y, z));

    /// <summary>
    /// Writes a cell or normal as "x,y,z", for example (0,0,-1) as "0,0,-1"; Cells, Marks and the
    /// expected strings all use this form.
    /// </summary>
    static string V(IntVec3 v) => $"{v.x},{v.y},{v.z}";

    /// <summary>
    /// Uses the world position of each child of the block's Cells object, so cells are reported
    /// where they are now. The strings are sorted so the result does not depend on child order, and
    /// expected values are written in that text order, as in "1,0,0 1,1,0 2,0,0 3,0,0".
    /// </summary>
    static string Cells(EditableBlock b) =>
        string.Join(" ", b.transform.Find("Cells").Cast<Transform>().Select(c => V(new IntVec3(c.position))).OrderBy(s => s));

    /// <summary>
    /// Lists id@normal in the block's own checkpoint order, unsorted. A block without checkpoints
    /// gives "".
    /// </summary>
    static string Marks(EditableBlock b) => string.Join(" ", b.Checkpoints.Select(c => c.id + "@" + V(c.normal)));

    /// <summary>Every block: pivot, cells, checkpoints and axes.</summary>
    static string Layout() => string.Join(" | ", Object.FindObjectsOfType<EditableBlock>().Select(b =>
        V(b.Pivot) + ": " + Cells(b) + " / " + Marks(b) + " / "
        + string.Join(" ", b.GetComponentsInChildren<EditableAxis>().Select(a => a.MovementType + V(a.direction) + "~" + a.arrowTweak))).OrderBy(s => s));

    /// <summary>S at the origin, B (1,0,0)-(2,0,0) turning on an up axis at (1,0,0), C at (3,0,0) with checkpoint 1 on top.</summary>
    static void BuildBridge() => Play.Lines("press RightButton", "press RightButton", "press BlockModeButton", "press RightButton",
        "press CheckpointModeButton", "press UpButton", Click(1, 0.5f, 0), "press RotationAxisModeButton", "press UpButton");

    [Fact]
    public void E1_NewLevelIsOneBlockWithStartPointOnTopInDefaults() => Fresh.Run(() =>
    {
        Play.Editor();
        // Each line before NewLevelButton changes something the assertions check: an extra block,
        // a checkpoint, the shuffle stage, the hex background and a red block colour. Every
        // assertion would fail if the new level kept that change.
        Play.Lines("press RightButton", "press CheckpointModeButton", "press UpButton", "press StageButton",
            "press HexBackgroundButton", "press BlockColorButton", "color 1 0 0", "press NewLevelButton");

        var block = Object.FindObjectsOfType<EditableBlock>().Single();
        Assert.Equal(V(IntVec3.zero), V(block.Pivot));
        Assert.True(block.IsStartPoint);
        Assert.Equal("0@0,1,0", Marks(block));
        // The start block's child named Checkpoint sits 0.8 above the origin cell's centre, which
        // is 0.3 over its top face at y 0.5. Assert.Equal compares with Vector3's exact
        // per-component Equals, not the tolerant ==.
        Assert.Equal(new Vector3(0f, 0.8f, 0f), block.transform.Find("Checkpoint").position);
        Assert.Equal(LevelEditorManager.LevelEditorStage.BlockEdit, Editor.EditorStage);
        Assert.Equal("Shuffle", Editor.stageButtonText.text);
        Assert.False(Editor.saveButton.interactable);
        Assert.Equal(Color.green, Editor.bAddBlockImage.color);
        Assert.Equal(new Color(0.16f, 0.91f, 0.95f), LevelEditorManager.EditorBlockMaterial.color);
        var background = Object.FindObjectOfType<Background>();
        // A freshly constructed BackgroundParameters supplies the expected default middle colour.
        Assert.Equal(new Level.BackgroundParameters().middleColor, background.StaticMaterial.GetColor("_Color"));
        Assert.True(background.transform.Find("FlatBackground").gameObject.activeSelf);
        Assert.False(background.transform.Find("BlocksBackground").gameObject.activeSelf);
    });

    [Fact]
    public void E2_ClickedCellAndArrowButtonsBuildByMode() => Fresh.Run(() =>
    {
        Play.Editor();
        // The start point moves onto its block's checkpoint face, clearing the checkpoint and freeing id 1; later its own face's arrow changes nothing.
        // Removing (2,1,0) hands the selection to the cell it touches, (2,0,0), so the next cell goes to (3,0,0).
        Play.Lines("press CheckpointModeButton", "press BackButton", "press StartPointModeButton", "press BackButton", "press BlockModeButton",
            "press RightButton", "press RightButton", "press UpButton", "press RemoveCellButton", "press RightButton",
            Click(1, 0.5f, 0), "press UpButton", "press BlockModeButton", "press UpButton", "press CheckpointModeButton", "press UpButton",
            "press StartPointModeButton", Click(0, 0, -0.5f), "press BackButton", Click(3, 0.5f, 0), "press RotationAxisModeButton", "press UpButton",
            "press TranslationAxisModeButton", "type DistanceField 2", "press BackButton", "press ArrowTweakButton", "press RemovableButton");

        // The whole log is checked at once, so any refused step among the lines above fails here
        // before the shape checks run.
        Assert.DoesNotContain("Error:", Play.Log.ToString());
        // Click(0, 0, -0.5f) picked the origin cell's -z face, so start id 0 now carries normal
        // (0,0,-1).
        Assert.Equal("0@0,0,-1", Marks(At(0, 0, 0)));
        var b = At(3, 0, 0);
        // All four cells belong to the one block found by pivot (3,0,0), including (1,1,0), which
        // was built upward, and (3,0,0), which was added after the removal.
        Assert.Equal("1,0,0 1,1,0 2,0,0 3,0,0", Cells(b));
        var axis = b.GetComponentsInChildren<EditableAxis>().Single().GetSerializableAxis();
        // The expected axis is a translation toward (0,0,-1), the BackButton direction, with
        // distance 2 from "type DistanceField 2" and tweak 1 after the single ArrowTweakButton
        // press.
        Assert.Equal((Axis.MovementTypes.Translation, V(IntVec3.back), 2, 1),
            (axis.movementType, V(axis.directionVector), axis.translationDistance, axis.arrowTweak));
        Assert.True(b.IsRemovable);
        Assert.Equal("Fake", Editor.removableSwitchButton.GetComponentInChildren<Text>().text);
        var c = At(1, 2, 0);
        Assert.True(c.IsCheckpoint);
        Assert.Equal("1@0,1,0", Marks(c));

        // The same translation direction again cycles its handles from Both to A, to B, then to no axis.
        var handles = Enumerable.Range(0, 3).Select(_ =>
        {
            Play.Lines("press BackButton");
            // Concatenates the HandleVisibility of every axis on the block; once no axis is left
            // the join is empty, which is the third expected entry.
            return string.Join("", b.GetComponentsInChildren<EditableAxis>().Select(a => a.HandleVisibility));
        }).ToList();
        // The ToList above pressed BackButton three times, once each and in order, before this
        // comparison; a lazy query would press again each time it was enumerated.
        Assert.Equal(new[] { "HandleA", "HandleB", "" }, handles);
    });

    /// <summary>Runs each step's lines, then its refused line: the error is logged and the layout stays as it was.</summary>
    static void Refused(params (string[] lines, string refused, string error)[] steps)
    {
        foreach (var (lines, refused, error) in steps)
        {
            Play.Lines(lines);
            // Layout and the log length are captured after the setup lines and just before the
            // refused one, so only that line is judged.
            var (before, logged) = (Layout(), Play.Log.ToString().Length);
            Play.Lines(refused);
            // Layout covers the pivots, cells, marks and axes of every block, sorted, so a change
            // to any block fails here.
            Assert.Equal(before, Layout());
            // Only the log written from the refused line onward is searched, so the same error
            // logged by an earlier step cannot satisfy the check.
            Assert.Contains("Error: " + error, Play.Log.ToString()[logged..]);
        }
    }

    [Fact]
    public void E2_RefusedRequestsAreLoggedAndChangeNothing() => Fresh.Run(() =>
    {
        Play.Editor();
        // An empty setup list, for steps that send only their refused line.
        string[] none = { };
        // The steps share one scene and run in order, each starting from what the earlier ones
        // left; for example, the third step's CheckpointModeButton is still in force for the
        // fourth step's DownButton.
        Refused((none, "press UpButton", "You can't place block on top of checkpoint!"),
            (none, "press RemoveCellButton", "You can't delete start point!"),
            (new[] { "press CheckpointModeButton" }, "press UpButton", "You cannot overwrite start point with checkpoint!"),
            (none, "press DownButton", "Checkpoint can only be placed on one of visible planes!"),
            (new[] { "press RotationAxisModeButton" }, "press UpButton", "You can't add rotation axis to checkpoints!"),
            (new[] { "press CellModeButton" }, "press RightButton", "You can't add more cells to checkpoints!"),
            (new[] { "press BlockModeButton", "press RightButton" }, "press LeftButton", "This spot is already occupied by another cell!"),
            (none, "press ArrowTweakButton", "No axes present on this block."),
            (new[] { "press StartPointModeButton" }, "press UpButton", "There can only be one start point!"),
            (new[] { Click(0, 0, -0.5f) }, "press RightButton", "This cell is already occupied!"),
            (new[] { Click(1, 0.5f, 0), "press CellModeButton", "press RightButton", "press CheckpointModeButton" }, "press UpButton", "Only single-cell blocks can be set as checkpoints!"),
            (new[] { "press RemoveCellButton", "press RemoveCellButton" }, "press UpButton", "No cell selected!"));
        Assert.Single(Object.FindObjectsOfType<EditableBlock>());

        // The refused checkpoint left its id free; a block whose only checkpoint is toggled off is a plain block again.
        Play.Lines(Click(0, 0, -0.5f), "press BlockModeButton", "press RightButton", "press CheckpointModeButton", "press UpButton");
        Assert.Equal("1@0,1,0", Marks(At(1, 0, 0)));
        // A second UpButton on the same face turns the checkpoint off, so the block then accepts a
        // new cell, which checkpoints refuse in the sixth step above.
        Play.Lines("press UpButton", "press CellModeButton", "press RightButton");
        Assert.Equal("1,0,0 2,0,0", Cells(At(1, 0, 0)));

        // With its old face built over too, a start-point move toward an occupied cell keeps the start point, and the next arrow moves it.
        Refused((new[] { "press BlockModeButton", Click(1, 0.5f, 0), "press UpButton", "press BlockModeButton", "press LeftButton",
            Click(0, 0, -0.5f), "press StartPointModeButton" }, "press RightButton", "This cell is already occupied!"));
        // The refused RightButton left the start-point mode and the selection in place, so
        // BackButton now moves the start point to the (0,0,-1) face.
        Play.Lines("press BackButton");
        Assert.Equal("0@0,0,-1", Marks(At(0, 0, 0)));
    });

    [Fact]
    public void E2_CheckpointIdsAreSingleBitsLowestFreeFirstAtMostTen() => Fresh.Run(() =>
    {
        Play.Editor();
        // A column of single-cell blocks under the start block, two checkpoints each (right, back): 12 asked, 10 given.
        var column = Enumerable.Range(0, 5).SelectMany(i => new[] { "press BlockModeButton", "press DownButton", "press CheckpointModeButton", "press RightButton", "press BackButton" });
        Play.Lines(new[] { "press CheckpointModeButton", "press RightButton", "press BackButton" }.Concat(column).ToArray());
        // The ids are single bits given in order: 1 and 2 on the start block, then 4 and 8, 16 and
        // 32, 64 and 128, and 256 and 512 on the blocks down to y -4. The tenth id is 512, so the
        // block at y -5 gets none.
        Assert.Equal("256@1,0,0 512@0,0,-1", Marks(At(0, -4, 0)));
        Assert.Equal("", Marks(At(0, -5, 0)));
        Assert.Contains("Error: Too many checkpoints!", Play.Log.ToString());

        // Toggling a checkpoint off frees its id for the next one.
        Play.Lines(Click(0.5f, -1, 0), "press BackButton", Click(0.5f, -5, 0), "press RightButton");
        // Click(0.5f, -1, 0) picked the right face of (0,-1,0), and BackButton turned off its back
        // mark, id 8. The next checkpoint, on the right face of (0,-5,0), reuses 8 as the lowest
        // free bit.
        Assert.Equal("4@1,0,0", Marks(At(0, -1, 0)));
        Assert.Equal("8@1,0,0", Marks(At(0, -5, 0)));
    });

    [Fact]
    public void E3_ShuffleSortsDepthMovesBlocksAndBuildingRestores() => Fresh.Run(() =>
    {
        Play.Editor();
        // A lone start block is not a valid path, so StageButton only logs the error.
        Play.Lines("press StageButton");
        Assert.Equal(LevelEditorManager.LevelEditorStage.BlockEdit, Editor.EditorStage);
        Assert.Contains("Error: You must create a valid path first!", Play.Log.ToString());

        BuildBridge();
        Play.Lines("press StageButton");
        Assert.Equal(LevelEditorManager.LevelEditorStage.BlockShuffle, Editor.EditorStage);
        Assert.True(Editor.shufflePanel.activeSelf && Editor.colorPickerPanel.activeSelf && !Editor.hexControls.activeSelf);
        Assert.True(Editor.saveButton.interactable);
        // Each touching block two steps nearer the camera than the one before it: same picture, drawn in front.
        var (s, b, c) = (At(0, 0, 0), At(3, 2, -2), At(7, 4, -4));
        Assert.Equal((0, 2, 4), (s.depthOffset, b.depthOffset, c.depthOffset));

        // A tap on B's top face at its shuffled place turns B 90 degrees about y; the last
        // argument of the next assertion is the number of decimal places compared.
        Play.Lines(Click(3, 2.5f, -2));
        Assert.Equal(90f, b.transform.eulerAngles.y, 2);
        Play.Lines("press TowardsCameraButton", "press TowardsCameraButton", "press AwayFromCameraButton");
        // Two steps toward the camera and one away take B's depth from 2 to 3, so its pivot is
        // (1,0,0) + 3 × (1,1,-1) = (4,3,-3), compared exactly.
        Assert.Equal((3, new Vector3(4, 3, -3)), (b.depthOffset, b.transform.position));
        Play.Lines("press AutoShuffleButton");
        Assert.Equal(270f, b.transform.eulerAngles.y, 2);

        Play.Lines("press StageButton");
        Assert.Equal(LevelEditorManager.LevelEditorStage.BlockEdit, Editor.EditorStage);
        // Back in BlockEdit the shuffle is undone: B has depth 0, its pivot is back at (1,0,0) and
        // its turn is cleared, and C is back at (3,0,0).
        Assert.Equal((0, Vector3.right, Quaternion.identity), (b.depthOffset, b.transform.position, b.transform.rotation));
        Assert.Equal(new Vector3(3, 0, 0), c.transform.position);
        Assert.False(Editor.shufflePanel.activeSelf);
    });

    [Fact]
    public void E3_ShuffleNeedsEveryCheckpointJoinedToTheStart() => Fresh.Run(() =>
    {
        Play.Editor();
        BuildBridge();
        // Removing B's cell at (1,0,0) leaves x = 1 empty between S and the rest of the bridge, so
        // StageButton is refused.
        Play.Lines(Click(1, 0.5f, 0), "press RemoveCellButton", "press StageButton");
        Assert.Equal(LevelEditorManager.LevelEditorStage.BlockEdit, Editor.EditorStage);
        Assert.Contains("Error: You must create a valid path first!", Play.Log.ToString());

        // A new cell added to the left fills x = 1 again, and StageButton now succeeds.
        Play.Lines("press CellModeButton", "press LeftButton", "press StageButton");
        Assert.Equal(LevelEditorManager.LevelEditorStage.BlockShuffle, Editor.EditorStage);
    });

    [Theory]
    [InlineData("RightButton", 2)]
    [InlineData("LeftButton", -2)]
    public void E3_DepthSortPutsATouchingBlockInFrontOrBehind(string side, int offset) => Fresh.Run(() =>
    {
        Play.Editor();
        Play.Lines("press " + side, "press CheckpointModeButton", "press UpButton", "press StageButton");
        Assert.Equal(LevelEditorManager.LevelEditorStage.BlockShuffle, Editor.EditorStage);
        // Only the side of the added block differs between the two cases, and it decides the sign:
        // +2 for the right side, -2 for the left.
        Assert.Equal(offset, Object.FindObjectsOfType<EditableBlock>().Single(b => b.IsCheckpoint).depthOffset);
    });

    [Fact]
    public void E4_ColoursAndBackgroundReachMaterialsAndTheSavedLevel() => Fresh.Run(() =>
    {
        Play.Editor();
        Play.Lines("press RightButton", "press CheckpointModeButton", "press UpButton", "press StageButton",
            "press TopColorButton", "color 1 0 0", "press BlockColorButton", "color 0 1 0", "slide AlphaSlider 0.5",
            "press ShadowColorButton", "color 0 0 1 0.2", "slide TopGradientSlider 0.8", "slide LightStrengthSlider 0.7",
            "press HexBackgroundButton");

        var background = Object.FindObjectOfType<Background>();
        // The static and the animated material each receive every change.
        foreach (var material in new[] { background.StaticMaterial, background.AnimatedMaterial })
        {
            Assert.Equal(Color.red, material.GetColor("_GradTop"));
            Assert.Equal(0.5f, material.GetFloat("_GradTopSize"));
            Assert.Equal(0.7f, material.GetFloat("_LightStrength"));
        }
        Assert.Equal(new Color(0f, 1f, 0f, 0.5f), LevelEditorManager.EditorBlockMaterial.color);
        // The alpha comes from the slider (at the shadow colour's own alpha), not from the picker.
        Assert.Equal(new Color(0f, 0f, 1f), LevelEditorManager.EditorBlockMaterial.GetColor("_ShadowColor"));
        Assert.Equal("255", Editor.iAlpha.text);
        Assert.Equal(new Color(0f, 1f, 0f, 0.4f), Editor.bColorShadow.color);
        Assert.True(background.transform.Find("BlocksBackground").gameObject.activeSelf);
        Assert.False(background.transform.Find("FlatBackground").gameObject.activeSelf);
        // The block background draws with the animated copy, the flat one with the static copy.
        Assert.Same(background.AnimatedMaterial, background.transform.Find("BlocksBackground").GetComponent<Renderer>().sharedMaterial);
        Assert.Same(background.StaticMaterial, background.transform.Find("FlatBackground").GetComponent<Renderer>().sharedMaterial);

        Play.Lines("type SaveIdField colours", "press SaveButton");
        var level = Editor.levelConfig.levels.Last();
        // The saved entry carries the hex background, the red top colour and the slider values 0.8
        // and 0.7 from the command list.
        Assert.Equal(("colours", Background.BackgroundType.Hex, Color.red, 0.8f, 0.7f),
            (level.name, level.backgroundParameters.type, level.backgroundParameters.topColor, level.backgroundParameters.topGradientSize,
                level.backgroundParameters.lightStrength));
        Assert.Equal((new Color(0f, 1f, 0f, 0.5f), new Color(0f, 0f, 1f)), (level.blockColor, level.shadowTintColor));
    });

    [Fact]
    public void E5_SavedLoadedAndReplacedLevelIsWhatTheGameLoads()
    {
        var config = Path.Combine(AppContext.BaseDirectory, "Resources", "levelConfig.json");
        // The test writes to this file, so its text is kept here and written back in finally, even
        // when an assertion fails.
        var original = File.ReadAllText(config);
        try
        {
            Fresh.Run(() =>
            {
                Play.Editor();
                var levels = Editor.levelConfig.levels;
                // The names and the count are read before any change, so the new and replaced
                // levels can be found later.
                var (first, count) = (levels[0].name, levels.Count);
                var seventh = levels[6].name;
                BuildBridge();
                // Two taps on B's shuffled top face, at 90 degrees each, leave it turned 180; both
                // the loaded scene and the game check this.
                Play.Lines("press StageButton", Click(3, 2.5f, -2), Click(3, 2.5f, -2),
                    "type SaveIdField E5 level", "type PlaceAfterField " + seventh, "press SaveButton");
                // Placing after the seventh level (index 6) puts the new level at index 7 and
                // grows the list by one.
                Assert.Equal((count + 1, "E5 level"), (levels.Count, levels[7].name));
                Assert.Single(Object.FindObjectsOfType<EditableBlock>());

                Play.Lines("press LoadButton");
                Assert.Equal(LevelEditorManager.LevelEditorStage.BlockShuffle, Editor.EditorStage);
                Assert.Equal(3, Object.FindObjectsOfType<EditableBlock>().Length);
                Assert.Single(Object.FindObjectsOfType<EditableBlock>(), b => Math.Abs(b.transform.eulerAngles.y - 180f) < 0.01f);

                // The entry named first is overwritten with the loaded scene: the count stays
                // count + 1, and index 0 keeps its name but now holds three blocks.
                Play.Lines("type SaveIdField " + first, "press ReplaceButton");
                Assert.Equal((count + 1, first, 3), (levels.Count, levels[0].name, levels[0].blocks.Count));
                EditorScene.Generate(); // the example's end of the editor session
            });
            Fresh.Run(() =>
            {
                Play.Game();
                Assert.Equal(0, LevelManager.Instance.CurrentLevelId);
                Assert.Equal("E5 level", Core.Config.GetDeserializedContainer<LevelConfigNode>("levelConfig").levels[7].name);
                Assert.Equal(3, Object.FindObjectsOfType<Block>().Length);
                Assert.Single(Object.FindObjectsOfType<Block>(), b => Math.Abs(b.transform.localEulerAngles.y - 180f) < 0.01f);

                // The saved path is the one the game finds once solved: the hint draws it, the level-select tile shows it.
                DataManager.SetInt(DataManager.DataKey.TutorialsPassed, 327);
                Play.Load(7);
                // The expected paths come from the level data, each written as a space-joined list
                // of points; Found gives the pathfinder's current paths in the same form.
                var paths = LevelManager.Instance.CurrentLevel.paths.Select(p => string.Join(" ", p.points)).ToList();
                System.Collections.Generic.List<string> Found() => Pathfinder.Instance.Paths.Select(p => string.Join(" ", p.Select(c => c.position))).ToList();
                GameManager.Instance.AddHintPowerups(1);
                Play.Lines("press HintButton");
                Assert.True(Object.FindObjectOfType<HintRenderer>().GetComponent<MeshFilter>().sharedMesh.vertexCount > 0);
                Pathfinder.IsPathValid(false);
                // Before solving, the pathfinder's paths differ from the saved ones; after
                // Play.Solve they must match exactly.
                Assert.NotEqual(paths, Found());
                Play.Solve();
                Assert.Equal(paths, Found());
                Play.Lines("wait 3", "press MenuButton");
                Assert.True(GameObject.Find("PathRenderer").GetComponent<MeshFilter>().sharedMesh.vertexCount > 0);
            });
        }
        finally
        {
            File.WriteAllText(config, original);
        }
    }

    [Fact]
    public void E5_PlaceAfterPutsTheLevelRightAfterTheNamedOne() => Fresh.Run(() =>
    {
        Play.Editor();
        var levels = Editor.levelConfig.levels;
        var (first, penultimate, last) = (levels[0].name, levels[^2].name, levels[^1].name);
        // Each pass builds a minimal valid level, shuffles it and saves it after the named level;
        // the third name matches no level.
        foreach (var (after, name) in new[] { (first, "after first"), (penultimate, "after penultimate"), ("no such level", "at the end") })
            Play.Lines("press RightButton", "press CheckpointModeButton", "press UpButton", "press StageButton",
                "type SaveIdField " + name, "type PlaceAfterField " + after, "press SaveButton");
        Assert.Equal((first, "after first"), (levels[0].name, levels[1].name));
        // Inserting after the penultimate level keeps the old last level behind the new one, and
        // the unmatched name appends. The end therefore reads penultimate, after penultimate,
        // last, at the end, and the insert near the front does not shift indexes counted from the
        // end.
        Assert.Equal((penultimate, "after penultimate", last, "at the end"), (levels[^4].name, levels[^3].name, levels[^2].name, levels[^1].name));
        Assert.Contains("Warning: There is no leve with name no such level - adding level at the end instead", Play.Log.ToString());
    });

    [Fact]
    public void E5_RefusedSaveReplaceAndLoadAreLoggedAndLeaveTheConfig() => Fresh.Run(() =>
    {
        Play.Editor();
        var levels = Editor.levelConfig.levels;
        var names = string.Join("|", levels.Select(l => l.name));
        Play.Lines("press RightButton", "press CheckpointModeButton", "press UpButton", "press StageButton");
        // Three refusals in a row: saving under a name already taken, then replacing and loading a
        // name no level has.
        Play.Lines("type SaveIdField " + levels[0].name, "press SaveButton", "type SaveIdField no such level", "press ReplaceButton", "press LoadButton");
        foreach (var error in new[] { "Level with this name already exists!", "There is no level with this ID!", "There is no level with this name!" })
            Assert.Contains("Error: " + error, Play.Log.ToString());
        Assert.Equal(LevelEditorManager.LevelEditorStage.BlockShuffle, Editor.EditorStage);
        // The names, joined in order, are unchanged: nothing was added, replaced or moved.
        Assert.Equal(names, string.Join("|", levels.Select(l => l.name)));
    });

    [Fact]
    public void E6_RightDragPansWheelZoomsMiddleClickResets() => Fresh.Run(() =>
    {
        Play.Editor();
        var camera = Camera.main;
        var home = camera.transform.position;
        // A right-drag from (500,500) to (600,700), which is right and up on screen.
        Play.Lines("rdrag 500 500 600 700");
        // The camera slides in its own plane against the drag, so the picture follows the mouse.
        var pan = camera.transform.InverseTransformDirection(camera.transform.position - home);
        Assert.True(pan.x < 0f && pan.y < 0f && Math.Abs(pan.z) < 1e-3f, pan.ToString());
        // Each scroll step changes orthographicSize by 1: -1, -1, +1 takes it 10 → 11 → 12 → 11.
        Play.Lines("scroll -1", "scroll -1", "scroll 1");
        Assert.Equal(11f, camera.orthographicSize);
        Play.Lines("scroll 1", "scroll 1");
        // Two +1 steps from 11 reach 10 and stay there, so zooming in stops at 10.
        Assert.Equal(10f, camera.orthographicSize);
        Play.Lines("scroll -1", "mclick");
        // Scroll -1 went to 11; the middle click restores both size and position, and the position
        // is compared exactly.
        Assert.Equal((10f, home), (camera.orthographicSize, camera.transform.position));
    });
}
