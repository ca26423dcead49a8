/*
 * Touching the child chicken warps to the serialized destination room: Start wires the touch
 * handler and sets the child label, and Warp disables input, waits for the chicken's flutter, then
 * loads the room. The loadingRoom flag makes every touch after the first do nothing, so only one
 * warp can start.
 */
using System.Collections;
using static BurlyEngine;
using UnityEngine;


public class WarpZoneItem : MonoBehaviour
{
	/// <summary>This is the Room that we're going to warp to.</summary>
	[SerializeField] private string destination;

	[SerializeField] private bool theForest;

	private Chicken chicken;
	private bool loadingRoom = false;


	private void Start()
	{
		chicken = GetComponentInChildren<Chicken>();
		chicken.GetComponent<TouchListener>().OnTouch = OnTouch_Chicken;

		// With theForest set, the label shows fixed text instead of the destination, and Warp also
		// records arrivedAtForest before loading.
		if (theForest) {
			GetComponentInChildren<TMPro.TextMeshPro>().text = "The Forest";
		} else {
			GetComponentInChildren<TMPro.TextMeshPro>().text = destination;
		}
	}

	private void OnTouch_Chicken(TouchInfo touch)
	{
		if (!loadingRoom) {
			loadingRoom = true;
			StartCoroutine(Warp());
		}
	}

	private IEnumerator Warp()
	{
		if (theForest) {
			Manager.StateManager.SetValue("SjoormEncounter", "arrivedAtForest", true);
		}

		Manager.InputManager.DisableInput();
		yield return StartCoroutine(chicken.Flutter());
		Manager.StateManager.LoadAndActivateRoom(destination);
	}
}
