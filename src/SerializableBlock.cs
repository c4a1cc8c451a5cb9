using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Saved form of a block. Cells, axes and checkpoints are built around the pivot in the solved
/// pose; startRotation and startPositionOffset then give the shuffled pose the level starts in.
/// </summary>
[Serializable]
public class SerializableBlock {
    public IntVec3 pivot;
    public List<IntVec3> cells;
    public List<SerializableAxis> axes;
    public List<Checkpoint> checkpoints;
    public int depthOffset;
    public IntVec3 startPositionOffset;
    public Quaternion startRotation = Quaternion.identity;
    public bool isRemovable;
}
