/*
 * Exposes four Inspector-assigned AnimationCurve fields read-only, so other code can pass them as
 * the curve argument of eased moves such as Actor.WalkTo.
 */
using UnityEngine;

public class AnimCurve : MonoBehaviour {
	[SerializeField] AnimationCurve linear;
	[SerializeField] AnimationCurve easeIn;
	[SerializeField] AnimationCurve easeOut;
	[SerializeField] AnimationCurve easeInOut;

	#region Getters / Setters

	public AnimationCurve Linear {
		get { return linear; }
	}

	public AnimationCurve EaseIn {
		get { return easeIn; }
	}

	public AnimationCurve EaseOut {
		get { return easeOut; }
	}

	public AnimationCurve EaseInOut {
		get { return easeInOut; }
	}

	#endregion
}
