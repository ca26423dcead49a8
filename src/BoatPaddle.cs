using UnityEngine;

/// <summary>
/// The rowboat's paddle, drawn apart from Steady Beard so it can sit in front of the boat; while
/// it matches him it strokes when he paddles and rests when he stops.
/// </summary>
public class BoatPaddle : Prop {

	[SerializeField] private bool matchSteadyBeard = true;

	private Actor steadyBeard;

	public Actor SteadyBeard { set { steadyBeard = value; } }
	public bool MatchSteadyBeard { set { matchSteadyBeard = value; } }

	private void LateUpdate() {
		if (!matchSteadyBeard || steadyBeard == null) return;
		string anim = steadyBeard.GetAnimatorBool("IsPaddling_Boat") ? "BoatPaddle-Paddle" : "BoatPaddle-Rest";
		if (anim != CurrAnim) PlayAnimation(anim, false);
	}
}
