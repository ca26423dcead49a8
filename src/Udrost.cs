using UnityEngine;
using System.Collections;

/// <summary>
/// The rock the kraken raises from the sea, with the waterfall pouring down its side. Raised it
/// stands where the scene put it; sinking, its waterfall is gone and it goes under with whatever
/// is parented to it.
/// </summary>
public class Udrost : Prop {

	[SerializeField] private Prop lowerWaterfall;
	[SerializeField] private float sinkDepth = 1536f; // How far it goes down when it sinks

	private Vector2 raisedPosition;

	public Prop LowerWaterfall { get { return lowerWaterfall; } }

	protected override void Awake() {
		base.Awake();
		raisedPosition = LocalPosition2D;
	}

	public void RaisedMode() {
		LocalPosition2D = raisedPosition;
		lowerWaterfall.Show();
	}

	public void SinkingMode() {
		LocalPosition2D = raisedPosition;
		lowerWaterfall.Hide();
	}

	public IEnumerator Sink(float sinkTime) {
		yield return StartCoroutine(MoveTo(new Vector2(X, Y - sinkDepth), sinkTime, BurlyEngine.Manager.Curves.EaseIn));
	}
}
