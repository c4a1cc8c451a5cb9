/*
 * Searches a flat, 2D projection of the level for a walkable route from the first checkpoint to
 * all the others, and keeps the results for path meshes and breadcrumb trails. Callers reset the
 * grid with ClearCells, then pass every ground block to MarkCell, which keeps only the highest
 * depth for each flat x,y cell. IsPathValid then runs TryDoStep, a recursive depth-first walk over
 * (cell, face normal) pairs that uses IsFlatMoveValid, IsClimbValid and a step-down fallback. The
 * walk fills Paths with pooled breadcrumb lists and fills the full-path lists. It also writes one
 * of two partial-path buffer sets chosen by pathSwapFlag, which then flips so IsPartialPathValid
 * can compare the new set with the previous one.
 */
using System.Collections.Generic;
using UnityEngine;
using Debug = UnityEngine.Debug;

public class Pathfinder
{
    private static Pathfinder _instance;
    /// <summary>
    /// Created on first access. The constructor subscribes to level events, so whichever manager
    /// exists at that moment decides where the checkpoints come from.
    /// </summary>
    public static Pathfinder Instance { get { return _instance ?? (_instance = new Pathfinder()); } }

    /// <summary>
    /// Unit directions converted once into flat coordinates, so they can be compared directly with
    /// the flat positions and normals the search uses.
    /// </summary>
    private static class FlatVec
    {
        internal static readonly IntVec3 Forward = Utils.GetFlatCoords(IntVec3.forward);
        internal static readonly IntVec3 Back = Utils.GetFlatCoords(IntVec3.back);
        internal static readonly IntVec3 Right = Utils.GetFlatCoords(IntVec3.right);
        internal static readonly IntVec3 Left = Utils.GetFlatCoords(IntVec3.left);
        internal static readonly IntVec3 Up = Utils.GetFlatCoords(IntVec3.up);
        internal static readonly IntVec3 Down = Utils.GetFlatCoords(IntVec3.down);

        /// <summary>
        /// Order matters: TryDoStep tries neighbours in this order. The first successful one keeps
        /// extending the caller's breadcrumb list, and later ones get fresh lists.
        /// </summary>
        internal static readonly IntVec3[] Directions = new IntVec3[] { Forward, Back, Right, Left, Up, Down };

        /// <summary>
        /// Forward, Left and Down count as back-facing. The other three (Back, Right, Up) are the
        /// only normals FlatGridData has mark bits for, and TryDoStep stops exploring from any
        /// back-facing normal.
        /// </summary>
        internal static bool FacesBack(IntVec3 vector)
        {
            return vector == Forward || vector == Left || vector == Down;
        }
    }

    /// <summary>
    /// One breadcrumb list per branch that reached at least one new checkpoint. The lists come from
    /// CustomPools.ListPool and are released at the start of the next full search.
    /// </summary>
    public List<List<PathBreadcrumb>> Paths { get; private set; }

    private class FlatGridData
    {
        public Block block;
        /// <summary>
        /// Highest flat depth marked for this cell. short.MinValue means empty, which the move and
        /// climb checks treat as no block.
        /// </summary>
        public short depth;

        [System.Flags]
        private enum NormalFlags
        {
            Up = 1 << 0,
            Right = 1 << 1,
            Back = 1 << 2
        }

        /// <summary>
        /// Faces already explored by TryDoStep in the current search, so cycles are not walked
        /// twice.
        /// </summary>
        private NormalFlags markedNormals;
        /// <summary>
        /// Faces already added to the full-path lists, so a face shared by several successful
        /// routes is emitted once.
        /// </summary>
        private NormalFlags markedNormalsSecondary;

        public FlatGridData()
        {
        }

        public void Clear()
        {
            // Sets depth to the empty value and clears both mark sets.
            depth = short.MinValue;
            markedNormals = 0;
            markedNormalsSecondary = 0;
        }

        public void MarkNormal(IntVec3 normal)
        {
            MarkNormalInternal(normal, ref markedNormals);
        }

        public bool IsNormalMarked(IntVec3 normal)
        {
            return IsNormalMarkedInternal(normal, ref markedNormals);
        }

        public void MarkNormalSecondary(IntVec3 normal)
        {
            MarkNormalInternal(normal, ref markedNormalsSecondary);
        }

        public bool IsNormalMarkedSecondary(IntVec3 normal)
        {
            return IsNormalMarkedInternal(normal, ref markedNormalsSecondary);
        }

