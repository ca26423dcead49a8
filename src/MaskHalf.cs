/*
 * One half of a two-part mask that slides horizontally between a resting x captured in Awake
 * (minPosition) and a screen-edge limit from ResolutionUpdate or UpdateMaxPosition (maxPosition).
 * It can be placed directly, dragged by a distance, or animated by the Grow and Shrink coroutines,
 * which lerp the inherited newPosition field once per frame. Every movement entry point goes
 * through CancelMove first, so only one grow or shrink coroutine is tracked in ieGrowShrinkMask at
 * a time. The halves mirror each other: for the left half, max x lies below min x, so clamps and
 * drag directions are swapped.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class MaskHalf : Prop
{
    // inspector
    [SerializeField] private bool isLeftHalf;
    [SerializeField] private Prop innerMask;

    /// <summary>
    /// Fraction of maxPosition.x used by NearMax. With a left max.x of -400 the threshold is -360,
    /// so X = -370 already counts as near.
    /// </summary>
    private const float nearMaxTolerance = 0.9f;

    // flags
    private bool hasInnerMask;
    private bool isBeingDragged;
    private bool isGrowing;
    private bool isShrinking;

    // external objects
    private BurlyCamera camera;
    private Collider2D[] colliders;
    private UICamera uiCamera;
    private IEnumerator ieGrowShrinkMask;
    private MeshFilter meshFilter;

    // cached values
    private Vector2 innerMaskMax = new Vector2(60, 0);
    private Vector3 minLocalPosition;
    private Vector3 maxLocalPosition;
    /// <summary>
    /// minPosition is the world position at Awake. maxPosition stays the zero vector until
    /// ResolutionUpdate runs, so AtMax, NearMax and every clamp depend on Start having run first.
    /// </summary>
    private Vector3 minPosition;
    private Vector3 maxPosition;

    // public defaults
    public bool canDragLeft = true;
    public bool canDragRight = true;

    // public properties
    public bool AtStart {
        get {
            // Approximately lets a position reached by lerping still count as exactly at the start
            // despite float drift.
            if (Mathf.Approximately(X, minPosition.x)) {
                return true;
            }
            return false;
        }
    }

    public bool AtMax {
        get {
            if (Mathf.Approximately(X, maxPosition.x)) {
                return true;
            }
            return false;
        }
    }

    public bool NearMax {
        get {
            // Left halves open toward negative x and right halves toward positive x, so the
            // comparison direction flips with the side.
            if (isLeftHalf && X < nearMaxTolerance * maxPosition.x) {
                return true;
            } else if (!isLeftHalf && X > nearMaxTolerance * maxPosition.x) {
                return true;
            }
            return false;
        }
    }

    public bool IsBeingDragged {
        get {
            return isBeingDragged;
        }
    }

    public bool IsGrowing {
        get {
            return isGrowing;
        }
    }

    public bool IsShrinking {
        get {
            return isShrinking;
        }
    }

    public Prop InnerMask {
        get {
            return innerMask;
        }
    }
    public Vector3 CenterPoint {
        get {
            // Projects the position through screen space, from the UI camera's world into the main
            // camera's world.
            return BurlyCamera.Manager.MainCamera.ScreenToWorldPoint(uiCamera.Camera.WorldToScreenPoint(transform.position));
        }
    }

    public Vector3 LeftBound {
        get {
            return BurlyCamera.Manager.MainCamera.ScreenToWorldPoint(uiCamera.Camera.WorldToScreenPoint(Bounds.min));
        }
    }

    public Vector3 RightBound {
        get {
            return BurlyCamera.Manager.MainCamera.ScreenToWorldPoint(uiCamera.Camera.WorldToScreenPoint(Bounds.max));
        }
    }

    public Vector3 MaxPosition {
        get {
            return maxPosition;
        }
    }

    public Vector3 MinPosition {
        get {
            return minPosition;
        }
    }

    public Vector3 ZoomedMaxPosition {
        get {
            // Scales the whole vector, y and z included, by the camera's zoom factor.
            return maxPosition * camera.ZoomScaleFactor;
        }
    }

    // Monobehavior methods
    protected override void Awake() {
        base.Awake();
        // cache values
        colliders = GetComponents<Collider2D>();
        camera = BurlyCamera.Manager;
        uiCamera = UICamera.Manager;
        minPosition = transform.position;

        // The inner mask offset is mirrored for the left half, so x = 60 becomes -60.
        if (innerMask != null) {
            hasInnerMask = true;
            if (isLeftHalf) {
                innerMaskMax.x *= -1;
            }
        }
    }

    protected override void Start() {
        // The first computation of maxPosition happens here.
        ResolutionUpdate();
    }

    // ResolutionUpdate is called whenever aspect ratio of the screen changes - in the editor this can happen
    // a lot as the editor resizes, in a game this should virtually never happen on a mobile device since the
    // aspect ratio is locked. Note this is no longer automatically called by BurlyCamera, this method must be
    // called manually
    public void ResolutionUpdate() {
        float worldXExtents = Extents.x;
        worldXExtents = 815;
        // A lossy scale of 2 turns 815 into 407.5, so the limit is measured in the object's scaled
        // units.
        if (!Mathf.Approximately(LossyScale.x, 1.0f)) {
            worldXExtents /= LossyScale.x;
        }

        if (isLeftHalf) {
            // The left half stops the extents inside the UI camera's left bound. The right half
            // stops the same distance inside the right bound.
            maxPosition = new Vector3(uiCamera.LeftBound + worldXExtents, LocalY, LocalZ);
        }
        else {
            maxPosition = new Vector3(uiCamera.RightBound - worldXExtents, LocalY, LocalZ);
        }
    }

    public void UpdateMaxPosition(float newMaxX) {
        // Only x changes, so the y and z captured by ResolutionUpdate are kept.
        maxPosition.x = newMaxX;
    }

    public override void SetColor(Color newColor, bool preserveAlpha = false) {
        base.SetColor(newColor, preserveAlpha);
        // Colour is forwarded to the inner mask only when one was assigned in the inspector.
        if (hasInnerMask) {
            innerMask.SetColor(newColor, preserveAlpha);
        }
    }

    public override void CancelMove() {
        base.CancelMove();
        // Stops any running grow or shrink lerp and clears every movement flag, so observers see
        // the half as idle immediately.
        if (ieGrowShrinkMask != null) {
            StopCoroutine(ieGrowShrinkMask);
            ieGrowShrinkMask = null;
        }
        isMoving = false;
        isBeingDragged = false;
        isGrowing = false;
        isShrinking = false;
    }

    // mask movement
    public void SetPosition(float newX) {
        CancelMove();
        // Jumps straight to the clamped x with no animation.
        Position2D = new Vector2(BoundsCheckXValue(newX), Y);
    }

    /// <summary>
    /// Sets the clamped target for the base Prop to move to, then waits one frame. isMoving stays
    /// true if a grow or shrink started during that frame.
    /// </summary>
    public IEnumerator CoSetPosition(float newX) {
        CancelMove();
        isMoving = true;
        newPosition = new Vector2(BoundsCheckXValue(newX), Y);
        yield return null;
        if (!(isGrowing || isShrinking)) {
            isMoving = false;
        }
    }

    public void SetToMax() {
        CancelMove();
        LocalPosition = maxPosition;
    }

    public void SetToMin() {
        CancelMove();
        LocalPosition = minPosition;
    }

    // growing and shrinking
    public IEnumerator Grow(float moveSpeed) {
        Vector2 destPosition = new Vector2(maxPosition.x, Y);
        // Duration is distance divided by speed: 300 units at speed 600 takes 0.5 s.
        yield return StartCoroutine(GrowTo(destPosition, (Vector2.Distance(Position, destPosition)/moveSpeed)));
    }

    public IEnumerator GrowOverTime(float moveTime) {
        yield return StartCoroutine(GrowTo(new Vector2(maxPosition.x, Y), moveTime));
    }

    public IEnumerator GrowTo(Vector2 destPosition, float moveTime) {
        // Stops an earlier movement or lerp so two coroutines never write newPosition at once.
        if (isMoving) {
            CancelMove();
        }
        ieGrowShrinkMask = GrowShrinkMask(destPosition, moveTime);
        isGrowing = true;
        yield return StartCoroutine(ieGrowShrinkMask);
        isGrowing = false;
    }

    public IEnumerator Shrink(float moveSpeed) {
        // Shrinking targets world x = 0, not minPosition.
        Vector2 destPosition = new Vector2(0f, Y);
        yield return StartCoroutine(ShrinkTo(destPosition, (Vector2.Distance(Position, destPosition)/moveSpeed)));
    }

    public IEnumerator ShrinkOverTime(float moveTime) {
        yield return StartCoroutine(ShrinkTo(new Vector2(0f, Y), moveTime));
    }

    public IEnumerator ShrinkTo(Vector2 destPosition, float moveTime) {
        if (isMoving) {
            CancelMove();
        }
        ieGrowShrinkMask = GrowShrinkMask(destPosition, moveTime);
        isShrinking = true;
        yield return StartCoroutine(ieGrowShrinkMask);
        isShrinking = false;
    }

    private IEnumerator GrowShrinkMask(Vector2 destPosition, float numSecs) {
        // moveTime and remainingTime are shared Prop fields, so other code can read the progress
        // of this lerp.
        moveTime = numSecs;
        Vector2 startPosition = transform.position;
        float elapsedTime = 0.0f;
        remainingTime = moveTime;
        float pctMove = 0.0f;
        isMoving = true;

        // Vector2.Lerp clamps t to 1, so overshoot still lands exactly on the destination. With
        // moveTime 0.5 and 0.2 s frames, pctMove runs 0.4, 0.8, 1.2, ending at the destination
        // after three frames.
        while (pctMove < 1.0f) {
            elapsedTime += DeltaTime;
            pctMove = elapsedTime/moveTime;
            newPosition = Vector2.Lerp(startPosition, destPosition, pctMove);
            yield return null;
            remainingTime = moveTime - elapsedTime;
        }
        isMoving = false;
    }

    // drag
    public void Drag(float dragDistance) {
        // For the left half, a negative drag opens toward max and a positive drag closes toward
        // start; the right half is reversed. A drag the rules block clears isBeingDragged instead
        // of moving.
        if ((isLeftHalf && ((dragDistance < 0 && canDragLeft && !AtMax) || (dragDistance > 0 && canDragRight && !AtStart))) ||
            (!isLeftHalf && ((dragDistance < 0 && canDragLeft && !AtStart) || (dragDistance > 0 && canDragRight && !AtMax)))) {
            CancelMove();
            isBeingDragged = true;
            Position2D = new Vector2(BoundsCheckXValue(X + dragDistance), Y);
        }
        else {
            isBeingDragged = false;
        }
    }

    private float BoundsCheckXValue(float newX) {
        if (isLeftHalf) {
            // For the left half, max x is the lower clamp bound, hence the swapped arguments.
            return Mathf.Clamp(newX, maxPosition.x, minPosition.x);
        }
        else {
            return Mathf.Clamp(newX, minPosition.x, maxPosition.x);
        }
    }

    // collider check
    public bool ContainsPoint(Vector2 worldPoint) {
        // Returns true as soon as any attached 2D collider contains the point. It returns false
        // when there are none.
        for (int i = 0; i < colliders.Length; i++) {
            if (colliders[i].OverlapPoint(worldPoint)) {
                return true;
            }
        }
        return false;
    }
}
