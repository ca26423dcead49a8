using UnityEngine;

/// <summary>
/// One touch or click as InputMan hands it to a TouchListener: its phase and what it hit.
/// </summary>
public class TouchInfo {
	private TouchPhase phase;
	private GameObject touchedObject; // The object whose collider was hit

	public TouchPhase Phase { get { return phase; } }
	public GameObject TouchedObject { get { return touchedObject; } }

	public TouchInfo(TouchPhase phase, GameObject touchedObject) {
		this.phase = phase;
		this.touchedObject = touchedObject;
	}
}