        /// <summary>
        /// Only the three non-back-facing normals have bits. Any other normal logs an error and
        /// leaves the mask unchanged.
        /// </summary>
        private void MarkNormalInternal(IntVec3 normal, ref NormalFlags mask)
        {
            if (normal == FlatVec.Up) mask |= NormalFlags.Up;
            else if (normal == FlatVec.Right) mask |= NormalFlags.Right;
            else if (normal == FlatVec.Back) mask |= NormalFlags.Back;
            else
            {
                Debug.LogError("Pathfinder attempted to mark invisible plane - this should not happen!");
            }
        }

        /// <summary>
        /// Mirrors MarkNormalInternal: a normal without a bit logs an error and reads as unmarked.
        /// </summary>
        private bool IsNormalMarkedInternal(IntVec3 normal, ref NormalFlags mask)
        {
            if (normal == FlatVec.Up) return (mask & NormalFlags.Up) != 0;
            else if (normal == FlatVec.Right) return (mask & NormalFlags.Right) != 0;
            else if (normal == FlatVec.Back) return (mask & NormalFlags.Back) != 0;
            else
            {
                Debug.LogError("Pathfinder attempted to read from invisible plane - this should not happen!");
                return false;
            }
        }
    }

    /// <summary>
    /// Cells cover flat x and y from -64 to 63. The offset maps -64 to index 0 and 63 to index 127,
    /// and coordinates outside this range index past the arrays and throw.
    /// </summary>
    private const int GridSize = 128;
    private const int GridOffset = 64;
    private readonly FlatGridData[][] flatGrid;

    /// <summary>
    /// Assigned only by the two event handlers. Index 0 is the start, and the rest are targets
    /// whose ids are combined during the search.
    /// </summary>
    private System.Collections.Generic.List<Checkpoint> checkpoints;

    /// <summary>
    /// Breadcrumb time added per flat step. TryDoStep stops once stepTime passes 30, which is about
    /// 200 plain steps.
    /// </summary>
    private const float StepTime = 0.15f;

    private bool debugPath;

    /// <summary>
    /// Subscribes to only one of the two managers, chosen by whether LevelManager.Instance exists.
    /// Every buffer and grid cell is allocated once here and reused by later searches. New cells
    /// start at depth 0 rather than the empty value, so ClearCells must run before the first
    /// MarkCell.
    /// </summary>
    private Pathfinder()
    {
        if (LevelManager.Instance != null)
        {
            LevelManager.Instance.OnLevelLoadFinished += HandleOnLevelLoadFinished;
        }
        else
        {
            LevelEditorManager.Instance.OnPathfinderUpdateRequested += HandleOnPathfinderUpdateRequested;
        }

        Paths = new List<List<PathBreadcrumb>>();

        partialPathPointsB = new List<Vector3>();
        partialPathBlocksB = new List<Block>();
        partialPathBlockRotationsB = new List<IntVec3>();
        partialPathNormalsB = new List<IntVec3>();
        partialPathPointsA = new List<Vector3>();
        partialPathBlocksA = new List<Block>();
        partialPathBlockRotationsA = new List<IntVec3>();
        partialPathNormalsA = new List<IntVec3>();
        fullPathPoints = new List<Vector3>();
        fullPathNormals = new List<IntVec3>();
        utilityList = new List<Vector3>();

        //-GridOffset..GridOffset in x & y

        flatGrid = new FlatGridData[GridSize][];

        for (int i = 0; i < GridSize; i++)
        {
            flatGrid[i] = new FlatGridData[GridSize];

            for (int j = 0; j < GridSize; j++)
            {
                flatGrid[i][j] = new FlatGridData();
            }
        }
    }

    private void HandleOnLevelLoadFinished()
    {
        // Takes the list the manager holds at that moment. The grid still needs ClearCells and
        // MarkCell before a search.
        checkpoints = LevelManager.Instance.CurrentLevelCheckpoints;
    }

    private void HandleOnPathfinderUpdateRequested()
    {
        checkpoints = LevelEditorManager.Instance.CurrentLevelCheckpoints;
    }

    #region - FlatGrid utility methods -

    /// <summary>
    /// All grid helpers add GridOffset to flat x and y and ignore z.
    /// </summary>
    private short SampleFlatGridDepth(IntVec3 flatPosition)
    {
        return flatGrid[GridOffset + flatPosition.x][GridOffset + flatPosition.y].depth;
    }

    private Block GetFlatGridBlock(IntVec3 flatPosition)
    {
        return flatGrid[GridOffset + flatPosition.x][GridOffset + flatPosition.y].block;
    }

    private void SetFlatGridDepth(IntVec3 flatPosition, short value, Block block)
    {
        flatGrid[GridOffset + flatPosition.x][GridOffset + flatPosition.y].depth = value;
        flatGrid[GridOffset + flatPosition.x][GridOffset + flatPosition.y].block = block;
    }

