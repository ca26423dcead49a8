/*
 * Whale animation coroutines: Swim reactivates the separate body object before swimming, while the
 * mouth animations deactivate it one frame after they start. Fluke moves 500 left and 800 down
 * while rotating to 90 over 1.5 s.
 */
using System.Collections;
using UnityEngine;


public class Whale : Prop
{
	[SerializeField] private GameObject whaleBody;


	public IEnumerator Swim()
	{
		if (!whaleBody.activeSelf) {
			whaleBody.SetActive(true);
		}

		yield return StartCoroutine(CoPlayAnimation("Whale-Swim"));
	}

	public IEnumerator OpenMaw()
	{
		PlayAnimation("Whale-OpenMouth");
		yield return null;
		if (whaleBody.activeSelf) {
			whaleBody.SetActive(false);
		}
		yield return StartCoroutine(WaitForAnimationToFinish());
	}

	public IEnumerator CloseMaw()
	{
		PlayAnimation("Whale-CloseMouth");
		yield return null;
		if (whaleBody.activeSelf) {
			whaleBody.SetActive(false);
		}
		yield return StartCoroutine(WaitForAnimationToFinish());
	}

	public IEnumerator Fluke()
	{
		PlayAnimation("Whale-Fluke_01");
		StartCoroutine(MoveTo(new Vector2(X - 500, Y - 800), 1.5f));
		yield return StartCoroutine(RotateTo(90, 1.5f));
		// The 2 s drop toward y = -3000 is started but not waited on.
		StartCoroutine(MoveTo(new Vector2(X, -3000f), 2f));
		PlayAnimation("Whale-Fluke_02");
	}
}
