/*
 * Runs the scripted final level. Initialize hides the last block's end point, swings all blocks
 * -90 degrees about a vertical line through (-1,0,1), shifts each block by a depth value, and
 * drops in a tall extra block. After more than 40 completed moves it locks input, replays a solver
 * result one axis move at a time, rotates everything back by 90 degrees while undoing the shifts,
 * and then unlocks input. StartFinalCutscene draws every pathfinder path as growing boxes in
 * parallel coroutines and loads level 0 once all of them have finished.
 */
using System.Collections;
using System.Collections.Generic;
using Valtanix.Audio;
using UnityEngine;

public class LastLevelManager : MonoBehaviour {
    /// <summary>
    /// Indexed by block order, so the level may have at most 17 blocks. Twice the running sum gives
    /// each block's depth value: the first three entries 0, -1, 1 give 0, -2, 0.
    /// </summary>
    private readonly int[] sortingSteps = { 0, -1, 1, 1, 1, 1, -1, 1, -1, -1, 1, 1, 1, 1, 1, 1, 1 };

    /// <summary>
    /// Seventeen groups of cell coordinates, the same count as sortingSteps; the whole array is
    /// handed to Solver.SolveLevel.
    /// </summary>
    private readonly IntVec3[][] validCells = {
        new IntVec3[] {new IntVec3(-2, -10, 1)},
        new IntVec3[] {new IntVec3(-5, -12, 5), new IntVec3(-4, -12, 4), new IntVec3(-4, -12, 5)},
        new IntVec3[] {new IntVec3(-4, -9, 3), new IntVec3(-4, -8, 3)},
        new IntVec3[] {new IntVec3(-2, -5, 1), new IntVec3(-2, -4, 1), new IntVec3(-2, -3, -1), new IntVec3(-2, -3, 0), new IntVec3(-2, -3, 1)},
        new IntVec3[] {new IntVec3(3, 1, -2), new IntVec3(4, 1, -2), new IntVec3(5, 1, -2)},
        new IntVec3[] {new IntVec3(8, 3, -4), new IntVec3(9, 3, -5), new IntVec3(9, 3, -4)},
        new IntVec3[] {new IntVec3(8, 3, -2), new IntVec3(8, 4, -2), new IntVec3(8, 5, -2)},
        new IntVec3[] {new IntVec3(6, 8, -5), new IntVec3(7, 8, -5), new IntVec3(8, 7, -5), new IntVec3(8, 8, -5)},
        new IntVec3[] {new IntVec3(4, 6, -2), new IntVec3(4, 6, -1), new IntVec3(4, 6, 0)},
        new IntVec3[] {new IntVec3(0, 4, 4), new IntVec3(1, 4, 4), new IntVec3(2, 4, 3), new IntVec3(2, 4, 4)},
        new IntVec3[] {new IntVec3(2, 7, 2), new IntVec3(2, 8, 2), new IntVec3(2, 9, 2)},
        new IntVec3[] {new IntVec3(4, 11, -3), new IntVec3(4, 11, -2), new IntVec3(4, 11, -1)},
        new IntVec3[] {new IntVec3(6, 12, -7), new IntVec3(7, 12, -8), new IntVec3(7, 12, -7)},
        new IntVec3[] {new IntVec3(8, 13, -12), new IntVec3(8, 14, -12), new IntVec3(8, 15, -12)},
        new IntVec3[] {new IntVec3(10, 19, -13), new IntVec3(10, 20, -13), new IntVec3(10, 21, -13), new IntVec3(10, 21, -12), new IntVec3(10, 21, -11)},
        new IntVec3[] {new IntVec3(12, 24, -13)},
        new IntVec3[] {new IntVec3(14, 27, -15)}
    };

    private List<Block> blocks;

    private Block fakeBlock;

    /// <summary>
    /// Makes Deinitialize run once per Initialize, so the event is subscribed and unsubscribed in
    /// pairs.
    /// </summary>
    private bool initialized;

    /// <summary>
    /// Counts OnMoveCompleted events; it is reset to -500 when the sequence starts, so another 541
    /// moves would be needed to trigger it again.
    /// </summary>
    private int movesDone;

    private PathRenderer pathRenderer;

    /// <summary>
    /// Number of AnimateSubPath coroutines still running; AnimatePath waits for it to reach zero.
    /// </summary>
    private int subPathControlVal;

    public void Initialize(List<Block> levelBlocks) {
        // A repeated Initialize first destroys the previous extra block and drops the earlier
        // subscription.
        if (initialized) Deinitialize();

        initialized = true;
        blocks = levelBlocks;
        movesDone = 0;

        blocks[blocks.Count - 1].HideEndPoint();
        InitialRotate();

        AddFakeBlock();

        GameManager.Instance.OnMoveCompleted += HandleOnMoveCompleted;
    }