    private bool IsFlatGridNormalMarked(IntVec3 flatPosition, IntVec3 normal)
    {
        return flatGrid[GridOffset + flatPosition.x][GridOffset + flatPosition.y].IsNormalMarked(normal);
    }

    private void MarkFlatGridNormal(IntVec3 flatPosition, IntVec3 normal)
    {
        flatGrid[GridOffset + flatPosition.x][GridOffset + flatPosition.y].MarkNormal(normal);
    }

    private bool IsFlatGridNormalMarkedSecondary(IntVec3 flatPosition, IntVec3 normal)
    {
        return flatGrid[GridOffset + flatPosition.x][GridOffset + flatPosition.y].IsNormalMarkedSecondary(normal);
    }

    private void MarkFlatGridNormalSecondary(IntVec3 flatPosition, IntVec3 normal)
    {
        flatGrid[GridOffset + flatPosition.x][GridOffset + flatPosition.y].MarkNormalSecondary(normal);
    }

    private void ClearLocalCells()
    {
        for (int i = 0; i < GridSize; i++)
        {
            for (int j = 0; j < GridSize; j++)
            {
                flatGrid[i][j].Clear();
            }
        }
    }
    #endregion

    /// <summary>
    /// This should be called when a map refresh is required (new checkpoints are placed or blocks are placed on checkpoints)!
    /// Optimal pattern is to first call ClearCells(); then MarkCell() for every ground block in the level; and only then BuildMesh() /IsPathValid() 
    /// </summary>
    public static void ClearCells()
    {
        Instance.ClearLocalCells();
    }

    /// <summary>
    /// Pathfinder stores a 2D matrix of the highest point on a given x,y - this method updates a cell in the matrix if the given block is deeper / higher than the one currently stored
    /// </summary>
    public static void MarkCell(IntVec3 worldPos, Block block)
    {
        var inst = Instance;

        // In flat coordinates z is the depth. The cell keeps the larger depth and its block, so
        // marking depths 2, 5, then 3 at one x,y leaves 5 with the block marked at 5. An equal
        // depth does not replace the block.
        var pos = Utils.GetFlatCoords((worldPos));
        var cVal = inst.SampleFlatGridDepth(pos);

        if (pos.z > cVal)
        {
            inst.SetFlatGridDepth(pos, (short)pos.z, block);
        }
    }

    /// <summary>
    /// Picks which partial-path buffer set TryDoStep writes: B when true, A when false. It flips
    /// after each full search, so the set just written becomes the active one.
    /// </summary>
    private bool pathSwapFlag;
    /// <summary>
    /// The partial-path sets are parallel lists holding a point, normal, block and block rotation
    /// for each explored face.
    /// </summary>
    private readonly List<Vector3> partialPathPointsA, partialPathPointsB, fullPathPoints;
    private readonly List<IntVec3> partialPathNormalsA, partialPathNormalsB, fullPathNormals;
    private readonly List<Block> partialPathBlocksA, partialPathBlocksB;
    private readonly List<IntVec3> partialPathBlockRotationsA, partialPathBlockRotationsB;
    /// <summary>
    /// Scratch list reused for the four corners of each quad.
    /// </summary>
    private readonly List<Vector3> utilityList;

    /// <summary>
    /// Calls internal method that builds a mesh representing all the ground blocks from which checkpoints are reachable.
    /// </summary>
    public static void BuildPartialPathMesh(MeshBuilder mb)
    {
        var inst = Instance;

        // Reads the set the last search wrote. That search wrote A while the flag was false and
        // then set the flag to true, so true selects A.
        List<Vector3> m_pathPoints = inst.pathSwapFlag ? inst.partialPathPointsA : inst.partialPathPointsB;
        List<IntVec3> m_pathNormals = inst.pathSwapFlag ? inst.partialPathNormalsA : inst.partialPathNormalsB;

        inst.BuildPathMeshInternal(mb, m_pathPoints, m_pathNormals);
    }

    /// <summary>
    /// Calls internal method that builds a mesh representing all the ground blocks from which checkpoints are reachable.
    /// This binds to the IsPathValid's results, so you need to call that method first.
    /// Should be called only if IsPathValid returns true.
    /// </summary>
    public static void BuildCompletePathMesh(MeshBuilder mb)
    {
        // Uses only the deduplicated faces on successful branches, not every explored face.
        Instance.BuildPathMeshInternal(mb, Instance.fullPathPoints, Instance.fullPathNormals);
    }

    public static bool IsPathValid(bool useCachedValue = false)
    {
        return Instance.IsPathValidInternal(useCachedValue);
    }

    public static bool IsPartialPathValid(out bool changed)
    {
        return Instance.IsPartialPathValidInternal(out changed);
    }

