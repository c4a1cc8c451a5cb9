using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using UnityEngine;

/// <summary>
/// Runtime block of a level: cells, checkpoint markers and movement axes built around the pivot,
/// then turned and shifted into the shuffled start pose.
/// </summary>
public class Block : MonoBehaviour {

    public bool IsRemovable { get; private set; }

    /// <summary>
    /// Checkpoints of this block with their cell in level space; the start point has ID = 0.
    /// </summary>
    public List<Checkpoint> Checkpoints { get; private set; }

    public bool HasCheckpoint {
        get { return Checkpoints.Count > 0; }
    }

    /// <summary>
    /// Euler angles of the block relative to the block parent, snapped to whole degrees.
    /// </summary>
    public IntVec3 CurrentRotation {
        get { return new IntVec3(transform.localEulerAngles); }
    }

    private IntVec3 pivot;

    /// <summary>
    /// Cell positions relative to the pivot in the solved pose, in the saved order.
    /// </summary>
    private List<IntVec3> localCells;

    private List<Transform> cells;
    private List<Axis> axes;
    private List<GameObject> checkpointMarkers;

    /// <summary>
    /// Utility list used for sampling axes.
    /// </summary>
    private List<Vector3> utilityList;

    public static Block Initialize(SerializableBlock serializableBlock) {
        var blockObj = new GameObject("Block");
        blockObj.transform.parent = LevelManager.BlockParent.transform;
        blockObj.transform.ResetTransform();
        blockObj.transform.position = serializableBlock.pivot;

        var block = blockObj.AddComponent<Block>();
        block.pivot = serializableBlock.pivot;
        block.IsRemovable = serializableBlock.isRemovable;
        block.localCells = new List<IntVec3>(serializableBlock.cells);
        block.cells = new List<Transform>();
        block.axes = new List<Axis>();
        block.checkpointMarkers = new List<GameObject>();
        block.utilityList = new List<Vector3>();
        block.Checkpoints = new List<Checkpoint>();

        var cellsParent = new GameObject("Cells").transform;
        cellsParent.parent = blockObj.transform;
        cellsParent.ResetTransform();
        int blocksLayer = LayerMask.NameToLayer("Blocks");
        foreach (IntVec3 cell in serializableBlock.cells) {
            var cellObj = Instantiate(LevelManager.Instance.cubePrefab);
            cellObj.name = "Cell";
            cellObj.layer = blocksLayer;
            cellObj.transform.parent = cellsParent;
            cellObj.transform.ResetTransform();
            cellObj.transform.localPosition = cell;
            cellObj.GetComponent<MeshRenderer>().sharedMaterial = LevelManager.BlockMaterial;
            if (cellObj.GetComponent<BoxCollider>() == null) cellObj.AddComponent<BoxCollider>();
            block.cells.Add(cellObj.transform);
        }

        // Markers are built at the pivot like the cells and are carried into the start pose with
        // the block. A checkpoint lies on the pivot cell, so its cell is where the pivot starts.
        foreach (Checkpoint checkpoint in serializableBlock.checkpoints) {
            block.Checkpoints.Add(new Checkpoint {
                position = serializableBlock.pivot + serializableBlock.startPositionOffset,
                normal = checkpoint.normal,
                id = checkpoint.id
            });
            if (checkpoint.id == 0) {
                var startPoint = Instantiate(LevelManager.Instance.startPointPrefab, blockObj.transform);
                startPoint.transform.localPosition = (Vector3) checkpoint.normal * 0.8f;
                continue;
            }
            // Same marker as in the editor: a 0.6 cube 0.8 out along the normal, resting on the face.
            var marker = Instantiate(LevelManager.Instance.cubePrefab);
            marker.name = "Checkpoint";
            marker.transform.parent = blockObj.transform;
            marker.transform.ResetTransform();
            marker.transform.localPosition = (Vector3) checkpoint.normal * 0.8f;
            marker.transform.localScale = Vector3.one * 0.6f;
            marker.transform.localRotation = Quaternion.FromToRotation(Vector3.up, checkpoint.normal);
            marker.GetComponent<MeshRenderer>().sharedMaterial = LevelManager.BlockMaterial;
            block.checkpointMarkers.Add(marker);
        }

        // A block saved away from its pivot sits at the far end of its slide, so its axes start
        // moved and the first slide goes back.
        bool moved = serializableBlock.startPositionOffset != IntVec3.zero;
        foreach (SerializableAxis serializableAxis in serializableBlock.axes) {
            var axis = new Axis(block, serializableAxis, moved);
            axis.CreateHandle();
            block.axes.Add(axis);
        }

        // Handles are made in the unrotated pose, since rotation handles are oriented in world
        // space when created.
        blockObj.transform.localRotation = serializableBlock.startRotation;
        blockObj.transform.position += serializableBlock.startPositionOffset;
        return block;
    }

