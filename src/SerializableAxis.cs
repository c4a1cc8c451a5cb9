using System;

/// <summary>
/// Axis is serializableby flattening it and serializing the flattened version
/// </summary>
[Serializable]
public class SerializableAxis
{
    /// <summary>
    /// Flat copy of an Axis's construction data; isMoved is not stored here and goes to the Axis
    /// constructor separately.
    /// </summary>
    public Axis.MovementTypes movementType;
    public IntVec3 directionVector;
    public int translationDistance;
    public int arrowTweak;
    public Axis.TranslationHandleVisibility translationHandleVisibility;
}
