using UnityEngine;
using System.Collections;
using static BurlyEngine;


/// <summary>
/// Jellyfish that swims at intervals and squishes on tap. Its busy flags are set by SwimStart,
/// SquishStart and Resting, which are not called in this file.
/// </summary>
public class Jellyfish : Actor {
	[SerializeField]
	private BurlyObject tentacleGradient;
	[SerializeField]
	private TouchListener touchListener;

	private bool isSquishing = false;
	private bool isSwimming = false;


	protected override void Start() {
		base.Start();
		touchListener.OnTouch = OnTouch;
		StartCoroutine(SwimAtIntervals());
	}
	private void OnTouch(TouchInfo touch) {
		if (!isSwimming && !isSquishing) {
			SetAnimatorTrigger("Squish");
        }
    }
	/// A coroutine that makes this jellyfish swim after waiting a random number of seconds
	private IEnumerator SwimAtIntervals() {
		// The int overload of Random.Range excludes the max, so the first swim waits 1, 2 or 3
		// whole seconds.
		yield return new WaitForSeconds(Random.Range(1, 4));
		while (true) {
			if (!isSwimming && !isSquishing) {
				SetAnimatorTrigger("Swim");
			}
			// Waits for rest whether or not a swim was triggered, so a squish delays the next swim
			// as well.
			yield return StartCoroutine(WaitForAnimatorState("Jellyfish-Rest"));
			yield return new WaitForSeconds(Random.Range(3.0f, 4.0f));
		}
	}


	/// Tells this jellyfish that it has started to swim
	public void SwimStart() {
		isSwimming = true;
	}
	/// Tells this jellyfish that it has started to squish
	public void SquishStart() {
		isSquishing = true;
	}
	/// Tells this jellyfish that it has begun resting
	public void Resting() {
		isSwimming = false;
		isSquishing = false;
	}

	///Moves the entire "TentaclesGradient" item, not just one tentacle. It will push in the direction it is moving
	public void MoveGradient(float moveAmount = -1) {
		// The default of -1 moves the gradient down by one unit per call.
		tentacleGradient.Y += moveAmount;
	}
}
