/*
 * Models one move a Block can make: a 90-degree turn about DirectionVector in the block's own
 * frame, or a shift of translationDistance along DirectionVector that toggles between two
 * positions through isMoved. Each constructor passes the axis to GameManager and subscribes its
 * own start and completion handlers. DoMove raises OnMoveStarted and runs a LeanTween; the tween's
 * completion raises OnMoveCompleted, which clears IsMoving and snaps the parent to the stored
 * target. CreateHandle builds clickable handles whose AxisContainer points back here, and
 * IsVisible decides by raycasts whether one can be hit.
 */
using System;
using UnityEngine;

public class Axis
{
    #region Public Enums

    /// <summary>
    /// What type of movement will block do on bouding axis
    /// </summary>
    public enum MovementTypes
    {
        Rotation,
        Translation
    }

    /// <summary>
    /// Axis handler visibility after two blocwith axis connected typy were concatenated
    /// </summary>
    public enum TranslationHandleVisibility
    {
        /// <summary>
        /// Move based both sides so it will be even
        /// </summary>
        Both,
        /// <summary>
        /// Move only block A
        /// </summary>
        HandleA,
        /// <summary>
        /// Move only block B
        /// </summary>
        HandleB,
    }

    #endregion

    #region Events

    /// <summary>
    /// Executed every time when translation on axis is completed
    /// </summary>
    public event Action<Axis> OnMoveCompleted;

    /// <summary>
    /// Executed every time when translation on axis is started
    /// </summary>
    public event Action<Axis> OnMoveStarted;

    #endregion

    #region Serialize Fields

    public MovementTypes MovementType
    {
        get { return movementType; }
    }

    /// <summary>
    /// What directioon block will move when translation/rotation happens
    /// </summary>
    public IntVec3 DirectionVector { get; private set; }

    /// <summary>
    /// Set to true by HandleOnMoveStarted and back to false by HandleOnMoveCompleted, so it covers
    /// only animated moves from DoMove; the immediate methods never change it.
    /// </summary>
    public bool IsMoving { get; private set; }

    #endregion

    #region Fields

    private readonly MovementTypes movementType;
    private readonly Block parent;
    /// <summary>
    /// Units moved per translation along DirectionVector; the rotation constructor sets it to 0 and
    /// the rotation branches never read it.
    /// </summary>
    private readonly int translationDistance;
    /// <summary>
    /// Read from serialized data only, so the other constructors leave it 0; in
    /// CreateTranslationHandle a value of 1 shifts the handle group half a unit along
    /// DirectionVector, -1 half a unit against it, and any other value leaves the group on the
    /// block.
    /// </summary>
    private readonly int arrowTweak;
    /// <summary>
    /// The rotation constructor leaves this at its default, Both, the enum's first value; only
    /// translation handles read it.
    /// </summary>
    private readonly TranslationHandleVisibility translationHandleVisibility;

    /// <summary>
    /// True while the block sits at its shifted position; it picks the sign of the next
    /// translation, flips after each one, and makes freshly created arrows point the reversed way.
    /// </summary>
    private bool isMoved;

    private float tweenTargetValue;
    /// <summary>
    /// Targets computed in DoMove and written back by HandleOnMoveCompleted, so the transform ends
    /// exactly on the computed value rather than wherever the eased tween stopped.
    /// </summary>
    private Quaternion targetRotation;
    private Vector3 targetPosition;
    private TranslationArrow translationArrowA;
    private TranslationArrow translationArrowB;
    /// <summary>
    /// Allocated on the first IsVisible call and reused by later calls.
    /// </summary>
    private Vector3[] raycastPoints;

    #endregion

    #region Constructors

