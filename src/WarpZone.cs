/*
 * On entry, flags the game as in progress, starts the sound fade-in, and fades out a full-screen
 * mask color before re-enabling input.
 */
using System.Collections;
using UnityEngine;

public class WarpZone : Room 
{
		
	#region editor-exposed variables
	[SerializeField] WarpZoneItem[] items;
	#endregion 

	// Use this for initialization
	protected override void Start()
	{
		base.Start();
	
		burlyMask.Alpha = 0.0f;
	}

	protected override void OnEnter()
	{
		base.OnEnter();
	
		StartCoroutine(EnterWarpZone());
	}
	
	protected override void OnExit()
	{
		base.OnExit();

	}

	IEnumerator EnterWarpZone()
	{
		stateMan.GameSettings["gameInProgress"] = true;
		StartCoroutine(FadeInSound());
		burlyMask.FillScreenWithColor();
		burlyMask.SetToMax();

		// Waits for the fade to finish, so input returns only once the screen is clear.
		yield return StartCoroutine(burlyMask.FadeOutFullScreenColor());
		
		burlyMask.canDrag = false;
		inputMan.EnableInput();
	}
	
}
