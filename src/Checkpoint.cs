using System;

/// <summary>
/// A marked face of a block cell. Ids are single bits (1, 2, 4 ...) so reached checkpoints can be
/// OR-ed together; id 0 is the start point.
/// </summary>
[Serializable]
public class Checkpoint {
    public IntVec3 position;
    public IntVec3 normal;
    public int id;
}
