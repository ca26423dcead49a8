using UnityEngine;

/// <summary>
/// This class represents a reactive prop.
/// </summary>
[RequireComponent(typeof(ObjectReactor))]
public class Prop : Informant {

    /// <summary>
    /// Initializes the prop with the gravity direction.
    /// </summary>
    protected override void Awake() {
        base.Awake();
        // Downward is the gravity direction, so every prop reacts to gravity from below.
        // Subclasses that override Awake must call this base version to keep that behaviour.
        directionsToListenTo.Add(Vector3.down);
    }
}