    /// <summary>
    /// Builds a rotation axis; translationDistance and arrowTweak stay 0 and handle visibility
    /// stays Both.
    /// </summary>
    public Axis(Block parent, IntVec3 directionVector)
    {
        this.parent = parent;

        movementType = MovementTypes.Rotation;
        DirectionVector = directionVector;

        translationDistance = 0;

        GameManager.RegisterAxisHandle(this);

        // The axis subscribes its own handlers before anyone else can, and a multicast delegate
        // calls handlers in subscription order, so IsMoving and the final snap are updated before
        // any handler added later runs.
        OnMoveStarted += HandleOnMoveStarted;
        OnMoveCompleted += HandleOnMoveCompleted;
    }

    public Axis(Block parent, IntVec3 directionVector, int translationDistance,
                TranslationHandleVisibility handleVisibility)
    {
        this.parent = parent;

        movementType = MovementTypes.Translation;
        DirectionVector = directionVector;
        this.translationDistance = translationDistance;
        translationHandleVisibility = handleVisibility;

        GameManager.RegisterAxisHandle(this);

        OnMoveStarted += HandleOnMoveStarted;
        OnMoveCompleted += HandleOnMoveCompleted;
    }

    /// <summary>
    /// Restores an axis from flattened data; passing moved as true starts a translation axis in its
    /// shifted state, so its next move goes back and CreateTranslationHandle points its arrows
    /// reversed.
    /// </summary>
    public Axis(Block parent, SerializableAxis serializedAxis, bool moved = false)
    {
        this.parent = parent;

        movementType = serializedAxis.movementType;
        DirectionVector = serializedAxis.directionVector;
        translationDistance = serializedAxis.translationDistance;
        arrowTweak = serializedAxis.arrowTweak;

        translationHandleVisibility = serializedAxis.translationHandleVisibility;
        isMoved = moved;

        GameManager.RegisterAxisHandle(this);

        OnMoveStarted += HandleOnMoveStarted;
        OnMoveCompleted += HandleOnMoveCompleted;
    }

    #endregion

    #region Public Methods

    /// <summary>
    /// Creates movement handler depending on the type
    /// </summary>
    public void CreateHandle()
    {
        // Each call adds a new HandleGroup child with its own handles under the parent; values
        // outside the two enum members throw.
        switch (movementType)
        {
            case MovementTypes.Rotation:
                CreateRotationHandle();
                break;
            case MovementTypes.Translation:
                CreateTranslationHandle();
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }
    }

    /// <summary>
    /// Checks if the <paramref name="transform" /> is facing back
    /// </summary>
    public bool FacesBack(Transform transform)
    {
        // Returns the negation of Utils.FacesBack, applied to up for rotation discs, whose
        // cylinder axis was aimed along up, and to forward for translation arrows.
        if (movementType == MovementTypes.Rotation)
        {
            return !Utils.FacesBack(new IntVec3(transform.up));
        }

        //Trying to match the translation arrow appearance
        return !Utils.FacesBack(new IntVec3(transform.forward));
    }

