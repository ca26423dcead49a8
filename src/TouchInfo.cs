using UnityEngine;

/// <summary>
/// One touch or click as InputMan hands it to a TouchListener: its phase, where it is and what it hit.
/// </summary>
public class TouchInfo {
	public TouchPhase Phase { get; private set; }
	public Vector3 ScreenPosition { get; private set; } // Position in screen pixels
	public Vector3 WorldPosition { get; private set; } // Position in the input camera's world
	public GameObject TouchedObject { get; private set; } // The object whose collider was hit

	public TouchInfo(TouchPhase phase, Vector3 screenPosition, Vector3 worldPosition, GameObject touchedObject) {
		Phase = phase;
		ScreenPosition = screenPosition;
		WorldPosition = worldPosition;
		TouchedObject = touchedObject;
	}
}
