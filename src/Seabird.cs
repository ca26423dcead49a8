using UnityEngine;
using System.Collections;

/// <summary>
/// A seabird over the village: it rests a while, then flies to a random spot within its bounds.
/// </summary>
public class Seabird : Bird {

	[SerializeField] private float minRestTime = 2f;
	[SerializeField] private float maxRestTime = 8f;

	private Bounds movementBounds;

	public void SetMovementBounds(Bounds bounds) { movementBounds = bounds; }

	protected override void Start() {
		base.Start();
		StartCoroutine(Wander());
	}

	private IEnumerator Wander() {
		while (true) {
			yield return new WaitForSeconds(Random.Range(minRestTime, maxRestTime));
			Vector2 min = movementBounds.min, max = movementBounds.max;
			yield return StartCoroutine(FlyTo(new Vector2(Random.Range(min.x, max.x), Random.Range(min.y, max.y))));
		}
	}
}