    public void StartFinalCutscene(PathRenderer mainPathRenderer) {
        pathRenderer = mainPathRenderer;
        StartCoroutine(AnimatePath());
    }

    public void Deinitialize() {
        if (!initialized) return;

        initialized = false;

        if (fakeBlock != null) Destroy(fakeBlock.gameObject);

        var background = LevelManager.Instance.GetBackground();
        if (background != null) background.ResetAfterLastLevel();

        GameManager.Instance.OnMoveCompleted -= HandleOnMoveCompleted;
    }

    private void OnDestroy() {
        Deinitialize();
    }

    private void HandleOnMoveCompleted() {
        movesDone++;
        // The 41st completed move is the first one to get past this check.
        if (movesDone <= 40) return;

        movesDone = -500;
        StartCoroutine(FinalSequence());
    }

    private void InitialRotate() {
        foreach (var block in blocks)
            block.transform.RotateAround(new Vector3(-1f, 0f, 1f), Vector3.up, -90f);

        // RotateCoroutine later passes the negation of these same running sums, which is how the
        // shifts are undone.
        var depthFix = 0;
        for (var i = 0; i < blocks.Count; i++) {
            depthFix += 2 * sortingSteps[i];
            blocks[i].LastLevelPositionFix(depthFix);
        }
    }

    private void AddFakeBlock() {
        var cells = new List<IntVec3>();
        // Fifty cells stacked upward from pivot (14,28,-15), directly above the last validCells
        // group at (14,27,-15).
        for (var i = 0; i < 50; ++i) cells.Add(new IntVec3(0, i, 0));

        var fakeBlockData = new SerializableBlock {
            pivot = new IntVec3(14, 28, -15),
            cells = cells,
            axes = new List<SerializableAxis>(),
            checkpoints = new List<Checkpoint>()
        };

        fakeBlock = Block.Initialize(fakeBlockData);

        var finalPosition = fakeBlock.transform.position;
        // The block's resting position is saved before it is lifted 18 units, and it then eases
        // back down over one second.
        fakeBlock.transform.position += Vector3.up * 18;

        LeanTween.move(fakeBlock.gameObject, finalPosition, 1f).setEaseOutCubic();
    }

    private IEnumerator RotateCoroutine() {
        var depthFix = 0;
        for (var i = 0; i < blocks.Count; i++) {
            depthFix += 2 * sortingSteps[i];
            blocks[i].LastLevelPositionFix(-depthFix);
        }

        // With all 17 entries in use the steps sum to 8, so depthFix ends at 16 and the extra
        // block gets -16.
        fakeBlock.LastLevelPositionFix(-depthFix);

        Core.Audio.Play("endRotate");

        var oldVal = 0f;
        var duration = 3.7f;
        var ct = 0f;

        // Each frame applies only the change in the eased angle, so the total turn is exactly 90
        // degrees whatever the frame rate, because Clamp01 caps the final progress at 1.
        while (ct < duration) {
            ct += Time.deltaTime;
            var progress = Mathf.SmoothStep(0f, 1f, Mathf.Clamp01(ct / duration));
            var newVal = Mathf.Lerp(0f, 90f, progress);
            var step = newVal - oldVal;
            oldVal = newVal;

            foreach (var block in blocks)
                block.transform.RotateAround(new Vector3(-1f, 0f, 1f), Vector3.up, step);

            fakeBlock.transform.RotateAround(new Vector3(-1f, 0f, 1f), Vector3.up, step);

            yield return null;
        }
    }

    private IEnumerator FinalSequence() {
        // Input stays locked through the solve, the rotation and the background change.
        GameManager.LockInput();

        var wait = new WaitForSeconds(1f);
        yield return wait;
        yield return BruteforceSolve();
        yield return wait;

        yield return RotateCoroutine();
        LevelManager.Instance.GetBackground().PrepareForLastLevel();

        GameManager.TriggerPathfinderUpdate();
        GameManager.UnlockInput();
    }

    private IEnumerator BruteforceSolve() {
        // The result is a list per block of axes, and each move must finish before the next one
        // starts.
        var solution = Solver.SolveLevel(validCells);

        foreach (var blockSolution in solution) {
            foreach (var axis in blockSolution) {
                axis.DoMove();
                while (axis.IsMoving) yield return null;
            }
        }
    }

