using UnityEngine;

/// <summary>
/// A book on the coffee shop's shelf that leans to one side; a tap tips it over to the other.
/// The room saves which way it leans.
/// </summary>
[RequireComponent(typeof(TouchListener))]
public class Book : Prop {

	private bool leaningLeft;

	// Setting it shows the book at rest on that side, without the tip
	public bool LeaningLeft {
		get { return leaningLeft; }
		set {
			leaningLeft = value;
			PlayAnimation(leaningLeft ? "Book-LeaningLeft" : "Book-LeaningRight", false);
		}
	}

	protected override void Start() {
		base.Start();
		GetComponent<TouchListener>().OnTouch = OnTouch;
	}

	// Tips over with its own sound; taps while it is still tipping are ignored
	private void OnTouch(TouchInfo touch) {
		if (!IsAnimating) {
			leaningLeft = !leaningLeft;
			PlayAnimation(leaningLeft ? "Book-TipLeft" : "Book-TipRight");
		}
	}
}
