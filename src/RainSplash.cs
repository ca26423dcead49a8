/*
 * Shows a short splash graphic on top of a shield. Splash picks a random splash shape, shows it
 * for between 0.0333 and 0.1333 seconds, and then hides it again. While the splash is visible,
 * LateUpdate keeps it 30 units above the shield's top edge at its current X, so it follows the
 * shield as it moves or changes shape. The caller sets X before calling Splash.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
public class RainSplash : Prop {
	[SerializeField]
	private SVGImporter.SVGAsset[] splashTypes;
	[SerializeField]
	private Shield shield;
	private const float minSplashTime = 0.0333f;
	private const float maxSplashTime = 0.1333f;
	private const float shieldPadding = 30f;
	private bool isSplashing;
	private int numSplashTypes;
	public bool IsSplashing {
		get {
			return this.isSplashing;
		}
	}
	private void Start() {
		this.numSplashTypes = this.splashTypes.Length;
		Hide();
	}
	/// <summary>
	/// Runs after Update, so the shield's top bound for this frame has already been computed.
	/// </summary>
	private void LateUpdate() {
		if(this.isVisible) {
			this.Y = this.shield.GetTopBound(this.X) + RainSplash.shieldPadding;
		}
	}
	private void AssignRandomSplashType() {
		SVGFile = this.splashTypes[UnityEngine.Random.Range(0, this.numSplashTypes)];
	}
	public IEnumerator Splash() {
		this.isSplashing = true;
		this.AssignRandomSplashType();
		Show();
		yield return new WaitForSeconds(UnityEngine.Random.Range(RainSplash.minSplashTime, RainSplash.maxSplashTime));
		Hide();
		this.isSplashing = false;
	}
}
