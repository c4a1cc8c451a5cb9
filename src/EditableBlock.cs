/*
 * Models one editable block in the level editor as a hierarchy: a root object positioned at the
 * pivot, a "Cells" child holding one object per cell at integer local offsets, an optional "Axes"
 * child holding EditableAxis components, and "Checkpoint" marker children. The two static Create
 * methods build that hierarchy and must call Initialize before any list is touched.
 * Create(SerializableBlock) and GetSerializableBlock are inverses: the start rotation and start
 * offset are applied last on load and recovered on save as transform.position minus the pivot.
 * Most editing calls act on the selected cell chosen through SelectCell, and the axis methods move
 * the pivot onto that cell when it differs. LevelEditorManager supplies materials, prefabs,
 * cross-block collision checks and checkpoint id bookkeeping.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using System.ComponentModel;
using System.Linq;

public class EditableBlock : MonoBehaviour {

    /// <summary>
    /// Set only by SetStartPoint, and only after SetCheckpoint has accepted checkpoint id 0.
    /// </summary>
    public bool IsStartPoint { get; private set; }
    /// <summary>
    /// Recomputed by RebuildCheckpoints: true when any checkpoint has a non-zero id, so a block
    /// holding only the start point stays false.
    /// </summary>
    public bool IsCheckpoint { get; private set; }
    /// <summary>
    /// Flipped by ToggleRemovableStatus and restored from SerializableBlock; it picks between the
    /// green and red selection colors.
    /// </summary>
    public bool IsRemovable { get; private set; }

    /// <summary>
    /// Grid position of the block origin; cell local positions are offsets from it, and GetBounds,
    /// CollidesWith and SelectedCellWorldPosition add it directly instead of reading the transform.
    /// </summary>
    private IntVec3 pivot;
    
    /// <summary>
    /// Lists all static cells that form the block.
    /// </summary>
    private List<EditableCell> cells;

    /// <summary>
    /// Utility list used for sampling axes.
    /// </summary>
    private List<Vector3> utilityList;
    
    /// <summary>
    /// The currently selected cell.
    /// </summary>
    private EditableCell selectedCell;

    /// <summary>
    /// Use this list to store the runtime checkpoints.
    /// The start point has ID = 0.
    /// </summary>
    public List<Checkpoint> Checkpoints { get; private set; }

    public bool sorted = false;

    /// <summary>
    /// Copied from and back to SerializableBlock without being used anywhere else in this class.
    /// </summary>
    public int depthOffset = 0;

    /// <summary>
    /// Cycles through 0, 1 and -1 in ToggleArrowTweak, is handed to new translation axes, and is
    /// reset to 0 whenever existing axes are replaced.
    /// </summary>
    private int arrowTweak;
    
    /// <summary>
    /// Lets Initialize run only once, so a second call cannot replace lists that already hold
    /// cells.
    /// </summary>
    private bool initialized = false;

    /// <summary>
    /// A structure that holds data about a grid-space position of the editable cell.
    /// </summary>
    private class EditableCell {
        /// <summary>
        /// The cell's scene object; it is matched by reference in SelectCell and destroyed in
        /// RemoveCell.
        /// </summary>
        public readonly  GameObject gameObject;

        public EditableCell(GameObject gameObject) {
            this.gameObject = gameObject;
        }

        public IntVec3 LocalPosition {
            // Read back from the transform on every access, so the value always follows Pivot
            // shifts and AddCell placement.
            get { return new IntVec3(gameObject.transform.localPosition); }
            set { gameObject.transform.localPosition = value; }
        }

        public IntVec3 WorldPosition {
            // Uses the transform's world position, so unlike pivot plus LocalPosition it includes
            // the block's rotation and start offset.
            get { return new IntVec3(gameObject.transform.position); }
        }
        
        /// <summary>
        /// Colors the chosen cell; the private SelectCell calls this after SelectSoft so the
        /// stronger color wins on that cell.
        /// </summary>
        public void SelectHard(bool isBlockRemovable)
        {
            var cellRenderer = gameObject.GetComponent<MeshRenderer>();
            // The material is swapped in every editor stage, but the tint is applied only during
            // BlockEdit.
            cellRenderer.material = LevelEditorManager.SelectedBlockMaterial;
            if (LevelEditorManager.Instance.EditorStage == LevelEditorManager.LevelEditorStage.BlockEdit)
                cellRenderer.material.color = isBlockRemovable ? Colors.SelectedRemovableCell : Colors.SelectedCell;
        }

        public void SelectSoft(bool isBlockRemovable)
        {
            var cellRenderer = gameObject.GetComponent<MeshRenderer>();
            cellRenderer.material = LevelEditorManager.SelectedBlockMaterial;
            if (LevelEditorManager.Instance.EditorStage == LevelEditorManager.LevelEditorStage.BlockEdit)
                cellRenderer.material.color = isBlockRemovable ? Colors.SelectedRemovableBlock : Colors.SelectedBlock;
        }

        /// <summary>
        /// Swaps the material back without touching the color, since DeselectedBlockMaterial
        /// carries its own.
        /// </summary>
        public void Deselect() {
            gameObject.GetComponent<MeshRenderer>().material = LevelEditorManager.DeselectedBlockMaterial;
        }
    }

    /// <summary>
    /// Block colors tint every cell of a selected block, cell colors mark the single selected cell,
    /// and the removable variants are the red counterparts of the green ones.
    /// </summary>
    private static class Colors
    {
        public static readonly Color SelectedBlock = new Color(0.49f, 1.00f, 0.46f);
        public static readonly Color SelectedCell = new Color(0.00f, 0.94f, 0.45f);
        public static readonly Color SelectedRemovableBlock = new Color(1.00f, 0.41f, 0.41f);
        public static readonly Color SelectedRemovableCell = new Color(0.94f, 0.00f, 0.07f);
    }

    public IntVec3 Pivot {
        get { return pivot; }
        // Moving the pivot shifts every cell by old minus new, so an unrotated block keeps its
        // cells in place: from pivot (0,0,0) to (2,0,0) the offset is (-2,0,0), a cell at local
        // (2,0,0) becomes (0,0,0), and its world position stays (2,0,0).
        set {
            var offset = pivot - value;
            for (int i = 0; i < cells.Count; i++) {
                cells[i].LocalPosition += offset;
            }
            pivot = value;
            // The transform must follow the pivot; without this the shifted local offsets would
            // move the cells in the world.
            transform.position = pivot;
        }
    }

    public int CellCount {
        get { return cells.Count; }
    }

    /// <summary>
    /// Unlike the Pivot setter, the cells keep their local offsets here, so the whole block travels
    /// with the new position.
    /// </summary>
    public void MoveTo(IntVec3 position) {
        transform.position = position;
        pivot = new IntVec3(position);
    }

    /// <summary>
    /// Builds a fresh single-cell block whose only cell sits at local zero, so that cell coincides
    /// with the pivot.
    /// </summary>
    public static EditableBlock Create(IntVec3 worldPosition) {
        var blockObj = new GameObject("Block");
        var block = blockObj.AddComponent<EditableBlock>();
        block.Initialize();
        Utils.ResetTransform(blockObj.transform);
        blockObj.transform.position = worldPosition;
        block.pivot = worldPosition;
        var cells = new GameObject("Cells");
        cells.transform.SetParent(blockObj.transform);
        Utils.ResetTransform(cells.transform);
        var cellObj = Instantiate(LevelEditorManager.CellPrefab);
        cellObj.name = "Cell";
        cellObj.transform.SetParent(cells.transform);
        Utils.ResetTransform(cellObj.transform);
        MeshRenderer renderer = cellObj.GetComponent<MeshRenderer>();
        renderer.material = LevelEditorManager.EditorBlockMaterial;
        renderer.material = LevelEditorManager.DeselectedBlockMaterial;
        block.cells.Add(new EditableCell(cellObj));
        // Goes through LevelEditorManager so the new cell becomes the editor's current selection.
        LevelEditorManager.SelectCell(cellObj);
        return block;
    }

    /// <summary>
    /// Rebuilds a saved block in a fixed order: cells and axes in the unrotated frame at the saved
    /// pivot, then checkpoints, and only then the rotation and start offset, so every local value
    /// is read as it was saved.
    /// </summary>
    public static EditableBlock Create(SerializableBlock serializableBlock) {
        var blockObj = new GameObject("Block");
        var block = blockObj.AddComponent<EditableBlock>();
        block.Initialize();
        Utils.ResetTransform(blockObj.transform);
        blockObj.transform.position = serializableBlock.pivot;
        block.pivot = serializableBlock.pivot;
        var cells = new GameObject("Cells");
        cells.transform.SetParent(blockObj.transform);
        Utils.ResetTransform(cells.transform);
        foreach (IntVec3 cell in serializableBlock.cells) {
            var cellObj = Instantiate(LevelEditorManager.CellPrefab);
            cellObj.name = "Cell";
            cellObj.transform.SetParent(cells.transform);
            Utils.ResetTransform(cellObj.transform);
            cellObj.transform.localPosition = cell;
            MeshRenderer renderer = cellObj.GetComponent<MeshRenderer>();
            renderer.material = LevelEditorManager.EditorBlockMaterial;
            renderer.material = LevelEditorManager.DeselectedBlockMaterial;
            block.cells.Add(new EditableCell(cellObj));
        }
        block.depthOffset = serializableBlock.depthOffset;
        Transform axes = new GameObject("Axes").transform;
        axes.parent = blockObj.transform;
        Utils.ResetTransform(axes);
        foreach (SerializableAxis axis in serializableBlock.axes) {
            EditableAxis editableAxis = EditableAxis.Create(axes, axis);
            // A non-zero start offset means the block was saved away from its pivot, so every
            // restored axis is flagged as moved.
            if (serializableBlock.startPositionOffset != IntVec3.zero) editableAxis.SetMoved(true);
        }
        for (int i = 0; i < serializableBlock.checkpoints.Count; i++) {
            // Id 0 is the start point; other ids are registered with LevelEditorManager before the
            // checkpoint is rebuilt.
            if (serializableBlock.checkpoints[i].id == 0) {
                block.SetStartPoint(serializableBlock.checkpoints[i].normal);
            }
            else
            {
                LevelEditorManager.AddCheckpointId(serializableBlock.checkpoints[i].id);
                block.SetCheckpoint(serializableBlock.checkpoints[i].normal, serializableBlock.checkpoints[i].id);
            }
        }
        blockObj.transform.rotation = serializableBlock.startRotation;
        // Only the transform moves here; pivot keeps the saved value, which lets
        // GetSerializableBlock recover the same offset.
        blockObj.transform.position += serializableBlock.startPositionOffset;
        block.IsRemovable = serializableBlock.isRemovable;
        return block;
    }
    
    /// <summary>
    /// Both Create methods call this right after AddComponent, before any cell or checkpoint is
    /// added to these lists.
    /// </summary>
    private void Initialize()
    {
        if (initialized) return;
        initialized = true;

        cells = new List<EditableCell>();
        utilityList = new List<Vector3>();
        Checkpoints = new List<Checkpoint>();
    }

    /// <summary>
    /// Returns the result for the first pair of cells whose world positions are at grid distance 1:
    /// 1 when this block's cell has the greater Utils.GetFlatDepth, otherwise 0; -1 when no pair is
    /// adjacent.
    /// </summary>
    public int CompareVisualDistance(EditableBlock block) {
        foreach (EditableCell ourCell in cells) {
            foreach (EditableCell theirCell in block.cells) {
                IntVec3 ourPos = ourCell.WorldPosition;
                IntVec3 theirPos = theirCell.WorldPosition;
                if (IntVec3.GridDistance(ourPos, theirPos) != 1) continue;
                return Utils.GetFlatDepth(ourPos) > Utils.GetFlatDepth(theirPos) ? 1 : 0;
            }
        }
        return -1;
    }

    /// <summary>
    /// Spans cell centers computed as pivot plus local offset, ignoring rotation and start offset:
    /// cells at local (0,0,0) and (1,0,0) with pivot (3,0,0) give min (3,0,0), max (4,0,0) and
    /// center (3.5,0,0).
    /// </summary>
    public Bounds GetBounds() {
        var bounds = new Bounds {center = pivot};
        Vector3 min = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
        Vector3 max = new Vector3(float.MinValue, float.MinValue, float.MinValue);
        foreach (EditableCell cell in cells) {
            min = Vector3.Min(min, pivot + cell.LocalPosition);
            max = Vector3.Max(max, pivot + cell.LocalPosition);
        }
        bounds.min = min;
        bounds.max = max;
        return bounds;
    }

    /// <summary>
    /// Enables the axis colliders and puts every cell back on the shared editor material.
    /// </summary>
    public void SetShuffleMode() {
        var axes = GetComponentsInChildren<EditableAxis>();
        if (axes != null) {
            foreach (EditableAxis axis in axes) {
                axis.ToggleColliders(true);
            }

            foreach (EditableCell cell in cells)
            {
                cell.gameObject.GetComponent<MeshRenderer>().sharedMaterial =
                    LevelEditorManager.EditorBlockMaterial;
            }
        }
    }

    public void ToggleRemovableStatus()
    {
        // Selection is reapplied so the colors switch between green and red at once; with no
        // selected cell the private SelectCell logs an error and the colors stay as they were.
        IsRemovable = !IsRemovable;
        SelectCell(selectedCell);
    }

    /// <summary>
    /// Disables axis colliders and calls Clicked on each axis whose isMoved flag is set.
    /// </summary>
    public void SetEditMode() {
        var axes = GetComponentsInChildren<EditableAxis>();
        if (axes != null) {
            foreach (EditableAxis axis in axes) {
                axis.ToggleColliders(false);
                if (axis.isMoved) axis.Clicked();
            }
        }
    }

    public void SelectCell(GameObject cell) {
        // Cells are matched by scene object; a click on an object under an EditableAxis instead
        // selects the cell at local zero, the pivot cell the axes belong to.
        var selected = cells.FirstOrDefault(x => x.gameObject == cell);
        if (selected == null) {
            EditableAxis axis = cell.GetComponentInParent<EditableAxis>();
            if (axis != null) {
                selected = cells.FirstOrDefault(x => x.LocalPosition == IntVec3.zero);
            }
        }
        if (selected == null) {
            Debug.LogError("Invalid cell select request.");
            return;
        }
        SelectCell(selected);
    }

    /// <summary>
    /// Every cell gets the soft tint first and the chosen one is then overwritten with the hard
    /// tint, so exactly one cell stands out.
    /// </summary>
    private void SelectCell(EditableCell cell) {
        if (!cells.Contains(cell)) {
            Debug.LogError("This block does not containg given cell!");
            return;
        }
        selectedCell = cell;
        foreach (EditableCell c in cells) {
            c.SelectSoft(IsRemovable);
        }
        selectedCell.SelectHard(IsRemovable);
    }

    public void DeselectBlock() {
        foreach (EditableCell cell in cells) {
            cell.Deselect();
        }
    }

    /// <summary>
    /// Needs a selected cell and refuses start point and checkpoint blocks, which must stay
    /// single-cell.
    /// </summary>
    public void AddCell(IntVec3 direction) {
        if (selectedCell == null) {
            Debug.LogError("You can't add new cells without selecting one first!");
            return;
        }
        if (IsStartPoint || IsCheckpoint) {
            Debug.LogError("You can't add more cells to checkpoints!");
            return;
        }
        // The occupancy check runs in world space against all blocks, but the new cell is then
        // placed by local offset: a selected cell at local (0,0,0) plus right becomes local
        // (1,0,0).
        var target = selectedCell.WorldPosition + direction;
        if(LevelEditorManager.CellCollidesWithAnyBlock(target)) {
            Debug.LogError("This spot is already occupied by another cell!");
            return;
        }
        target = selectedCell.LocalPosition + direction;
        var cellObj = Instantiate(LevelEditorManager.CellPrefab);
        cellObj.name = "Cell";
        // The new cell is parented under the "Cells" child found by name, the same child the
        // Create methods build.
        cellObj.transform.SetParent(transform.Find("Cells"));
        Utils.ResetTransform(cellObj.transform);
        cellObj.GetComponent<MeshRenderer>().material = LevelEditorManager.EditorBlockMaterial;
        var newCell = new EditableCell(cellObj) { LocalPosition = target };
        cells.Add(newCell);
        // The new cell becomes the selection, so repeated calls grow the block in a line.
        SelectCell(newCell);
    }

    /// <summary>
    /// Returns the first cell at grid distance 1 from the given offset, or null; the cell at that
    /// offset itself is at distance 0 and never matches.
    /// </summary>
    private EditableCell GetNeighbour(IntVec3 localCellPosition) {
        return cells.FirstOrDefault(cell => IntVec3.GridDistance(localCellPosition, cell.LocalPosition) == 1);
    }

    public bool CollidesWith(IntVec3 globalCellPosition) {
        // Checkpoint markers occupy the cell in front of each face, pivot plus normal, so those
        // cells count as taken.
        if(IsCheckpoint || IsStartPoint) {
            for(int i=0; i<Checkpoints.Count; i++) {
                if(pivot + Checkpoints[i].normal == globalCellPosition) return true;
            }
        }
        return cells.Any(cell => cell.WorldPosition == globalCellPosition);
    }

    public IntVec3 SelectedCellWorldPosition() {
        if (selectedCell == null) {
            Debug.LogError("No cell selected!");
            return IntVec3.zero;
        }
        // Built from pivot plus local offset, not from the transform; with no selection it logs an
        // error and returns zero.
        return selectedCell.LocalPosition + pivot;
    }

    public void UpdatePathfinder() {
        for(int i=0; i<cells.Count; i++) {
            // Each cell's world position is passed to Pathfinder.MarkCell with null as the second
            // argument.
            Pathfinder.MarkCell(cells[i].WorldPosition, null);
        }
    }
    
    public void RemoveCell() {
        if (selectedCell == null) {
            Debug.LogError("You can't delete cell when none is selected!");
            return;
        }
        // Start points cannot be removed cell by cell; a checkpoint block returns all of its ids
        // to LevelEditorManager before its cell goes.
        if (IsStartPoint) {
            Debug.LogError("You can't delete start point!");
            return;
        }
        if(IsCheckpoint) {
            for (int i=0; i<Checkpoints.Count; i++) {
                LevelEditorManager.FreeCheckpointId(Checkpoints[i].id);
            }
        }
        // The neighbour must be looked up before removal; with one cell there is nothing to fall
        // back to.
        var neighbourCell = cells.Count > 1 ? GetNeighbour(selectedCell.LocalPosition) : null;
        // Axes are anchored at the pivot cell, so removing the cell at local zero removes the
        // whole "Axes" child too.
        if (selectedCell.LocalPosition == IntVec3.zero) {
            var axes = transform.Find("Axes");
            if (axes != null) {
                Destroy(axes.gameObject);
            }
        }
        Destroy(selectedCell.gameObject);
        cells.Remove(selectedCell);
        selectedCell = null;
        // Removing the last cell unregisters the block and destroys it; otherwise selection moves
        // to the neighbour, and if none was adjacent it stays null.
        if (cells.Count == 0) {
            LevelEditorManager.RemoveBlock(this);
            Destroy(gameObject);
        } else if (neighbourCell != null) {
            SelectCell(neighbourCell);
        }
    }

    /// <summary>
    /// Reads selectedCell without a null check, so a cell must be selected before calling.
    /// </summary>
    public void AddRotationAxis(IntVec3 direction) {
        if (IsCheckpoint || IsStartPoint) {
            Debug.LogError("You can't add rotation axis to checkpoints!");
            return;
        }
        var axes = transform.Find("Axes");
        if (axes == null) {
            axes = new GameObject("Axes").transform;
            axes.parent = transform;
            Utils.ResetTransform(axes);
        }

        // Choosing a cell other than the pivot clears every axis and moves the pivot onto that
        // cell before adding the new axis.
        if (pivot != selectedCell.WorldPosition) {
            for (var child = axes.transform.childCount - 1; child >= 0; child--) {
                Destroy(axes.GetChild(child).gameObject);
            }
            arrowTweak = 0;
            Pivot = selectedCell.WorldPosition;
            EditableAxis.Create(axes, direction);
        } else {
            var existingAxes = GetComponentsInChildren<EditableAxis>();
            var removeOnly = false;

            // A translation axis is present: a parallel or opposite direction adds another axis
            // next to it, while any other direction replaces it and resets arrowTweak.
            if (existingAxes.Length > 0 && existingAxes[0].MovementType == Axis.MovementTypes.Translation) {

                if (existingAxes.Length == 1) {

                    if (existingAxes[0].direction == direction || existingAxes[0].direction == -direction) {
                        EditableAxis.Create(axes, direction);
                    } else {
                        Destroy(existingAxes[0].gameObject);
                        arrowTweak = 0;
                        EditableAxis.Create(axes, direction);
                    }
                } else {

                    // With several axes and a translation first, the second axis is removed when
                    // its direction matches, otherwise redirected.
                    if (existingAxes[1].direction == direction) {
                        Destroy(existingAxes[1].gameObject);
                    } else {
                        existingAxes[1].direction = direction;
                    }
                }
            } else { // not a translation axis.
                // Without a translation axis, a matching direction removes that axis, an opposite
                // one is flipped to the new direction, and only an unused direction adds a new
                // axis.
                for (int i = 0; i < existingAxes.Length; i++) {

                    if (existingAxes[i].direction == direction) {
                        Destroy(existingAxes[i].gameObject);
                        removeOnly = true;
                        break;
                    } else if (existingAxes[i].direction == -direction) {
                        existingAxes[i].direction = direction;
                        removeOnly = true;
                        break;
                    }
                }
                if (!removeOnly) {
                    EditableAxis.Create(axes, direction);
                }
            }
        }
    }

    /// <summary>
    /// Like AddRotationAxis it requires a selected cell and moves the pivot onto it when the two
    /// differ, replacing all axes.
    /// </summary>
    public void AddTranslationAxis(IntVec3 direction, int translationDistance) {
        if (IsCheckpoint || IsStartPoint) {
            Debug.LogError("You can't add translation axis to checkpoints!");
            return;
        }

        var axes = transform.Find("Axes");
        if (axes == null) {
            axes = new GameObject("Axes").transform;
            axes.parent = transform;
            Utils.ResetTransform(axes);
        }

        if (pivot != selectedCell.WorldPosition) {
            for (var child = axes.transform.childCount - 1; child >= 0; child--) {
                Destroy(axes.GetChild(child).gameObject);
            }
            arrowTweak = 0;
            Pivot = selectedCell.WorldPosition;
            EditableAxis.Create(axes, direction, translationDistance, Axis.TranslationHandleVisibility.Both, arrowTweak);

        } else {
            var existingAxes = GetComponentsInChildren<EditableAxis>();

            // Repeating the same direction on a lone translation axis cycles its handles: Both,
            // then HandleA, then HandleB, and the next repeat destroys it without recreating
            // anything.
            if (existingAxes.Length == 1 && existingAxes[0].MovementType == Axis.MovementTypes.Translation && existingAxes[0].direction == direction) {
                var currentHandleVisibility = existingAxes[0].HandleVisibility;
                Destroy(existingAxes[0].gameObject);
                switch (currentHandleVisibility) {
                    case Axis.TranslationHandleVisibility.Both:
                        EditableAxis.Create(axes, direction, translationDistance, Axis.TranslationHandleVisibility.HandleA, arrowTweak);
                        break;
                    case Axis.TranslationHandleVisibility.HandleA:
                        EditableAxis.Create(axes, direction, translationDistance, Axis.TranslationHandleVisibility.HandleB, arrowTweak);
                        break;
                    default:
                        break;

                }
            } else {
                // Any other combination replaces all axes with one translation axis showing both
                // handles and an untweaked arrow.
                for (int i = 0; i < existingAxes.Length; i++) {
                    Destroy(existingAxes[i].gameObject);
                }
                arrowTweak = 0;
                EditableAxis.Create(axes, direction, translationDistance, Axis.TranslationHandleVisibility.Both, arrowTweak);
            }




        }

    }

    /// <summary>
    /// Only the first child of "Axes" is tweaked, and only when it is a translation axis; the value
    /// cycles 0, 1, -1, 0.
    /// </summary>
    public void ToggleArrowTweak() {
        var axes = transform.Find("Axes");
        if (axes != null && axes.childCount != 0) {

            var firstAxis = axes.GetChild(0).GetComponent<EditableAxis>();
            if (firstAxis.MovementType == Axis.MovementTypes.Translation) {
                switch (arrowTweak) {
                    case 0:
                        arrowTweak = 1;
                        break;
                    case 1:
                        arrowTweak = -1;
                        break;
                    default:
                        arrowTweak = 0;
                        break;
                }
                firstAxis.arrowTweak = arrowTweak;
                firstAxis.UpdateTweakedPosition();
            } else {
                Debug.Log("Only translation axes can have their position tweaked.");
            }

        } else {
            Debug.LogError("No axes present on this block.");
        }
    }

    /// <summary>
    /// Returns points half a cell beyond each end of every gap-free run of cells lying on the line
    /// through the pivot along the given axis; the returned list is the shared utilityList and is
    /// cleared by the next call.
    /// </summary>
    public List<Vector3> SampleAxis(IntVec3 direction) {
        utilityList.Clear();
        List<IntVec3> samples;
        Vector3 delta;
        if (direction == IntVec3.right || direction == IntVec3.left) {
            // The direction has zeros on the other two axes, so this keeps only cells whose other
            // coordinates are zero, those on the pivot's line.
            samples = cells.Where(c => c.LocalPosition.y - direction.y == 0 && c.LocalPosition.z - direction.z == 0)
                .OrderBy(c => c.LocalPosition.x).Select(c => c.LocalPosition).ToList();
            delta = Vector3.right * 0.5f;
        } else if (direction == IntVec3.up || direction == IntVec3.down) {
            samples = cells.Where(c => c.LocalPosition.x - direction.x == 0 && c.LocalPosition.z - direction.z == 0)
                .OrderBy(c => c.LocalPosition.y).Select(c => c.LocalPosition).ToList();
            delta = Vector3.up * 0.5f;
        } else if (direction == IntVec3.forward || direction == IntVec3.back) {
            samples = cells.Where(c => c.LocalPosition.x - direction.x == 0 && c.LocalPosition.y - direction.y == 0)
                .OrderBy(c => c.LocalPosition.z).Select(c => c.LocalPosition).ToList();
            delta = Vector3.forward * 0.5f;
        } else {
            // Only the six unit directions are accepted; anything else throws.
            throw new InvalidEnumArgumentException("Direction vector is not valid!");
        }

        // A lone cell yields its two end points, the same as the loop would.
        if (samples.Count == 1) {
            utilityList.Add(samples[0] - delta);
            utilityList.Add(samples[0] + delta);
            return utilityList;
        }
        // A gap shows as a squared distance above 1 between neighbours: cells at x 0, 1 and 3
        // yield -0.5, 1.5, 2.5 and 3.5; no cells on the line yields an empty list.
        for (int i = 0; i < samples.Count; i++) {
            if (i == 0) {
                utilityList.Add(samples[i] - delta);
            } else if ((samples[i - 1] - samples[i]).sqrMagnitude > 1) {
                utilityList.Add(samples[i] - delta);
            }
            if (i == samples.Count - 1) {
                utilityList.Add(samples[i] + delta);
            } else if ((samples[i + 1] - samples[i]).sqrMagnitude > 1) {
                utilityList.Add(samples[i] + delta);
            }
        }

        return utilityList;
    }

    /// <summary>
    /// The start point is stored as checkpoint id 0, and the block is flagged as the start point
    /// only when SetCheckpoint accepts the request.
    /// </summary>
    public void SetStartPoint(IntVec3 direction)
    {
        if (!SetCheckpoint(direction, 0)) return;
        IsStartPoint = true;
    }

    /// <summary>
    /// Shifts transform and pivot together by (1,1,-1) per tile, so cells keep their offsets: two
    /// tiles move by (2,2,-2).
    /// </summary>
    public void MoveTowardsCamera(int tiles = 1) {
        IntVec3 delta = new IntVec3(1,1,-1)*tiles;
        transform.position += delta;
        pivot += delta;
    }

    /// <summary>
    /// Accepts only single-cell blocks, only the right, up and back faces, and only when the cell
    /// in front of that face is free in every block.
    /// </summary>
    public bool SetCheckpoint(IntVec3 direction, int id) {
        if (cells.Count != 1) {
            Debug.LogError("Only single-cell blocks can be set as checkpoints!");
            return false;
        } else if (direction != IntVec3.right && direction != IntVec3.up && direction != IntVec3.back) {
            Debug.LogError("Checkpoint can only be placed on one of visible planes!");
            return false;
        }
        if(LevelEditorManager.CellCollidesWithAnyBlock(pivot + direction)) {
            Debug.LogError("This cell is already occupied!");
            return false;
        }
        // A block can hold several checkpoints on different faces; each is stored with the current
        // pivot and redrawn by RebuildCheckpoints.
        Checkpoints.Add(new Checkpoint { position = pivot, normal = direction, id = id });
        RebuildCheckpoints();
        return true;
    }

    /// <summary>
    /// Removes the first checkpoint on the given face, returns its id to LevelEditorManager and
    /// redraws; false when that face has none.
    /// </summary>
    public bool RemoveCheckpoint(IntVec3 direction) {
        for (int i = 0; i < Checkpoints.Count; i++) {
            if (Checkpoints[i].normal == direction) {
                LevelEditorManager.FreeCheckpointId(Checkpoints[i].id);
                Checkpoints.Remove(Checkpoints[i]);
                RebuildCheckpoints();
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Same as the face-based overload but matched by id.
    /// </summary>
    public bool RemoveCheckpoint(int id) {
        for (int i = 0; i < Checkpoints.Count; i++) {
            if (Checkpoints[i].id == id) {
                LevelEditorManager.FreeCheckpointId(Checkpoints[i].id);
                Checkpoints.Remove(Checkpoints[i]);
                RebuildCheckpoints();
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Markers are rebuilt from scratch so they always mirror the Checkpoints list; the reverse
    /// loop keeps child indices valid while destroying.
    /// </summary>
    private void RebuildCheckpoints() {
        IsCheckpoint = Checkpoints.Exists(x => x.id != 0);
        for (int child = transform.childCount - 1; child >= 0; child--) {
            GameObject go = transform.GetChild(child).gameObject;
            if (go.name == "Checkpoint") {
                Destroy(go);
            }
        }

        for (int i = 0; i < Checkpoints.Count; i++) {
            GameObject marker = Instantiate(LevelEditorManager.CubePrefab);
            marker.name = "Checkpoint";
            marker.transform.parent = transform;
            Utils.ResetTransform(marker.transform);
            // Each marker sits 0.8 units out along its face normal at 0.6 scale, turned so its up
            // axis points along the normal; the start point is gray, other checkpoints white.
            marker.transform.position += (Vector3)Checkpoints[i].normal * 0.8f;
            marker.transform.localScale = Vector3.one * 0.6f;
            marker.transform.localRotation = Quaternion.FromToRotation(Vector3.up, Checkpoints[i].normal);
            MeshRenderer renderer = marker.GetComponent<MeshRenderer>();
            renderer.material = LevelEditorManager.EditorBlockMaterial;
            renderer.material.color = Checkpoints[i].id == 0 ? Color.gray : Color.white;

        }
    }

    /// <summary>
    /// The inverse of Create(SerializableBlock): cells are saved as local offsets, and the offset
    /// is transform position minus Pivot, which loading adds back after the rotation; the
    /// Checkpoints list itself is passed along, not a copy.
    /// </summary>
    public SerializableBlock GetSerializableBlock() {
        var axes = GetComponentsInChildren<EditableAxis>();
        var serializableAxes = axes.Select(axis => axis.GetSerializableAxis()).ToList();

        return new SerializableBlock {
            pivot = pivot,
            cells = cells.Select(x => x.LocalPosition).ToList(),
            axes = serializableAxes,
            checkpoints = Checkpoints,
            depthOffset = depthOffset,
            startPositionOffset = new IntVec3(transform.position - Pivot),
            startRotation = transform.rotation,
            isRemovable = IsRemovable
        };
    }
}
