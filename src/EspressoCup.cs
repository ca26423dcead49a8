using UnityEngine;
using System.Collections;

/// <summary>
/// A cup of espresso on the old man's tray, with the steam that rises from it.
/// </summary>
public class EspressoCup : Prop {

	[SerializeField] private Prop steam; // Child of the cup, so it follows the cup when it moves
	[SerializeField] private float riseHeight = 150f;
	[SerializeField] private float riseTime = 2f;

	// The steam fades in as it rises off the cup, fades away and settles back for the next time
	public IEnumerator SteamRise() {
		Vector2 startPosition = steam.LocalPosition2D;
		steam.Alpha = 0f;
		steam.Enable();
		StartCoroutine(steam.MoveToLocal(startPosition, startPosition + new Vector2(0f, riseHeight), riseTime, 0f, null, false));
		yield return StartCoroutine(steam.FadeIn(0.5f * riseTime));
		yield return StartCoroutine(steam.FadeOut(0.5f * riseTime));
		steam.LocalPosition2D = startPosition;
	}
}