    /// <summary>
    /// Checks if handler with <paramref name="transform" /> is visible for player.
    /// We need this for rotation buttos that needs to be turned on and off.
    /// </summary>
    public bool IsVisible(Transform transform)
    {
        // Rejects handles pointing the wrong way with a cheap vector test first, then casts four
        // rays; one ray that reaches the handle is enough to count it as visible.
        var cam = GameManager.Instance.MainCamera;

        if (raycastPoints == null)
        {
            raycastPoints = new Vector3[4]; //We need to check it in 4 points
        }

        //We pick four points on the surface plane for raycast
        //If ray cast target is we are pointing for, we are considering it visible
        switch (movementType)
        {
            case MovementTypes.Rotation:
                // For a unit vector a component below -0.5 means more than 120 degrees from that
                // axis and above 0.5 means within 60 degrees; for example up = (0, -1, 0) gives y
                // = -1 and returns false without any raycast.
                if (transform.up.y < -0.5f || transform.up.x < -0.5f || transform.up.z > 0.5f)
                {
                    return false;
                }

                // Four points 0.25 units either side of the centre in the disc's plane, so a
                // partly covered handle can still register.
                raycastPoints[0] = transform.position + 0.25f * transform.right;
                raycastPoints[1] = transform.position - 0.25f * transform.right;
                raycastPoints[2] = transform.position + 0.25f * transform.forward;
                raycastPoints[3] = transform.position - 0.25f * transform.forward;
                break;
            case MovementTypes.Translation:
                if (transform.forward.y < -0.5f || transform.forward.x < -0.5f || transform.forward.z > 0.5f)
                {
                    return false;
                }

                // Arrows sample along right and up because their facing direction was tested on
                // forward.
                raycastPoints[0] = transform.position + 0.25f * transform.right;
                raycastPoints[1] = transform.position - 0.25f * transform.right;
                raycastPoints[2] = transform.position + 0.25f * transform.up;
                raycastPoints[3] = transform.position - 0.25f * transform.up;
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }

        for (int i = 0; i < 4; i++)
        {
            // Projecting the world point to the screen and back yields a ray from the camera
            // through that point, the same ray a touch there would cast.
            var ray = cam.ScreenPointToRay(cam.WorldToScreenPoint(raycastPoints[i]));

            RaycastHit hit;
            // Limited to 1000 units and GameManager.RaycastLayerMask; if another collider is hit
            // first, that point counts as hidden.
            if (Physics.Raycast(ray, out hit, 1000f, (int) GameManager.RaycastLayerMask))
            {
                //If ray cast target is transform we are pointing for, we are considering it visible
                if (hit.collider.transform == transform)
                {
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Movement doer that will do movement depending on movement type
    /// </summary>
    public void DoMove()
    {
        // Raising OnMoveStarted first sets IsMoving before the tween begins.
        switch (movementType)
        {
            case MovementTypes.Rotation:
                if (OnMoveStarted != null)
                    OnMoveStarted(this);

                // Right-multiplying the current rotation by a 90-degree turn about DirectionVector
                // gives the same local-space result that rotateAroundLocal animates over 0.4
                // seconds.
                targetRotation = parent.transform.rotation * Quaternion.AngleAxis(90, DirectionVector);

                Core.Audio.Play("rotate");

                LeanTween.rotateAroundLocal(parent.gameObject, DirectionVector, 90, 0.4f)
                         .setEase(GameManager.Instance.rotationCurve)
                         .setOnComplete(() =>
                                        {
                                            if (OnMoveCompleted != null)
                                                OnMoveCompleted(this);
                                        });
                break;
            case MovementTypes.Translation:
                if (OnMoveStarted != null)
                    OnMoveStarted(this);

                Core.Audio.Play("move");

                // Arrows animate during the move and swap direction only when
                // HandleOnMoveCompleted runs.
                if (translationArrowA != null)
                    translationArrowA.StartAnimation();

                if(translationArrowB != null)
                    translationArrowB.StartAnimation();

                // Example: distance 2, DirectionVector right, block at (0,0,0) with isMoved false
                // gives target (2,0,0) and sets isMoved; the next call targets (0,0,0) again.
                if (isMoved)
                {
                    targetPosition = parent.transform.position - DirectionVector * translationDistance;

                    LeanTween.move(parent.gameObject, targetPosition, 0.5f)
                             .setEase(GameManager.Instance.translationCurve)
                             .setOnComplete(() =>
                             {
                                 if (OnMoveCompleted != null)
                                     OnMoveCompleted(this);
                             });
                }
                else
                {
                    targetPosition = parent.transform.position + DirectionVector * translationDistance;

                    LeanTween.move(parent.gameObject, targetPosition, 0.5f)
                             .setEase(GameManager.Instance.translationCurve)
                             .setOnComplete(() =>
                             {
                                 if (OnMoveCompleted != null)
                                     OnMoveCompleted(this);
                             });
                }

                // Flipped as soon as the tween starts, so during the move isMoved already
                // describes the destination and GetExpectedPosition predicts the move after it.
                isMoved = !isMoved;
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }
    }

    /// <summary>
    /// Will immediately do the movement without animation
    /// </summary>
    public void DoMoveImmediately()
    {
        // Applies the same change as DoMove instantly, without sound, events or IsMoving;
        // translation uses world space to match DoMove's position arithmetic.
        switch (movementType)
        {
            case MovementTypes.Rotation:
                parent.transform.Rotate(DirectionVector, 90f, Space.Self);
                break;
            case MovementTypes.Translation:
                if (isMoved)
                {
                    parent.transform.Translate(-DirectionVector * translationDistance, Space.World);
                }
                else
                {
                    parent.transform.Translate(DirectionVector * translationDistance, Space.World);
                }

                // No completion handler runs here, so the arrows are swapped directly.
                if (translationArrowA != null)
                    translationArrowA.SwapArrowDirection();

                if (translationArrowB != null)
                    translationArrowB.SwapArrowDirection();

                isMoved = !isMoved;
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }
    }

    /// <summary>
    /// Undo due do the movement without animation
    /// </summary>
    public void DoMoveBackImmediately()
    {
        // Rotation turns -90 degrees to undo a turn; translation is a two-state toggle, so undoing
        // it is the same step as doing it and this branch matches DoMoveImmediately.
        switch (movementType)
        {
            case MovementTypes.Rotation:
                parent.transform.Rotate(DirectionVector, -90f, Space.Self);
                break;
            case MovementTypes.Translation:
                if (isMoved)
                {
                    parent.transform.Translate(-DirectionVector * translationDistance, Space.World);
                }
                else
                {
                    parent.transform.Translate(DirectionVector * translationDistance, Space.World);
                }

                if (translationArrowA != null)
                    translationArrowA.SwapArrowDirection();

                if (translationArrowB != null)
                    translationArrowB.SwapArrowDirection();

                isMoved = !isMoved;
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }
    }

    /// <summary>
    /// Retrives where block will be positioned depending on movement type
    /// Used for calculating positioning before applying animation.
    /// </summary>
    public void GetExpectedPosition(out IntVec3 position, out IntVec3 rotation)
    {
        // Both branches read parent.transform.parent, the block's container, so the block must
        // have one; a rotation keeps the local position, a translation keeps the local rotation.
        IntVec3 rot, pos;
        switch (MovementType)
        {
            case MovementTypes.Rotation:
                // The same 90-degree turn as DoMove, combined with the inverse of the container's
                // rotation, then converted from euler angles.
                rot = new IntVec3((parent.transform.rotation *
                           Quaternion.AngleAxis(90, DirectionVector) *
                           Quaternion.Inverse(parent.transform.parent.rotation)).eulerAngles);

                pos = new IntVec3(parent.transform.localPosition);
                break;
            case MovementTypes.Translation:
                // Uses the same sign rule as DoMove and converts the world target into
                // container-local coordinates with InverseTransformPoint.
                if (isMoved)
                {
                    pos = new IntVec3(parent.transform.parent.InverseTransformPoint(parent.transform.position - 
                                             DirectionVector * translationDistance));
                }
                else
                {
                    pos = new IntVec3(parent.transform.parent.InverseTransformPoint(parent.transform.position + 
                                             DirectionVector * translationDistance));
                }
                rot = new IntVec3(parent.transform.localRotation.eulerAngles);
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }

        position = pos;
        rotation = rot;
    }

    /// <summary>
    /// Retrives rotation where block will be positioned (used when generating level from DB)
    /// Used for calculating rotation before applying animation.
    /// </summary>
    public IntVec3 GetExpectedRotation()
    {
        // Matches the rotation branch of GetExpectedPosition and is computed whatever the movement
        // type.
        return new IntVec3((parent.transform.rotation *
                                   Quaternion.AngleAxis(90, DirectionVector) *
                                   Quaternion.Inverse(parent.transform.parent.rotation)).eulerAngles);

    }

    /// <summary>
    /// Retrives rotation for <paramref name="baseRotation" />
    /// Used when generating level from DB to calculate where block with
    /// <paramref name="baseRotation" /> will rotate.
    /// </summary>
    public IntVec3 GetExpectedRotation(IntVec3 baseRotation)
    {
        // Starts from baseRotation as euler angles instead of the block's current rotation, so
        // predictions can be chained without moving the block; only the container's rotation is
        // read from the scene.
        return new IntVec3((Quaternion.Euler(baseRotation) * 
                                   Quaternion.AngleAxis(90, DirectionVector) * 
                                   Quaternion.Inverse(parent.transform.parent.rotation)).eulerAngles);

    }

    #endregion

    #region Handlers Creators

    /// <summary>
    /// Creates rotation pointers that will be used for rotating the blocks
    /// </summary>
    private void CreateRotationHandle()
    {
        // One disc per point returned by parent.SampleAxis, all under a HandleGroup reset onto the
        // parent.
        GameObject group = new GameObject("HandleGroup");
        group.transform.parent = parent.transform;

        Utils.ResetTransform(group.transform);

        var points = parent.SampleAxis(DirectionVector);
        for (int i = 0; i < points.Count; i++)
        {
            var handle = GameObject.CreatePrimitive(PrimitiveType.Cylinder);
            handle.layer = LayerMask.NameToLayer("Handles");
            handle.transform.parent = group.transform;
            handle.transform.localPosition = points[i];

            // A width of 0.15 and a height of 0.01 turn the cylinder into a thin disc.
            handle.transform.localScale = new Vector3(0.15f, 0.01f, 0.15f);

            // dirVec is flipped when Utils.FacesBack reports the axis facing back; discs then
            // alternate by index, even ones aiming their up at -dirVec and odd ones at +dirVec.
            var dirVec = Utils.FacesBack(DirectionVector) ? -DirectionVector : DirectionVector;

            handle.transform.rotation = Quaternion.FromToRotation(Vector3.up, i % 2 == 0 ? -dirVec : dirVec);
            handle.GetComponent<MeshRenderer>().material = LevelManager.HandleMaterial;

            //Change the cylinder collider to box collider. This way ray cast will detect little higher region around block
            //and the touch area for use will be a bit larger and touch will be happening more often.
            UnityEngine.Object.Destroy(handle.GetComponent<CapsuleCollider>());
            // With the 0.15 by 0.01 scale, a 6 by 1 by 6 box spans about 0.9 by 0.01 by 0.9 units,
            // much wider than the disc itself.
            var collider = handle.AddComponent<BoxCollider>();
            collider.center = Vector3.zero;
            collider.size = new Vector3(6, 1, 6);

            // Lets a raycast hit on the handle reach this axis through CanBeTriggered and Clicked.
            var container = handle.AddComponent<AxisContainer>();
            container.axis = this;
        }
    }

    /// <summary>
    /// Creates translationPointers that will be used for translating the blocks
    /// </summary>
    private void CreateTranslationHandle()
    {
        GameObject group = new GameObject("HandleGroup");
        group.transform.parent = parent.transform;

        Utils.ResetTransform(group.transform);

        if (arrowTweak == 1)
        {
            group.transform.Translate(0.5f * (Vector3)DirectionVector, Space.World);
        }

        if (arrowTweak == -1)
        {
            group.transform.Translate(-0.5f * (Vector3)DirectionVector, Space.World);
        }

        // Arrow A is built for Both and HandleA, arrow B for Both and HandleB, so each visibility
        // value yields one or two arrows.
        if (translationHandleVisibility != TranslationHandleVisibility.HandleB)
        {
            var arrow = UnityEngine.Object.Instantiate(LevelManager.Instance.translationArrowPrefab);
            translationArrowA = arrow.GetComponent<TranslationArrow>();
            translationArrowA.SetMaterial(LevelManager.HandleMaterial);

            arrow.transform.parent = group.transform;
            arrow.transform.localPosition = Vector3.zero;
            // The direction is flipped when isMoved, so an axis restored in its shifted state
            // starts with arrows pointing back.
            arrow.transform.localRotation = GetTranslationArrowRotationA(isMoved ? -DirectionVector : DirectionVector);

            var container = arrow.AddComponent<AxisContainer>();
            container.axis = this;
        }

        if (translationHandleVisibility != TranslationHandleVisibility.HandleA)
        {
            var arrow = UnityEngine.Object.Instantiate(LevelManager.Instance.translationArrowPrefab);
            translationArrowB = arrow.GetComponent<TranslationArrow>();
            translationArrowB.SetMaterial(LevelManager.HandleMaterial);

            arrow.transform.parent = group.transform;
            arrow.transform.localPosition = Vector3.zero;
            arrow.transform.localRotation = GetTranslationArrowRotationB(isMoved ? -DirectionVector : DirectionVector);

            var container = arrow.AddComponent<AxisContainer>();
            container.axis = this;
        }
    }

    #endregion

    #region Event Handlers

    /// <summary>
    /// Runs first among completion handlers: clears IsMoving, snaps to the stored target, and for
    /// translations swaps arrows to point the way the next move will go.
    /// </summary>
    private void HandleOnMoveCompleted(Axis axis)
    {
        IsMoving = false;

        switch (movementType)
        {
            case MovementTypes.Rotation:
                parent.transform.rotation = targetRotation;
                break;
            case MovementTypes.Translation:
                parent.transform.position = targetPosition;

                if(translationArrowA != null)
                    translationArrowA.SwapArrowDirection();

                if(translationArrowB != null)
                    translationArrowB.SwapArrowDirection();

                break;
            default:
                throw new ArgumentOutOfRangeException();
        }
    }

    private void HandleOnMoveStarted(Axis axis)
    {
        IsMoving = true;
    }

    #endregion

    #region Arrow Rotation Retrieval Methods
    /// <summary>
    /// Maps each of the six axis-aligned unit directions to a fixed local rotation for arrow A; any
    /// other vector, zero or diagonal, throws ArgumentException, which CreateTranslationHandle does
    /// not catch.
    /// </summary>
    private Quaternion GetTranslationArrowRotationA(IntVec3 dirVec)
    {
        if (dirVec == IntVec3.up)
        {
            return Quaternion.Euler(0, 180, 90);
        }
        if (dirVec == IntVec3.down)
        {
            return Quaternion.Euler(0, 180, -90);
        }
        if (dirVec == IntVec3.right)
        {
            return Quaternion.Euler(0, 180, 180);
        }
        if (dirVec == IntVec3.left)
        {
            return Quaternion.Euler(0, 180, 0);
        }
        if (dirVec == IntVec3.forward)
        {
            return Quaternion.Euler(180, -90, 0);
        }
        if (dirVec == IntVec3.back)
        {
            return Quaternion.Euler(180, -90, 180);
        }

        throw new ArgumentException("This is not proper direction vector!");
    }

    /// <summary>
    /// Same lookup for arrow B, with its own rotation for each direction.
    /// </summary>
    private Quaternion GetTranslationArrowRotationB(IntVec3 dirVec)
    {
        if (dirVec == IntVec3.up)
        {
            return Quaternion.Euler(0, 90, 90);
        }
        if (dirVec == IntVec3.down)
        {
            return Quaternion.Euler(0, 90, -90);
        }
        if (dirVec == IntVec3.right)
        {
            return Quaternion.Euler(-90, 0, 0);
        }
        if (dirVec == IntVec3.left)
        {
            return Quaternion.Euler(-90, 0, 180);
        }
        if (dirVec == IntVec3.forward)
        {
            return Quaternion.Euler(-90, 0, -90);
        }
        if (dirVec == IntVec3.back)
        {
            return Quaternion.Euler(-90, 0, 90);
        }

        throw new ArgumentException("This is not proper direction vector!");
    }
    #endregion
}
