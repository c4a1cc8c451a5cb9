using UnityEngine;

/// <summary>
/// One control point of a found path: where it is, when the path animation reaches it, and
/// whether it ends on a checkpoint.
/// </summary>
public struct PathBreadcrumb {
    public Vector3 position;
    public float stepTime;
    public bool isCheckpoint;
}
