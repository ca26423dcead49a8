using UnityEngine;

// Stores animation curves for quick use by other parts of the game
public class BurlyCurves : MonoBehaviour {

	/// <summary>
	/// Curves are assigned in the inspector and handed out by reference, so any caller that edits
	/// keys through these getters changes the shared curve for every other user.
	/// </summary>
	[SerializeField] private AnimationCurve easeIn; // The ease in animation curve
	[SerializeField] private AnimationCurve easeOut; // The ease out animation curve
	[SerializeField] private AnimationCurve easeOutLinearStart; // The ease out with linear start animation curve
	[SerializeField] private AnimationCurve easeInOut; // The ease in and out animation curve
	[SerializeField] private AnimationCurve linear; // The linear animation curve (For dummies!)

	// Gets/Sets for the animation curves
	public AnimationCurve EaseIn { get { return easeIn; } }
	public AnimationCurve EaseOut { get { return easeOut; } }
	public AnimationCurve EaseOutLinearStart { get { return easeOutLinearStart; } }
	public AnimationCurve EaseInOut { get { return easeInOut; } }
	public AnimationCurve Linear { get { return linear; } }
}
