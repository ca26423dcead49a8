using UnityEngine;

/// <summary>
/// This class represents a reactive prop.
/// </summary>
[RequireComponent(typeof(ObjectReactor))]
public abstract class Prop : Informant {

    /// <summary>
    /// The prop's transparency.
    /// </summary>
    public abstract float Alpha { get; set; }
    /// <summary>
    /// The prop's width.
    /// </summary>
    public abstract float Width { get; }
    /// <summary>
    /// The prop's height.
    /// </summary>
    public abstract float Height { get; }
    /// <summary>
    /// The prop's leftmost point.
    /// </summary>
    public abstract Vector3 LeftBound { get; }
    /// <summary>
    /// The prop's rightmost point.
    /// </summary>
    public abstract Vector3 RightBound { get; }

    /// <summary>
    /// Initializes the prop with the gravity direction.
    /// </summary>
    protected virtual void Awake() {
        // Downward is the gravity direction, so every prop reacts to gravity from below.
        // Subclasses that override Awake must call this base version to keep that behaviour.
        directionsToListenTo.Add(Vector3.down);
    }
}
