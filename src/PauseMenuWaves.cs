/*
 * Bobs three wave objects up and down in a continuous loop. Start records each wave's resting
 * local position and a target 8 units away: the top and bottom waves move up and the middle wave
 * moves down. Each Update moves all three toward either their targets or their starts at 16 units
 * per second, so each half of the cycle takes 8 / 16 = 0.5 seconds.
 */
using UnityEngine;
public class PauseMenuWaves : Prop {
	[SerializeField]
	private BurlyObject topWave;
	[SerializeField]
	private BurlyObject middleWave;
	[SerializeField]
	private BurlyObject bottomWave;
	private const float moveAmount = 8f;
	private Vector2 topWaveStart;
	private Vector2 topWaveEnd;
	private Vector2 middleWaveStart;
	private Vector2 middleWaveEnd;
	private Vector2 bottomWaveStart;
	private Vector2 bottomWaveEnd;
	private bool firstHalf = true;
	private float moveSpeed = 16f;
	/// <summary>
	/// Must run before the first Update: the start and end points are read from the waves'
	/// positions at this moment.
	/// </summary>
	private void Start() {
		topWaveStart = topWave.LocalPosition2D;
		topWaveEnd = topWaveStart;
		topWaveEnd.y += PauseMenuWaves.moveAmount;
		middleWaveStart = middleWave.LocalPosition2D;
		middleWaveEnd = middleWaveStart;
		middleWaveEnd.y -= PauseMenuWaves.moveAmount;
		bottomWaveStart = bottomWave.LocalPosition2D;
		bottomWaveEnd = bottomWaveStart;
		bottomWaveEnd.y += PauseMenuWaves.moveAmount;
	}
	protected override void Update() {
		base.Update();
		// All three waves move at the same speed over the same distance, so they reach their ends
		// together.
		if(this.firstHalf) {
			this.topWave.LocalPosition2D = Vector2.MoveTowards(this.topWave.LocalPosition2D, this.topWaveEnd, this.moveSpeed * DeltaTime);
			this.middleWave.LocalPosition2D = Vector2.MoveTowards(this.middleWave.LocalPosition2D, this.middleWaveEnd, this.moveSpeed * DeltaTime);
			this.bottomWave.LocalPosition2D = Vector2.MoveTowards(this.bottomWave.LocalPosition2D, this.bottomWaveEnd, this.moveSpeed * DeltaTime);
		}
		else {
			this.topWave.LocalPosition2D = Vector2.MoveTowards(this.topWave.LocalPosition2D, this.topWaveStart, this.moveSpeed * DeltaTime);
			this.middleWave.LocalPosition2D = Vector2.MoveTowards(this.middleWave.LocalPosition2D, this.middleWaveStart, this.moveSpeed * DeltaTime);
			this.bottomWave.LocalPosition2D = Vector2.MoveTowards(this.bottomWave.LocalPosition2D, this.bottomWaveStart, this.moveSpeed * DeltaTime);
		}
		// Only the top wave decides when the direction flips. MoveTowards lands exactly on its
		// target, so Approximately matches on the frame the end is reached. On frames between the
		// ends neither branch matches and the direction is kept.
		if(Mathf.Approximately(this.topWave.LocalY, this.topWaveEnd.y)) {
			this.firstHalf = false;
		}
		else if(Mathf.Approximately(this.topWave.LocalY, this.topWaveStart.y)) {
			this.firstHalf = true;
		}
	}
}
