using UnityEngine;
using System.Collections;

/// <summary>
/// The whirlpool seen from below: a left and a right half of stacked curves, each row joined
/// across by a line whose ends are the line edges. A drag parts the halves or squeezes them
/// together, and on release they ease back to neutral. Parting them hides the upper left curves
/// one by one, so barrels skip down to the lowest one still showing.
/// </summary>
public class Maelstrom : Prop {

	[SerializeField] private Prop leftHalf;
	[SerializeField] private Prop rightHalf;
	[SerializeField] private Prop[] curvesLeft; // Top to bottom, one a row
	[SerializeField] private Prop[] curvesRight;
	[SerializeField] private Prop[] lineEdgesLeft; // Left end of each row's line
	[SerializeField] private Prop[] lineEdgesRight;
	[SerializeField] private float maxWiden = 300f; // How much wider than neutral the halves may part
	[SerializeField] private float maxContract = 200f; // How much narrower than neutral they may close
	[SerializeField] private float returnSpeed = 600f; // Units a second back to neutral

	private float neutralLeftX, neutralRightX;
	private int lowestVisibleCurveLeftIndex = 1;
	private int returnId; // Bumped to stop the running return to neutral

	public Prop LeftHalf { get { return leftHalf; } }
	public Prop RightHalf { get { return rightHalf; } }
	public Prop[] CurvesLeft { get { return curvesLeft; } }
	public Prop[] CurvesRight { get { return curvesRight; } }
	public Prop[] LineEdgesLeft { get { return lineEdgesLeft; } }
	public Prop[] LineEdgesRight { get { return lineEdgesRight; } }
	// First left curve below the top one that still shows
	public int LowestVisibleCurveLeftIndex { get { return lowestVisibleCurveLeftIndex; } }
	public float PercentageTraveledTowardWide { get { return Mathf.Clamp01(WidthChange / maxWiden); } }
	public float PercentageTraveledTowardContracted { get { return Mathf.Clamp01(-WidthChange / maxContract); } }
	public bool AtMin { get { return WidthChange <= -maxContract + 0.01f; } }

	// How much wider than neutral the halves stand; below zero they are closer together
	private float WidthChange { get { return (rightHalf.LocalX - neutralRightX) - (leftHalf.LocalX - neutralLeftX); } }

	protected override void Awake() {
		base.Awake();
		neutralLeftX = leftHalf.LocalX;
		neutralRightX = rightHalf.LocalX;
	}

	// Sets the current lines running down both halves
	public void MoveLines() {
		leftHalf.PlayAnimation("MaelstromHalf-Lines", false);
		rightHalf.PlayAnimation("MaelstromHalf-Lines", false);
	}

	// A drag from the left half moves the right half, one from the right moves the left, within
	// the limits; it stops any return to neutral
	public void MoveBy(float distance, bool touchOriginatedOnLeft) {
		returnId++;
		float widthChange = WidthChange + (touchOriginatedOnLeft ? distance : -distance);
		distance -= (touchOriginatedOnLeft ? 1f : -1f) * (widthChange - Mathf.Clamp(widthChange, -maxContract, maxWiden));
		if (touchOriginatedOnLeft) SetHalves(leftHalf.LocalX, rightHalf.LocalX + distance);
		else SetHalves(leftHalf.LocalX + distance, rightHalf.LocalX);
	}

	public IEnumerator ReturnToNeutral() {
		int id = ++returnId;
		float startLeft = leftHalf.LocalX, startRight = rightHalf.LocalX;
		float returnTime = Mathf.Max(Mathf.Abs(startLeft - neutralLeftX), Mathf.Abs(startRight - neutralRightX)) / returnSpeed;
		AnimationCurve easeOut = BurlyEngine.Manager.Curves.EaseOut;
		for (float elapsed = 0f; elapsed < returnTime; elapsed += DeltaTime) {
			float pct = easeOut.Evaluate(elapsed / returnTime);
			SetHalves(Mathf.Lerp(startLeft, neutralLeftX, pct), Mathf.Lerp(startRight, neutralRightX, pct));
			yield return null;
			if (id != returnId) yield break;
		}
		SetHalves(neutralLeftX, neutralRightX);
	}

	// Places the halves and shows only the left curves the width leaves in view
	private void SetHalves(float leftX, float rightX) {
		leftHalf.LocalX = leftX;
		rightHalf.LocalX = rightX;
		int numHidden = (int)(PercentageTraveledTowardWide * (curvesLeft.Length - 2));
		for (int i = 1; i < curvesLeft.Length; i++) {
			if (i > numHidden != curvesLeft[i].IsVisible) {
				if (i > numHidden) curvesLeft[i].Show();
				else curvesLeft[i].Hide();
			}
		}
		lowestVisibleCurveLeftIndex = numHidden + 1;
	}
}
