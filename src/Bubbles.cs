using UnityEngine;
using System.Collections;

/// <summary>
/// A column of bubbles that rise and start again from the bottom while rising is on; once it is
/// stopped, each rises out of the column and is gone.
/// </summary>
public class Bubbles : Prop {

	[SerializeField] private Prop[] bubbles;
	[SerializeField] private float riseSpeed = 150f; // Units a second
	[SerializeField] private float columnHeight = 1536f; // A bubble above this local height starts again at the bottom

	private bool isRising;
	private int riseId; // Bumped so only the latest rise runs

	// The bubbles fade together
	public override float Alpha {
		get { return bubbles[0].Alpha; }
		set {
			for (int i = 0; i < bubbles.Length; i++) bubbles[i].Alpha = value;
		}
	}

	public IEnumerator StartRising() {
		int id = ++riseId;
		isRising = true;
		for (int i = 0; i < bubbles.Length; i++) bubbles[i].Show();
		bool anyShowing = true;
		while (id == riseId && anyShowing) {
			anyShowing = false;
			foreach (Prop bubble in bubbles) {
				if (!bubble.IsVisible) continue;
				bubble.LocalY += riseSpeed * DeltaTime;
				if (bubble.LocalY > columnHeight) {
					if (isRising) bubble.LocalY -= columnHeight;
					else bubble.Hide();
				}
				anyShowing |= bubble.IsVisible;
			}
			yield return null;
		}
	}

	public void StopRising() { isRising = false; }
}
