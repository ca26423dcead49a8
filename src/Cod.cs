using UnityEngine;
using System.Collections;
using static BurlyEngine;

/// <summary>
/// A cod that bobs where it floats, darts off in strokes of its tail when touched and can swim
/// steadily across a scene. Its art faces left, so a negative x scale faces it right.
/// </summary>
public class Cod : Prop {

	[SerializeField] private float strokeDistance = 150f; // How far one stroke of the tail carries it
	[SerializeField] private float strokeTime = 0.4f;
	[SerializeField] private float swimSpeed = 150f; // Units a second of a steady swim

	private bool isBobbing;

	public bool IsBobbing { get { return isBobbing; } }
	public float StrokeDistance { get { return strokeDistance; } }

	protected override void Start() {
		base.Start();
		Bob();
	}

	// Darts to the point a stroke at a time, each easing out like a kick with its own splash
	public IEnumerator ScurryTo(Vector2 destPosition) {
		isBobbing = false;
		while (!AtPosition(destPosition)) {
			PlayAnimation("Cod-Stroke");
			yield return StartCoroutine(MoveTo(Vector2.MoveTowards(Position2D, destPosition, strokeDistance), strokeTime, Manager.Curves.EaseOut));
		}
		Bob();
	}

	// Swims at an even pace to the point, turning to face it first if asked
	public IEnumerator SwimTo(Vector2 destPosition, bool faceDestination) {
		if (faceDestination && (destPosition.x > X) != (LocalXScale < 0f)) Flip();
		isBobbing = false;
		PlayAnimation("Cod-Swim", false);
		yield return StartCoroutine(MoveTo(destPosition, Vector2.Distance(Position2D, destPosition) / swimSpeed));
		Bob();
	}

	private void Bob() {
		isBobbing = true;
		PlayAnimation("Cod-Bob", false);
	}
}