    private bool isPathValidCached;

    private bool IsPathValidInternal(bool useCachedValue)
    {
        // Returns the previous search's result without touching the grid or the buffers.
        if (useCachedValue) return isPathValidCached;

        for (int i = 0; i < Paths.Count; i++)
        {
            // Previous lists go back to the pool before Paths is emptied.
            CustomPools.ListPool<PathBreadcrumb>.Release(Paths[i]);
        }

        Paths.Clear();

        // Clears the set TryDoStep is about to write, leaving the other set intact as the previous
        // result for IsPartialPathValid.
        if (pathSwapFlag)
        {
            partialPathPointsB.Clear();
            partialPathBlocksB.Clear();
            partialPathBlockRotationsB.Clear();
            partialPathNormalsB.Clear();
        }
        else
        {
            partialPathPointsA.Clear();
            partialPathBlocksA.Clear();
            partialPathBlockRotationsA.Clear();
            partialPathNormalsA.Clear();
        }

        fullPathPoints.Clear();
        fullPathNormals.Clear();

        if (debugPath)
        {
            DebugOverlay.ClearPoints();
            DebugOverlay.ClearLines();
        }

        if (checkpoints.Count < 2)
        {
            isPathValidCached = false;
            return false; //Early out for one checkpoint levels
        }

        var startFlatPos = Utils.GetFlatCoords(checkpoints[0].position);
        var startFlatNormal = Utils.GetFlatCoords(checkpoints[0].normal);

        // Sum of the target ids. TryDoStep combines reached ids with OR, so the two match when
        // every target is reached and the ids are distinct bits. For example, ids 1, 2 and 4 give
        // 7, and missing the checkpoint with id 2 yields 5.
        int target = 0;
        for (int c = 1; c < checkpoints.Count; c++)
        {
            target += checkpoints[c].id;
        }

        var path = CustomPools.ListPool<PathBreadcrumb>.Get();
        Paths.Add( path );

        // The start only counts if the start cell's top depth equals the first checkpoint's depth.
        // The walk begins with previous equal to current, which skips checkpoint matching on the
        // start cell. A stepTime of -StepTime becomes 0 after the first increment.
        var result = SampleFlatGridDepth(startFlatPos) == Utils.GetFlatDepth(checkpoints[0].position) && TryDoStep(startFlatPos, startFlatPos, startFlatNormal, -StepTime, 0, path) == target;
        // Only successful searches get their breadcrumb lists compacted.
        if (result) OptimizeControlPoints();

        pathSwapFlag = !pathSwapFlag;
        isPathValidCached = result;

        return result;
    }

    private bool IsPartialPathValidInternal(out bool changed)
    {
        // Active is the set the last full search wrote; previous is the set written by the search
        // before it.
        List<Vector3> activePathPoints = pathSwapFlag ? partialPathPointsA : partialPathPointsB;
        List<Vector3> prevPathPoints = pathSwapFlag ? partialPathPointsB : partialPathPointsA;
        List<IntVec3> activeNormals = pathSwapFlag ? partialPathNormalsA : partialPathNormalsB;
        List<IntVec3> prevNormals = pathSwapFlag ? partialPathNormalsB : partialPathNormalsA;
        List<Block> activeBlocks = pathSwapFlag ? partialPathBlocksA : partialPathBlocksB;
        List<Block> prevBlocks = pathSwapFlag ? partialPathBlocksB : partialPathBlocksA;
        List<IntVec3> activeBlockRot = pathSwapFlag ? partialPathBlockRotationsA : partialPathBlockRotationsB;
        List<IntVec3> prevBlockRot = pathSwapFlag ? partialPathBlockRotationsB : partialPathBlockRotationsA;

        changed = false;
        // Fewer than two explored faces returns false, with changed left false.
        if (activePathPoints.Count < 2) return false; //this will cause an automatic level fail

        // A different count counts as a change. Otherwise entries are compared index by index, so
        // the same faces found in another order also report a change.
        if (activePathPoints.Count != prevPathPoints.Count)
        {
            changed = true;
            return true;
        }
        else
        {
            for (int i = 0; i < activePathPoints.Count; i++)
            {
                if (activeBlocks[i] != prevBlocks[i])
                {
                    changed = true;
                    return true;
                }

                if (activeBlockRot[i] != prevBlockRot[i])
                {
                    changed = true;
                    return true;
                }

                // Positions count as moved when they are more than 0.1 units apart, that is, when
                // the squared distance is above 0.01.
                if ((activePathPoints[i] - prevPathPoints[i]).sqrMagnitude > 0.01f)
                {
                    changed = true;
                    return true;
                }

                if (activeNormals[i] != prevNormals[i])
                {
                    changed = true;
                    return true;
                }
            }
        }

        // Reached only when every entry matches, meaning the path is valid and unchanged.
        return true;
    }

