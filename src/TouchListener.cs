using UnityEngine;

/// <summary>
/// Receives the touches InputMan finds on this object's collider and passes them to OnTouch.
/// </summary>
[RequireComponent(typeof(BoxCollider2D))]
public class TouchListener : MonoBehaviour {
	public delegate void TouchEvent(TouchInfo touch);

	public TouchEvent OnTouch; // Set by the room or prop that reacts to this object
	public bool focusWhenTouched; // Keep receiving the whole touch (moves and release) once it began here

	// Called by InputMan; a disabled listener or one without a handler ignores the touch
	public void Touch(TouchInfo touch) {
		if (enabled && OnTouch != null) {
			OnTouch(touch);
		}
	}
}
