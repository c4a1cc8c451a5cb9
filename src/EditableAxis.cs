/*
 * Builds and drives one level-editor axis attached to a block: either a rotation axis marked by
 * flat cylinder pivots, or a translation axis marked by one or two arrow handles. The overload
 * that takes a SerializableAxis picks the rotation or translation overload from the stored
 * movement type. Both of those parent a new "Axis" object under the given transform and add this
 * component to it. Clicked then rotates the enclosing EditableBlock 90 degrees, or slides it out
 * and back while flipping the arrows. GetSerializableAxis writes the state back in the form the
 * first Create reads.
 */
using System;
using System.ComponentModel;
using UnityEngine;

public class EditableAxis : MonoBehaviour {
    public IntVec3 direction;
    /// <summary>
    /// Only the translation overload of Create sets this, so rotation axes keep 0; Clicked
    /// multiplies the direction by it.
    /// </summary>
    private int translationDistance;
    /// <summary>
    /// UpdateTweakedPosition acts only on 0, 1 or -1; any other value leaves the axis position
    /// unchanged.
    /// </summary>
    public int arrowTweak;
    /// <summary>
    /// True while the block sits at its translated position; each translation click toggles it.
    /// </summary>
    public bool isMoved;
    public Axis.MovementTypes MovementType { get; private set; }
    public Axis.TranslationHandleVisibility HandleVisibility { get; private set; }
    /// <summary>
    /// Stays null when the handle visibility excludes it, which is why SetMoved and Clicked
    /// null-check both handles.
    /// </summary>
    private GameObject translationHandleA;
    private GameObject translationHandleB;

    public static EditableAxis Create(Transform parent, SerializableAxis serializableAxis) {
        switch (serializableAxis.movementType) {
            case Axis.MovementTypes.Rotation: return Create(parent, serializableAxis.directionVector);
            case Axis.MovementTypes.Translation:
                return Create(parent, serializableAxis.directionVector, serializableAxis.translationDistance,
                    serializableAxis.translationHandleVisibility, serializableAxis.arrowTweak);
            // Any movement type other than Rotation or Translation throws here.
            default: throw new InvalidEnumArgumentException();
        }
    }

    public static EditableAxis Create(Transform parent, IntVec3 direction) {
        var axisObject = new GameObject("Axis");
        axisObject.transform.parent = parent.transform;
        Utils.ResetTransform(axisObject.transform);

        var newEditableAxis = axisObject.AddComponent<EditableAxis>();
        newEditableAxis.MovementType = Axis.MovementTypes.Rotation;
        newEditableAxis.direction = direction;

        // The EditableBlock is searched from the parent upward, and one pivot cylinder is placed
        // at each position it returns.
        var sampledAxis = parent.GetComponentInParent<EditableBlock>().SampleAxis(direction);

        for (var i = 0; i < sampledAxis.Count; ++i) {
            var pivotHelper = GameObject.CreatePrimitive(PrimitiveType.Cylinder);
            pivotHelper.layer = LayerMask.NameToLayer("Handles");

            pivotHelper.transform.parent = axisObject.transform;
            pivotHelper.transform.localPosition = sampledAxis[i];
            // A 0.15 by 0.01 by 0.15 scale squashes the cylinder into a thin disc.
            pivotHelper.transform.localScale = new Vector3(0.15f, 0.01f, 0.15f);
            // The cylinder's long axis is its local up, so turning up onto the direction makes the
            // disc lie across the axis; this sets world rotation, not local rotation.
            pivotHelper.transform.rotation =
                Quaternion.FromToRotation(Vector3.up, direction);

            pivotHelper.GetComponent<MeshRenderer>().material = LevelEditorManager.EditorHandleMaterial;
            // The capsule collider is swapped for a box collider of 5 by 1 by 5 local units, which
            // becomes 0.75 by 0.01 by 0.75 after the disc scale.
            Destroy(pivotHelper.GetComponent<CapsuleCollider>());
            var bc = pivotHelper.AddComponent<BoxCollider>();

            bc.center = Vector3.zero;
            bc.size = new Vector3(5f, 1f, 5f);
            // The box collider starts disabled and is switched on only through
            // ToggleColliders(true).
            bc.enabled = false;
        }

        return newEditableAxis;
    }