    /// <summary>
    /// Removes intermediate breadcrumbs on straight runs from every path list, keeping only the
    /// points where the flat direction changes.
    /// </summary>
    private void OptimizeControlPoints()
    {
        var temp = CustomPools.ListPool<PathBreadcrumb>.Get();

        for (int pathIndex = 0; pathIndex < Paths.Count; ++pathIndex)
        {
            List<PathBreadcrumb> points = Paths[pathIndex];
            // Breadcrumbs are appended as the recursion unwinds, so deeper cells come first.
            // Sorting by descending stepTime and reading from the end walks each list from its
            // start outward.
            points.Sort((x, y) => y.stepTime.CompareTo(x.stepTime));

            temp.Clear();
            // The earliest breadcrumb is always kept.
            temp.Add(points[points.Count - 1]);
            IntVec3 dirPrev = IntVec3.zero;
            for (int i = points.Count - 2; i >= 0; --i)
            {
                Vector3 posDiff = points[i].position - points[i + 1].position;
                // Each segment is classified on flat x and y only. Both axes changing counts as
                // forward, only x as right, and anything else (including no change) as up. These
                // vectors serve only as labels for comparison.
                Vector3 direction = Utils.GetFlatCoords(posDiff);
                float absX = Mathf.Abs(direction.x);
                float absY = Mathf.Abs(direction.y);
                IntVec3 dirNow;
                if (absX > 0.01f && absY > 0.01f)
                {
                    dirNow = IntVec3.forward;
                }
                else if (absX > 0.01f)
                {
                    dirNow = IntVec3.right;
                }
                else
                {
                    dirNow = IntVec3.up;
                }

                // A segment that continues the previous direction replaces the last kept point, so
                // a straight run keeps only its ends. For example, flat x 0, 1, 2 at equal y gives
                // right then right, so the point at 1 is replaced by 2 and [0, 2] remains. dirPrev
                // starts at zero, which never matches, so the second point is always kept.
                if (dirNow == dirPrev)
                {
                    temp[temp.Count - 1] = points[i];
                }
                else
                {
                    temp.Add(points[i]);
                }

                dirPrev = dirNow;
            }

            // The list is rewritten in ascending stepTime order, the reverse of the sort.
            points.Clear();
            for (int i = 0; i < temp.Count; i++) points.Add(temp[i]);
        }

        CustomPools.ListPool<PathBreadcrumb>.Release(temp);
    }

