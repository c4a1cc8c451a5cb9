/*
 * Static helpers: a Transform extension that resets local position, rotation and scale. Also
 * paired IntVec3 and Vector3 linear maps between world coordinates and a flat coordinate space,
 * whose third component is the depth GetFlatDepth returns.
 */
using UnityEngine;

public static class Utils
{
    public static void ResetTransform(this Transform transform)
    {
        transform.localPosition = Vector3.zero;
        transform.localRotation = Quaternion.identity;
        transform.localScale = Vector3.one;
    }

    public static IntVec3 GetFlatCoords(IntVec3 worldPos)
    {
        // Example: world (1,2,3) gives flat (1+3, 2+3, 1+2−3) = (4,5,0).
        return new IntVec3(worldPos.x + worldPos.z, worldPos.y + worldPos.z, worldPos.x + worldPos.y - worldPos.z);
    }

    public static Vector3 GetFlatCoords(Vector3 worldPos)
    {
        return new Vector3(worldPos.x + worldPos.z, worldPos.y + worldPos.z, worldPos.x + worldPos.y - worldPos.z);
    }

    public static int GetFlatDepth(IntVec3 worldPos)
    {
        return worldPos.x + worldPos.y - worldPos.z;
    }

    public static float GetFlatDepth(Vector3 worldPos)
    {
        return worldPos.x + worldPos.y - worldPos.z;
    }

    public static bool FacesBack(IntVec3 vector)
    {
        // True only for the three unit vectors forward, left and down.
        return vector == IntVec3.forward || vector == IntVec3.left || vector == IntVec3.down;
    }

    public static IntVec3 GetWorldCoords(IntVec3 flatCoords)
    {
        // Inverse of GetFlatCoords: flat (4,5,0) gives ((8−5+0)/3, (−4+10+0)/3, (4+5−0)/3) =
        // (1,2,3). Integer division truncates toward zero for triples that no whole world position
        // produces.
        return new IntVec3((2 * flatCoords.x - flatCoords.y + flatCoords.z) / 3, (-flatCoords.x + 2 * flatCoords.y + flatCoords.z) / 3, (flatCoords.x + flatCoords.y - flatCoords.z) / 3);
    }

    public static Vector3 GetWorldCoords(Vector3 flatCoords)
    {
        return new Vector3((2f * flatCoords.x - flatCoords.y + flatCoords.z) / 3f, (-flatCoords.x + 2f * flatCoords.y + flatCoords.z) / 3f, (flatCoords.x + flatCoords.y - flatCoords.z) / 3f);
    }
}