    public static EditableAxis Create(Transform parent, IntVec3 direction, int translationDistance,
        Axis.TranslationHandleVisibility handleVisibility, int arrowTweak) {
        var axisObject = new GameObject("Axis");
        axisObject.transform.parent = parent.transform;
        Utils.ResetTransform(axisObject.transform);

        var newEditableAxis = axisObject.AddComponent<EditableAxis>();
        newEditableAxis.MovementType = Axis.MovementTypes.Translation;
        newEditableAxis.direction = direction;
        newEditableAxis.translationDistance = translationDistance;
        newEditableAxis.HandleVisibility = handleVisibility;

        if (handleVisibility == Axis.TranslationHandleVisibility.HandleA || handleVisibility == Axis.TranslationHandleVisibility.Both) {
            var translationHandle = Instantiate(LevelEditorManager.Instance.translationArrowPrefab);
            newEditableAxis.translationHandleA = translationHandle;
            translationHandle.transform.parent = axisObject.transform;
            translationHandle.transform.localPosition = Vector3.zero;
            translationHandle.transform.localRotation = GetTranslationArrowRotationA(direction);
            translationHandle.GetComponent<TranslationArrow>().SetMaterial(LevelEditorManager.EditorHandleMaterial);

            // This disables every BoxCollider under the axis, including any inside the arrow
            // prefab; the second call after handle B covers that handle too.
            newEditableAxis.ToggleColliders(false);
        }

        if (handleVisibility == Axis.TranslationHandleVisibility.HandleB || handleVisibility == Axis.TranslationHandleVisibility.Both) {
            var translationHandle = Instantiate(LevelEditorManager.Instance.translationArrowPrefab);
            newEditableAxis.translationHandleB = translationHandle;
            translationHandle.transform.parent = axisObject.transform;
            translationHandle.transform.localPosition = Vector3.zero;
            translationHandle.transform.localRotation = GetTranslationArrowRotationB(direction);
            translationHandle.GetComponent<TranslationArrow>().SetMaterial(LevelEditorManager.EditorHandleMaterial);

            newEditableAxis.ToggleColliders(false);
        }

        newEditableAxis.arrowTweak = arrowTweak;
        // Position is applied only after arrowTweak is stored, and only for translation axes,
        // because the rotation overload never calls this.
        newEditableAxis.UpdateTweakedPosition();

        return newEditableAxis;
    }

    public void UpdateTweakedPosition() {
        // Example: with direction (0,1,0) and arrowTweak 1, the axis moves to local (0,0.5,0),
        // half a unit along its direction; -1 gives (0,-0.5,0).
        switch (arrowTweak) {
            case 0: {
                transform.localPosition = Vector3.zero;
                break;
            }
            case 1: {
                transform.localPosition =
                    0.5f * (Vector3) direction;
                break;
            }
            case -1: {
                transform.localPosition =
                    -0.5f * (Vector3) direction;
                break;
            }
        }
    }

    public void ToggleColliders(bool state) {
        var boxColliders = GetComponentsInChildren<BoxCollider>();
        foreach (var bc in boxColliders) bc.enabled = state;
    }

    /// <summary>
    /// Passing true flips both arrows 180 degrees, as a translation click does; passing false only
    /// clears the flag and leaves the arrows as they are.
    /// </summary>
    public void SetMoved(bool state) {
        isMoved = state;

        if (!state) return;

        if (translationHandleA != null) translationHandleA.transform.Rotate(0f, 0f, 180f, Space.Self);
        if (translationHandleB != null) translationHandleB.transform.Rotate(0f, 0f, 180f, Space.Self);
    }