    /// <summary>
    /// Recursive walk over (flat cell, face normal) pairs. cPos is the cell stood on, pPos the cell
    /// arrived from, cNormal the face walked on, and retVal the ids the caller has already reached.
    /// Returns retVal ORed with every id reached from here, so a result different from retVal means
    /// this branch found something new.
    /// </summary>
    private int TryDoStep(IntVec3 cPos, IntVec3 pPos, IntVec3 cNormal, float stepTime, int retVal, List<PathBreadcrumb> path)
    {
        // The flat position raised to the cell's top depth. Offset by half the normal, it gives
        // the face centre stored in the point lists.
        Vector3 testVec = new Vector3(cPos.x, cPos.y, SampleFlatGridDepth(cPos));

        for (int c = 1; c < checkpoints.Count; c++)
        {
            if (cPos == pPos)
            {
                break;
            }

            IntVec3 chFlatPos = Utils.GetFlatCoords(checkpoints[c].position);
            bool isDifferentDepth = SampleFlatGridDepth(cPos) != Utils.GetFlatDepth(checkpoints[c].position);
            // A checkpoint counts when x,y, normal and depth all match. Its breadcrumb sits 0.8
            // units out along the normal and is flagged as a checkpoint.
            if (chFlatPos.x == cPos.x && chFlatPos.y == cPos.y) //if position is the same
            {
                if (Utils.GetFlatCoords(checkpoints[c].normal) == cNormal && !isDifferentDepth) //and one of the normals match
                {
                    retVal |= checkpoints[c].id;
                    path.Add(new PathBreadcrumb { position = Utils.GetWorldCoords(cPos) + (Vector3)Utils.GetWorldCoords(cNormal) * 0.8f, stepTime = stepTime + StepTime, isCheckpoint = true });

                    if (!IsFlatGridNormalMarkedSecondary(cPos, cNormal))
                    {
                        MarkFlatGridNormalSecondary(cPos, cNormal);
                        fullPathPoints.Add(Utils.GetWorldCoords(testVec + (Vector3)cNormal * 0.5f));
                        fullPathNormals.Add(Utils.GetWorldCoords(cNormal));
                    }
                }
            }
        }

        if (FlatVec.FacesBack(cNormal))
        {
            return retVal; //further steps would introduce movement on the axis that has been blocked, there's no need to explore
        }

        stepTime += StepTime;
        // Depth cap: once stepTime passes 30, this branch stops.
        if (stepTime > 30f) return retVal;

        // Each (cell, normal) pair is explored once per search. The first visit records the face
        // in the buffer set being written, but only if the cell holds a block.
        if (!IsFlatGridNormalMarked(cPos, cNormal))
        {
            MarkFlatGridNormal(cPos, cNormal);

            Block block = GetFlatGridBlock(cPos);
            if (block != null)
            {
                if (pathSwapFlag)
                {
                    partialPathPointsB.Add(Utils.GetWorldCoords(testVec + (Vector3)cNormal * 0.5f));
                    partialPathNormalsB.Add(Utils.GetWorldCoords(cNormal));
                    partialPathBlocksB.Add(block);
                    // Storing the rotation lets IsPartialPathValid notice a block that was turned
                    // in place.
                    partialPathBlockRotationsB.Add(new IntVec3(block.transform.localEulerAngles));
                }
                else
                {
                    partialPathPointsA.Add(Utils.GetWorldCoords(testVec + (Vector3)cNormal * 0.5f));
                    partialPathNormalsA.Add(Utils.GetWorldCoords(cNormal));
                    partialPathBlocksA.Add(block);
                    partialPathBlockRotationsA.Add(new IntVec3(block.transform.localEulerAngles));
                }
            }
        }
        else
        {
            return retVal; //no need to proceed, path already walked
        }

        //forward, back, right, left, up or down


        bool neighbors = false;

        // Counts successful branches. The first extends the caller's list; later ones get pooled
        // lists that are added to Paths on success and released otherwise.
        int branch = 0;
        for (int i = 0; i < FlatVec.Directions.Length; i++)
        {
            if (IsFlatMoveValid(cPos, pPos, cNormal, FlatVec.Directions[i]))
            {
                if (debugPath)
                {
                    Vector3 chPos = Utils.GetWorldCoords((Vector3)cPos + (Vector3)cNormal * 0.8f);
                    DebugOverlay.AddPoint(chPos, Color.red);
                }

                neighbors = true;

                if (branch > 0)
                {
                    path = CustomPools.ListPool<PathBreadcrumb>.Get();
                }

                var fVec = cPos + FlatVec.Directions[i];
                // The recursion runs before this cell's breadcrumb is added, so each list holds
                // its breadcrumbs in reverse walk order.
                int stepsRet = TryDoStep(fVec, cPos, cNormal, stepTime, retVal, path);
                if (stepsRet != retVal)
                {
                    if (branch > 0) Paths.Add(path);

                    branch++;

                    // This cell's breadcrumb and full-path face are recorded only when the branch
                    // through it reached a new checkpoint.
                    path.Add(new PathBreadcrumb { position = Utils.GetWorldCoords((Vector3)cPos + (Vector3)cNormal * 0.8f), stepTime = stepTime });

                    if (!IsFlatGridNormalMarkedSecondary(cPos, cNormal))
                    {
                        MarkFlatGridNormalSecondary(cPos, cNormal);
                        fullPathPoints.Add(Utils.GetWorldCoords(testVec + (Vector3)cNormal * 0.5f));
                        fullPathNormals.Add(Utils.GetWorldCoords(cNormal));
                    }
 
                    retVal |= stepsRet;
                }
                else if (branch > 0)
                {
                    CustomPools.ListPool<PathBreadcrumb>.Release(path);
                }
            }
        }

        // Climbing and stepping down are tried only where no flat move exists.
        if (neighbors)
        {
            return retVal;
        }

        var dir = (cPos - pPos);

        if (dir == IntVec3.zero)
        {
            // A dead end on the start call returns 0 rather than retVal.
            return 0; //if both positions are the same, and this position is valid, we reached the starting checkpoint
        }

        // Climb target: one cell further in the arrival direction and one cell along the normal.
        // The walk continues there on the face pointing back against the direction of travel.
        var climbPos = cPos + dir + cNormal;

        bool climbPosValid = IsClimbValid(cPos, climbPos, cNormal);
        bool hasBranched = false;
        if (climbPosValid)
        {
            hasBranched = true;
            if (debugPath)
            {
                Vector3 addPos = Utils.GetWorldCoords((Vector3)cPos + (Vector3)cNormal * 0.8f + (Vector3)dir * 0.2f);
                DebugOverlay.AddPoint(addPos, Color.red);
            }

            // Subtracting StepTime * 0.6 means that, once TryDoStep adds StepTime, the climb costs
            // 0.06 instead of 0.15. Its breadcrumb is timed 0.03 after this step.
            var stepRet = TryDoStep(climbPos, cPos + dir, -dir, stepTime - StepTime * 0.6f, retVal, path);
            if (stepRet != retVal)
            {
                Vector3 chPos = Utils.GetWorldCoords((Vector3)cPos + (Vector3)cNormal * 0.8f + (Vector3)dir * 0.2f);
                path.Add(new PathBreadcrumb { position = chPos, stepTime = stepTime + StepTime * 0.2f });

                if (!IsFlatGridNormalMarkedSecondary(cPos, cNormal))
                {
                    MarkFlatGridNormalSecondary(cPos, cNormal);
                    fullPathPoints.Add(Utils.GetWorldCoords(testVec + (Vector3)cNormal * 0.5f));
                    fullPathNormals.Add(Utils.GetWorldCoords(cNormal));
                }

                retVal |= stepRet;
            }
        }

        // A valid climb ends this cell whether or not it reached anything. The step down is tried
        // only when the climb is not valid.
        if (hasBranched)
            return retVal;


        //down occlusion

        var climbDown = cPos + cNormal;

        if (debugPath)
        {
            Vector3 chPos = Utils.GetWorldCoords((Vector3)cPos + (Vector3)cNormal * 0.8f + (Vector3)dir * 0.8f);
            DebugOverlay.AddPoint(chPos, Color.red);
        }

        // The step down stays in the same cell but turns onto the face pointing along the arrival
        // direction, with the cell along the current normal as the previous position. Passing
        // stepTime + 0.09 makes it 0.24 later once TryDoStep adds StepTime, and its breadcrumb
        // sits 0.8 along that direction at +0.12.
        var stepDownRet = TryDoStep(cPos, climbDown, dir, stepTime + StepTime * 0.6f, retVal, path);
        if (stepDownRet != retVal)
        {
            Vector3 chPos = Utils.GetWorldCoords((Vector3)cPos + (Vector3)cNormal * 0.8f + (Vector3)dir * 0.8f);
            path.Add(new PathBreadcrumb { position = chPos, stepTime = stepTime + StepTime * 0.8f });

            if (!IsFlatGridNormalMarkedSecondary(cPos, cNormal))
            {
                MarkFlatGridNormalSecondary(cPos, cNormal);
                fullPathPoints.Add(Utils.GetWorldCoords(testVec + (Vector3)cNormal * 0.5f));
                fullPathNormals.Add(Utils.GetWorldCoords(cNormal));
            }

            retVal |= stepDownRet;
        }

        return retVal;
    }