    public List<Axis> GetAxes() {
        return axes;
    }

    public void UpdatePathfinder() {
        for (int i = 0; i < cells.Count; i++) {
            Pathfinder.MarkCell(new IntVec3(cells[i].position), this);
        }
    }

    /// <summary>
    /// The cells where the block is now, relative to the block parent, sorted by x, then y, then z
    /// (the order of LastLevelManager's target cells), so a pose covering the same cells matches
    /// whichever way the block was turned to reach it.
    /// </summary>
    public void GetCellPositions(ref List<IntVec3> positions) {
        positions.Clear();
        for (int i = 0; i < localCells.Count; i++) {
            positions.Add(new IntVec3(transform.localPosition + transform.localRotation * localCells[i]));
        }
        positions.Sort(CompareCells);
    }

    /// <summary>
    /// The cells of the solved pose (at the pivot, unrotated) in the same frame and order as
    /// GetCellPositions.
    /// </summary>
    public void GetValidCellPositions(ref List<IntVec3> positions) {
        positions.Clear();
        for (int i = 0; i < localCells.Count; i++) {
            positions.Add(pivot + localCells[i]);
        }
        positions.Sort(CompareCells);
    }

    private static int CompareCells(IntVec3 a, IntVec3 b) {
        return a.x != b.x ? a.x.CompareTo(b.x) : a.y != b.y ? a.y.CompareTo(b.y) : a.z.CompareTo(b.z);
    }

    /// <summary>
    /// Handle points half a cell beyond each end of every run of cells on the axis line through
    /// the pivot, ordered along the camera-facing direction of the axis, so each run gives a
    /// back-facing point and then a front-facing one. Example: cells at x=0,1,3 give -0.5, 1.5,
    /// 2.5 and 3.5.
    /// </summary>
    public List<Vector3> SampleAxis(IntVec3 direction) {
        if (direction.sqrMagnitude != 1) {
            throw new InvalidEnumArgumentException("Direction vector is not valid!");
        }
        utilityList.Clear();
        IntVec3 facing = Utils.FacesBack(direction) ? -direction : direction;
        int axis = facing.x != 0 ? 0 : facing.y != 0 ? 1 : 2;
        int sign = facing[axis];
        List<int> samples = localCells.Where(c => c[axis] * c[axis] == c.sqrMagnitude)
            .Select(c => c[axis] * sign).OrderBy(v => v).ToList();

        for (int i = 0; i < samples.Count; i++) {
            if (i == 0 || samples[i] - samples[i - 1] > 1) {
                utilityList.Add((Vector3) facing * (samples[i] - 0.5f));
            }
            if (i == samples.Count - 1 || samples[i + 1] - samples[i] > 1) {
                utilityList.Add((Vector3) facing * (samples[i] + 0.5f));
            }
        }
        return utilityList;
    }

    /// <summary>
    /// Bounds of the cell centres after rotating them by <paramref name="rotation" />.
    /// </summary>
    public Bounds GetCameraSpaceBounds(Quaternion rotation) {
        Vector3 min = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
        Vector3 max = new Vector3(float.MinValue, float.MinValue, float.MinValue);
        foreach (Transform cell in cells) {
            Vector3 p = rotation * cell.position;
            min = Vector3.Min(min, p);
            max = Vector3.Max(max, p);
        }
        return new Bounds((min + max) / 2, max - min);
    }

    /// <summary>
    /// Leaves a copy of every cell in the path renderer for the explode effect and removes the
    /// block.
    /// </summary>
    public void PrepareToExplode(PathRenderer pathRenderer) {
        foreach (Transform cell in cells) {
            pathRenderer.AppendPersistentBox(cell.position, Vector3.one);
        }
        Destroy(gameObject);
    }

    public void HideEndPoint() {
        foreach (GameObject marker in checkpointMarkers) {
            marker.SetActive(false);
        }
    }

    /// <summary>
    /// Moves the block toward the camera by (1, 1, -1) per unit, which changes draw depth only;
    /// the negative value undoes it.
    /// </summary>
    public void LastLevelPositionFix(int depthFix) {
        transform.position += new IntVec3(1, 1, -1) * depthFix;
    }
}