    /// <summary>
    ///     Handles this kind of axis click, manages physical movement, either rotation or translation.
    /// </summary>
    public void Clicked() {
        switch (MovementType) {
            case Axis.MovementTypes.Rotation: {
                // The block turns 90 degrees about the direction in its own local space, so four
                // clicks bring it back.
                GetComponentInParent<EditableBlock>().transform.Rotate(direction, 90f, Space.Self);
                break;
            }
            // The block moves by direction times translationDistance in local space, or back again
            // when isMoved is set. Example: direction (1,0,0) with distance 3 moves +3 on x, and
            // the next click moves -3.
            case Axis.MovementTypes.Translation: {
                //move body
                if (isMoved)
                    GetComponentInParent<EditableBlock>().transform.Translate(-direction * translationDistance,
                        Space.Self);
                else
                    GetComponentInParent<EditableBlock>().transform.Translate(direction * translationDistance,
                        Space.Self);

                // Each arrow spins 180 degrees about its local z so it points the way the next
                // click will move.
                if (translationHandleA != null) translationHandleA.transform.Rotate(0f, 0f, 180f, Space.Self);
                if (translationHandleB != null) translationHandleB.transform.Rotate(0f, 0f, 180f, Space.Self);
                isMoved = !isMoved;
                break;
            }
            default: {
                throw new ArgumentOutOfRangeException();
            }
        }
    }

    /// <summary>
    /// Rotation axes serialize translationDistance 0 and whatever HandleVisibility was left at its
    /// default.
    /// </summary>
    public SerializableAxis GetSerializableAxis() {
        var serializableAxis = new SerializableAxis();

        serializableAxis.directionVector = direction;
        serializableAxis.movementType = MovementType;
        serializableAxis.translationDistance = translationDistance;
        serializableAxis.arrowTweak = arrowTweak;

        serializableAxis.translationHandleVisibility = HandleVisibility;
        return serializableAxis;
    }

    /// <summary>
    /// Gives an offset across the axis: back for the x and y axes, right for the z axis; anything
    /// other than the six unit directions throws.
    /// </summary>
    private static Vector3 GetTranslationArrowOffsetA(IntVec3 dirVec) {
        if (dirVec == IntVec3.right || dirVec == IntVec3.left || dirVec == IntVec3.up || dirVec == IntVec3.down)
            return IntVec3.back;
        if (dirVec == IntVec3.forward || dirVec == IntVec3.back) return IntVec3.right;
        throw new ArgumentException("This is not proper direction vector!");
    }

    /// <summary>
    /// Gives right for the y axis and up for the x and z axes; any other vector throws.
    /// </summary>
    private static Vector3 GetTranslationArrowOffsetB(IntVec3 dirVec) {
        if (dirVec == IntVec3.right || dirVec == IntVec3.left || dirVec == IntVec3.forward || dirVec == IntVec3.back)
            return IntVec3.up;
        if (dirVec == IntVec3.up || dirVec == IntVec3.down) return IntVec3.right;
        throw new ArgumentException("This is not proper direction vector!");
    }

    /// <summary>
    /// Fixed arrow orientations for each of the six unit directions; any other vector throws, so
    /// the translation Create accepts only these directions.
    /// </summary>
    private static Quaternion GetTranslationArrowRotationA(IntVec3 dirVec) {
        if (dirVec == IntVec3.up) return Quaternion.Euler(0f, 180, 90);
        if (dirVec == IntVec3.down) return Quaternion.Euler(0f, 180, -90);
        if (dirVec == IntVec3.right) return Quaternion.Euler(0f, 180, 180);
        if (dirVec == IntVec3.left) return Quaternion.Euler(0f, 180, 0);
        if (dirVec == IntVec3.forward) return Quaternion.Euler(180, -90, 0);
        if (dirVec == IntVec3.back) return Quaternion.Euler(180, -90, 180);
        throw new ArgumentException("This is not proper direction vector!");
    }

    /// <summary>
    /// Orientation for the second arrow, looked up per direction in the same way as handle A.
    /// </summary>
    private static Quaternion GetTranslationArrowRotationB(IntVec3 dirVec) {
        if (dirVec == IntVec3.up) return Quaternion.Euler(0f, 90, 90);
        if (dirVec == IntVec3.down) return Quaternion.Euler(0f, 90, -90);
        if (dirVec == IntVec3.right) return Quaternion.Euler(-90, 0, 0);
        if (dirVec == IntVec3.left) return Quaternion.Euler(-90, 0, 180);
        if (dirVec == IntVec3.forward) return Quaternion.Euler(-90, 0, -90);
        if (dirVec == IntVec3.back) return Quaternion.Euler(-90, 0, 90);
        throw new ArgumentException("This is not proper direction vector!");
    }
}