    /// <summary>
    /// s1 is the current top, s2 the climb target, sn the cell one step along the normal from here,
    /// and sc the cell in between (cPos + dir). When the two cells do not overlap, the climb needs
    /// a target block and fails if sc is above s1 or sn is above s2. When they overlap, only depth
    /// order is checked: a smaller target depth for back-facing normals, a larger one otherwise.
    /// </summary>
    private bool IsClimbValid(IntVec3 cPos, IntVec3 climbPos, IntVec3 cNormal)
    {
        var s1 = SampleFlatGridDepth(cPos);
        var s2 = SampleFlatGridDepth(climbPos);
        var sn = SampleFlatGridDepth(cPos + cNormal);
        var sc = SampleFlatGridDepth(climbPos - cNormal);

        bool climbExists = s2 != short.MinValue;
        bool somethingInTheWay = sc > s1 || sn > s2;

        if (!AreIntersecting(climbPos, cPos))
        {
            return climbExists && !somethingInTheWay;
        }

        if (FlatVec.FacesBack(cNormal))
        {
            return s2 < s1;
        }
        else
        {
            return s1 < s2;
        }
    }

    /// <summary>
    /// True when b - a is within one cell on both flat axes and is not an opposite-sign diagonal; z
    /// is ignored. For example, (0,1) and (1,1) give true, while (1,-1) and (2,0) give false.
    /// </summary>
    private bool AreIntersecting(IntVec3 a, IntVec3 b)
    {
        IntVec3 diffVec = b - a;

        if (Mathf.Abs(diffVec.x) > 1 || Mathf.Abs(diffVec.y) > 1) return false;

        if (diffVec.x == 0 || diffVec.y == 0) return true;

        return Mathf.Sign(diffVec.x) == Mathf.Sign(diffVec.y);
    }

