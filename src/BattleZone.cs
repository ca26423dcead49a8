/*
 * Tracks one zone's occupant and captured flag and hands out random points near its
 * BoxCollider2D's centre. SetOccupied and SetEmpty change occupier and isOccupied together.
 * Nothing here clears isCaptured once it is set. RandomPoint offsets both axes within ±30. The
 * left and right variants place x between 30 and 60 to that side.
 */
using UnityEngine;

public class BattleZone : MonoBehaviour {
	Actor occupier;

	bool isCaptured = false;
	bool isOccupied = false;

	/// <summary>
	/// Cached in Awake. CenterPoint and every random-point getter depend on it.
	/// </summary>
	BoxCollider2D collider;

	float[] movementModifier = new float[]{-30f, 30f};

	#region Getters / Setters

	public Actor Occupier {
		get { return occupier; }
	}

	public bool IsCaptured {
		get { return isCaptured; }
	}

	public bool IsOccupied {
		get { return isOccupied; }
	}

	public Vector2 CenterPoint {
		get { return collider.bounds.center; }
	}

	public Vector2 RandomPoint {
		get { return CenterPoint + GetRandomVector2Offset(); }
	}

	public Vector2 RandomPointToLeft {
		get { return CenterPoint + GetRandomOffsetToLeft(); }
	}

	public Vector2 RandomPointToRight {
		get { return CenterPoint + GetRandomOffsetToRight(); }
	}

	#endregion

	void Awake() {
		collider = GetComponent<BoxCollider2D>();
	}

	#region Public Functions

	public void SetOccupied(Actor actor) {
		occupier = actor;
		isOccupied = true;
	}

	public void SetEmpty() {
		occupier = null;
		isOccupied = false;
	}

	public void SetCaptured() {
		isCaptured = true;
	}

	#endregion

	#region Private Functions

	float GetRandomFloatOffset() {
		return Random.Range(movementModifier[0], movementModifier[1]);
	}

	Vector2 GetRandomVector2Offset() {
		return new Vector2(GetRandomFloatOffset(), GetRandomFloatOffset());
	}

	Vector2 GetRandomOffsetToLeft() {
		// Draws between the bound and double it, -30 to -60 here.
		return new Vector2(Random.Range(movementModifier[0], 2 * movementModifier[0]), GetRandomFloatOffset());
	}

	Vector2 GetRandomOffsetToRight() {
		return new Vector2(Random.Range(movementModifier[1], 2 * movementModifier[1]), GetRandomFloatOffset());
	}

	#endregion
}