    private IEnumerator AnimatePath() {
        GameManager.LockInput();

        var paths = Pathfinder.Instance.Paths;
        var startPoint = FindObjectOfType<StartPoint>();

        yield return GameManager.Instance.ResetViewCoroutine();

        // The path animation waits until the start point reports that it has landed.
        startPoint.DoLand();

        while (!startPoint.HasLanded) yield return null;

        ICoreAudioSource pathSound = Core.Audio.FadeIn("pathDraw", 0.5f);

        // The counter is set before any sub-path starts, because a path with a single crumb
        // decrements it during StartCoroutine itself.
        subPathControlVal = paths.Count;

        var maxTime = 0f;

        for (var i = 0; i < paths.Count; ++i) {
            StartCoroutine(AnimateSubPath(paths[i]));
            // This is read after StartCoroutine has already run AnimateSubPath up to its first
            // yield, which added 10 to this crumb's stepTime, so maxTime includes those 10
            // seconds.
            var time = paths[i][paths[i].Count - 1].stepTime;
            if (time > maxTime)
                maxTime = time;
        }

        var ct = 0f;
        var audioInTime = 7f;

        while (subPathControlVal != 0) {
            // The fade starts once, seven seconds before maxTime: with maxTime 30 it begins at
            // about 23 seconds. Setting ct to -1 stops the fade from triggering again.
            if (ct > 0f && ct > maxTime - audioInTime) {
                ct = -1f;
                pathSound.FadeOut(5f);
            }
            else {
                ct += Time.deltaTime;
            }

            yield return null;
        }


        LevelManager.LoadLevel(0, false, false);

        yield return new WaitForSeconds(2f);

        LevelManager.Instance.gameEndEffect.BlendOut();

        pathRenderer.Hide();

        GameManager.UnlockInput();
    }

    private IEnumerator AnimateSubPath(List<PathBreadcrumb> path) {
        var baseScale = Vector3.one * 0.6f;
        var ct = 0f;

        // The final crumb is raised 50 units and delayed 10 seconds, so each path's last segment
        // climbs steeply upward.
        var lastCrumb = path[path.Count - 1];
        lastCrumb.position.y += 50f;
        lastCrumb.stepTime += 10f;
        path[path.Count - 1] = lastCrumb;

        for (var i = 0; i < path.Count - 1; ++i) {
            // When the last segment starts, the camera rises 50 units over 7 seconds, following
            // the raised crumb; every path runs this step.
            if (i == path.Count - 2) {
                LevelManager.Instance.gameEndEffect.BlendIn();
                var mainCamera = GameManager.Instance.MainCamera;
                LeanTween.moveY(mainCamera.gameObject, mainCamera.transform.position.y + 50f, 7f);
            }

            var pos0 = Utils.GetFlatCoords(path[i].position);
            var pos1 = Utils.GetFlatCoords(path[i + 1].position);

            pos0.z += 200f;
            pos1.z += 200f;

            var xAbs = Mathf.Abs(pos0.x - pos1.x);
            var yAbs = Mathf.Abs(pos0.y - pos1.y);

            // Chooses the axis the box stretches along: x when only x changes, y when only y
            // changes, z when both change. Example: (0,0) to (3,0) gives (1,0,0) with dist 3.
            var scaleMul = new Vector3(xAbs > 0.01f && yAbs < 0.01f ? 1 : 0, xAbs < 0.01f && yAbs > 0.01f ? 1 : 0, xAbs > 0.01f && yAbs > 0.01f ? 1 : 0);

            var dist = xAbs < 0.01f ? Mathf.Abs(pos0.y - pos1.y) : xAbs;

            pos0 = Utils.GetWorldCoords(pos0);
            // pos1 becomes the world midpoint, so a box moving toward it while growing to length
            // dist ends up covering the whole segment.
            pos1 = 0.5f * pos0 + 0.5f * Utils.GetWorldCoords(pos1);

            var startTime = path[i].stepTime;
            var endTime = path[i + 1].stepTime;
            var duration = endTime - startTime;

            // ct is not reset between segments, so each segment waits until the shared clock
            // reaches its start time.
            while (ct < endTime) {
                if (ct >= startTime) {
                    var progress = Mathf.Clamp01((ct - startTime) / duration);
                    var scale = dist * progress;

                    pathRenderer.AppendBox(Vector3.Lerp(pos0, pos1, progress), baseScale + scaleMul * scale);
                }

                ct += Time.deltaTime;
                yield return null;
            }

            // The fully grown box is kept after each segment, while the boxes added during growth
            // are the per-frame ones.
            pathRenderer.AppendPersistentBox(pos1, baseScale + scaleMul * dist);
        }

        subPathControlVal--;
    }
}