    private bool IsFlatMoveValid(IntVec3 cPos, IntVec3 pPos, IntVec3 cNormal, IntVec3 movVec)
    {
        // A move along the normal's own axis is rejected.
        if (cNormal == FlatVec.Right || cNormal == FlatVec.Left)
        {
            if (movVec == FlatVec.Right || movVec == FlatVec.Left) return false; //move along one axis is impossible if there's a block right & left of this position.
        }

        if (cNormal == FlatVec.Up || cNormal == FlatVec.Down)
        {
            if (movVec == FlatVec.Up || movVec == FlatVec.Down) return false; //move along one axis is impossible if there's a block right & left of this position.
        }

        if (cNormal == FlatVec.Forward || cNormal == FlatVec.Back)
        {
            if (movVec == FlatVec.Forward || movVec == FlatVec.Back) return false; //move along one axis is impossible if there's a block right & left of this position.
        }

        var feetPos = cPos + movVec;

        // Moving back to the previous cell is rejected, which stops the walk from bouncing
        // straight back.
        if (feetPos == pPos)
        {
            return false;
        }

        var f1 = SampleFlatGridDepth(feetPos);
        // The target cell must hold a block.
        if (f1 == short.MinValue)
        {
            return false;
        }

        bool movePossible;
        var depth = SampleFlatGridDepth(cPos);
        // Depth order: back-facing moves need a smaller target depth and other moves a larger one,
        // so equal depths never pass. For example, moving Right from depth 3 needs a target top of
        // at least 4.
        if (FlatVec.FacesBack(movVec))
        {
            movePossible = f1 < depth;
        }
        else
        {
            movePossible = depth < f1;
        }

        if (!movePossible)
        {
            return false;
        }

        var spPos = cPos + movVec;
        // The cell one step along the normal from the target blocks the move when its depth lies
        // beyond the target's in the normal's direction: greater for non-back-facing normals,
        // smaller for back-facing ones. An empty cell never blocks.
        var f0 = SampleFlatGridDepth(spPos + cNormal);

        bool occludedNormal = false;
        if (f0 != short.MinValue)
        {
            if (FlatVec.FacesBack(cNormal))
            {
                occludedNormal = (f0 < f1);
            }
            else
            {
                occludedNormal = (f1 < f0);
            }
        }

        return !occludedNormal; //return invalid move if it's occluded by what's ahead on the current normal.
    }

    /// <summary>
    /// Turns each stored point into a unit quad in its face, with corners at ±0.5 on the two axes
    /// perpendicular to the normal. Points and normals are read by index, so the two lists must
    /// have the same length.
    /// </summary>
    private void BuildPathMeshInternal(MeshBuilder mb, List<Vector3> pathPoints, List<IntVec3> pathNormals)
    {
        mb.Clear();
        List<Vector3> m_pathPoints = pathPoints;
        List<IntVec3> m_pathNormals = pathNormals;

        // The whole mesh is shifted 0.01 toward the camera so it draws over the block faces it
        // lies on.
        var offset = -0.01f * GameManager.Instance.MainCamera.transform.forward;
        for (int i = 0; i < m_pathPoints.Count; i++)
        {
            utilityList.Clear();
            // The corners are listed in order around the square, so AddQuad receives them as a
            // loop.
            if (m_pathNormals[i] == IntVec3.right)
            {
                utilityList.Add(m_pathPoints[i] + new Vector3(0f, -0.5f, -0.5f) + offset);
                utilityList.Add(m_pathPoints[i] + new Vector3(0f, 0.5f, -0.5f) + offset);
                utilityList.Add(m_pathPoints[i] + new Vector3(0f, 0.5f, 0.5f) + offset);
                utilityList.Add(m_pathPoints[i] + new Vector3(0f, -0.5f, 0.5f) + offset);
            }
            else if (m_pathNormals[i] == IntVec3.up)
            {
                utilityList.Add(m_pathPoints[i] + new Vector3(-0.5f, 0f, -0.5f) + offset);
                utilityList.Add(m_pathPoints[i] + new Vector3(-0.5f, 0f, 0.5f) + offset);
                utilityList.Add(m_pathPoints[i] + new Vector3(0.5f, 0f, 0.5f) + offset);
                utilityList.Add(m_pathPoints[i] + new Vector3(0.5f, 0f, -0.5f) + offset);
            }
            else if (m_pathNormals[i] == IntVec3.back)
            {
                utilityList.Add(m_pathPoints[i] + new Vector3(-0.5f, -0.5f, -0.0f) + offset);
                utilityList.Add(m_pathPoints[i] + new Vector3(-0.5f, 0.5f, -0.0f) + offset);
                utilityList.Add(m_pathPoints[i] + new Vector3(0.5f, 0.5f, -0.0f) + offset);
                utilityList.Add(m_pathPoints[i] + new Vector3(0.5f, -0.5f, -0.0f) + offset);
            }

            mb.AddQuad(utilityList);
        }
    }
}
