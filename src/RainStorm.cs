/*
 * Runs a rain storm over a shield: 38 RainLine columns, a pool of RainSplash objects, a gradient
 * backdrop, and three audio sources. Start hooks ResolutionUpdate into the camera's update events.
 * ResolutionUpdate resizes the RenderTexture that stormCamera draws into, and scales the quad and
 * mask that show it to fit the view. StartRainfall starts every column falling and one Splash loop
 * for each splash object. These loops share lineIsOverShield and the lines' IsSplashing flags to
 * choose where splashes appear. StartRainAudio records the rain loop's base volume in rainVolume,
 * and the crossfade methods between the rain loop and the shield loop work from that value.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
public class RainStorm : Prop {
	[SerializeField]
	private Shield shield;
	[SerializeField]
	private RainLine[] rainLines;
	[SerializeField]
	private RainSplash[] rainSplashes;
	[SerializeField]
	private Prop rainGradient;
	[SerializeField]
	private Sprite rainGradientSprite;
	[SerializeField]
	private Sprite lightningGradientSprite;
	[SerializeField]
	private Camera stormCamera;
	[SerializeField]
	private RenderTexture stormTexture;
	[SerializeField]
	private BurlyObject stormQuad;
	[SerializeField]
	private BurlyObject stormMask;
	[SerializeField]
	private AudioSource sfxRainStart;
	[SerializeField]
	private AudioSource sfxRainLoop;
	[SerializeField]
	private AudioSource sfxRainShieldLoop;
	private const int numLines = 38;
	private const float distanceBetweenLines = 50f;
	private const float shieldBoundPadding = 63f;
	/// <summary>
	/// This is scratch space for Splash. Each loop refills it and reads it back without yielding,
	/// so the concurrent loops never see each other's partial contents.
	/// </summary>
	private bool[] lineIsOverShield = new bool[RainStorm.numLines];
	private bool fadingLoop;
	private bool rainLoopPlaying;
	private float rainGradientWidth = 512f;
	private float rainGradientHeight = 1536f;
	private float rainVolume;
	private UICamera uiCamera;
	/// <summary>
	/// The setter walks numLines entries, so rainLines must hold at least 38 lines.
	/// </summary>
	public override float Alpha {
		get {
			if(this.rainLines[0] != null) {
				return this.rainLines[0].Alpha;
			}
			return 1f;
		}
		set {
			for(int i = 0; i < RainStorm.numLines; i++) {
				this.rainLines[i].Alpha = value;
			}
			for(int i = 0; i < this.rainSplashes.Length; i++) {
				this.rainSplashes[i].Alpha = value;
			}
		}
	}
	public bool RainLoopPlaying {
		get {
			return this.rainLoopPlaying;
		}
	}
	public Prop RainGradient {
		get {
			return this.rainGradient;
		}
	}
	private void Start() {
		this.uiCamera = UICamera.Manager;
		BurlyCamera.Manager.UpdateEvents.Add(new BurlyCamera.UpdateEvent(this.ResolutionUpdate));
		this.ResolutionUpdate();
		SFXMan.Manager.RegisterChannel(this.sfxRainStart);
		SFXMan.Manager.RegisterChannel(this.sfxRainLoop);
		SFXMan.Manager.RegisterChannel(this.sfxRainShieldLoop);
	}
	private void ResolutionUpdate() {
		// The view width in world units is the camera height times its aspect ratio.
		float viewWidth = this.uiCamera.Height * this.uiCamera.Camera.aspect;
		// The texture is released before its size changes, because a created RenderTexture cannot
		// be resized.
		if(this.stormTexture.IsCreated()) {
			this.stormTexture.DiscardContents();
			this.stormTexture.Release();
		}
		this.stormTexture.height = Screen.height;
		// Example: when the screen is 1080 pixels high at 16:9, the width is RoundToInt(1080 ×
		// 1.778) = 1920.
		this.stormTexture.width = Mathf.RoundToInt(this.stormTexture.height * this.uiCamera.Camera.aspect);
		this.stormTexture.antiAliasing = QualitySettings.antiAliasing;
		if(QualitySettings.antiAliasing != 0) {
			this.stormTexture.antiAliasing = QualitySettings.antiAliasing;
		}
		else {
			// A RenderTexture needs an antiAliasing value of at least 1, while QualitySettings
			// reports 0 when antialiasing is off.
			this.stormTexture.antiAliasing = 1;
		}
		this.stormTexture.Create();
		this.rainGradient.Y = this.uiCamera.OrthographicSize;
		// The scales assume a 512 × 1536 gradient sprite. With a 1536-wide view, the X scale is
		// 1536 / 512 = 3.
		this.rainGradient.LocalXScale = viewWidth / this.rainGradientWidth;
		this.rainGradient.LocalYScale = this.uiCamera.Height / this.rainGradientHeight;
		this.stormQuad.LocalScale2D = new Vector2(viewWidth, this.uiCamera.Height);
		this.stormMask.LocalScale2D = this.stormQuad.LocalScale2D;
		this.stormCamera.targetTexture = this.stormTexture;
		this.stormCamera.orthographicSize = this.uiCamera.OrthographicSize;
		this.stormCamera.Render();
	}
	protected override void OnDestroy() {
		base.OnDestroy();
		SFXMan.Manager.RemoveChannel(this.sfxRainStart);
		SFXMan.Manager.RemoveChannel(this.sfxRainLoop);
		SFXMan.Manager.RemoveChannel(this.sfxRainShieldLoop);
		// A new delegate for the same method on the same target compares equal, so this removes
		// the one added in Start.
		BurlyCamera.Manager.UpdateEvents.Remove(new BurlyCamera.UpdateEvent(this.ResolutionUpdate));
	}
	public IEnumerator Splash() {
		while(!this.shield.IsCollapsed) {
			int numLinesOverShield = 0;
			// Only columns 1 to 36 are candidates, because each check also looks at both
			// neighbours. Columns 0 and 37 serve only as neighbours and stay false in
			// lineIsOverShield. A column is skipped when it or either neighbour is already
			// splashing, so splashes never appear side by side.
			for(int i = 1; i < 37; i++) {
				if(this.rainLines[i].X > this.shield.LeftBound && this.rainLines[i].X < this.shield.RightBound && !this.rainLines[i].IsSplashing && !this.rainLines[i - 1].IsSplashing && !this.rainLines[i + 1].IsSplashing) {
					this.lineIsOverShield[i] = true;
					numLinesOverShield++;
				}
				else {
					this.lineIsOverShield[i] = false;
				}
			}
			// The int Range excludes its upper bound, so this picks an ordinal from 1 to
			// numLinesOverShield. When there are no candidates, the value is 1 but nothing matches
			// below, and lineIndex stays -1.
			int splashLine = UnityEngine.Random.Range(1, numLinesOverShield + 1);
			int splashLineCounter = splashLine;
			int lineIndex = -1;
			for(int j = 0; j < RainStorm.numLines; j++) {
				// The decrement runs only for candidates because of short-circuiting. Example:
				// with candidates 3, 7 and 9 and splashLine 2, the counter reaches 1 at 3 and 0 at
				// 7, so column 7 is chosen.
				if(this.lineIsOverShield[j] && --splashLineCounter == 0) {
					lineIndex = j;
					break;
				}
			}
			if(lineIndex != -1) {
				int rainSplashIndex = -1;
				for(int k = 0; k < this.rainSplashes.Length; k++) {
					if(!this.rainSplashes[k].IsSplashing) {
						rainSplashIndex = k;
						break;
					}
				}
				if(rainSplashIndex != -1) {
					// The column is marked first so that the other Splash loops skip it and its
					// neighbours until this splash has finished.
					this.rainLines[lineIndex].IsSplashing = true;
					this.rainSplashes[rainSplashIndex].X = this.rainLines[lineIndex].X;
					yield return StartCoroutine(this.rainSplashes[rainSplashIndex].Splash());
					this.rainLines[lineIndex].IsSplashing = false;
					yield return new WaitForSeconds(UnityEngine.Random.Range(0.1333f, 0.2667f));
				}
				else {
					// When every splash object is busy, the loop waits one frame and tries again.
					yield return null;
				}
			}
			else {
				yield return null;
			}
		}
		// Every Splash loop runs this after the shield collapses, so the splashes are disabled as
		// each loop ends.
		for(int l = 0; l < this.rainSplashes.Length; l++) {
			this.rainSplashes[l].Disable();
		}
	}
	public void StartRainfall() {
		for(int i = 0; i < RainStorm.numLines; i++) {
			StartCoroutine(this.rainLines[i].Rainfall());
		}
		for(int j = 0; j < this.rainSplashes.Length; j++) {
			StartCoroutine(this.Splash());
		}
	}
	public IEnumerator StartRainAudio(bool playRainStart = true) {
		this.rainVolume = this.sfxRainLoop.volume;
		if(playRainStart) {
			this.sfxRainStart.Play();
			float timeRemaining;
			// Polls once per frame until at most four frames' worth of the intro clip remains.
			// Example: at a DeltaTime of 0.016 the loop stops with 0.064 seconds or less left.
			do {
				yield return null;
				timeRemaining = this.sfxRainStart.clip.length - this.sfxRainStart.time;
			}
			while(timeRemaining > 4f * DeltaTime);
			// Scheduling on the DSP clock starts both loops at the moment the intro ends,
			// independent of frame timing. The shield loop starts muted.
			double scheduleTime = AudioSettings.dspTime + timeRemaining;
			this.sfxRainLoop.PlayScheduled(scheduleTime);
			this.sfxRainShieldLoop.PlayScheduled(scheduleTime);
			this.sfxRainShieldLoop.volume = 0f;
			yield return new WaitForSeconds(timeRemaining);
		}
		else {
			this.sfxRainLoop.Play();
			this.sfxRainShieldLoop.Play();
			// Without the intro, both loops start in the under-shield mix: the shield loop is at
			// rainVolume + 0.1 and the rain loop is silent.
			this.sfxRainShieldLoop.volume = this.rainVolume + 0.1f;
			this.sfxRainLoop.volume = 0f;
		}
		this.rainLoopPlaying = true;
	}
	public IEnumerator FadeInShieldLoop(float fadeTime) {
		float elapsedTime = 0f;
		float pctTransition = 0f;
		// While fadingLoop is set, LerpShieldLoopVolume makes no changes, so it cannot fight the
		// fade.
		this.fadingLoop = true;
		// The last frame usually pushes pctTransition past 1. Mathf.Lerp clamps t to 0–1, so the
		// volumes end exactly at their targets.
		while(pctTransition < 1f) {
			elapsedTime += DeltaTime;
			pctTransition = elapsedTime / fadeTime;
			this.sfxRainShieldLoop.volume = Mathf.Lerp(0f, this.rainVolume + 0.1f, pctTransition);
			this.sfxRainLoop.volume = Mathf.Lerp(this.rainVolume, 0f, pctTransition);
			yield return null;
		}
		this.fadingLoop = false;
		yield break;
	}
	public IEnumerator FadeOutShieldLoop(float fadeTime, bool fadeInRainLoop = true) {
		// Fades from the shield loop's current volume, so it also works after a partial lerp.
		float startVolume = this.sfxRainShieldLoop.volume;
		float elapsedTime = 0f;
		float pctTransition = 0f;
		this.fadingLoop = true;
		while(pctTransition < 1f) {
			elapsedTime += DeltaTime;
			pctTransition = elapsedTime / fadeTime;
			this.sfxRainShieldLoop.volume = Mathf.Lerp(startVolume, 0f, pctTransition);
			if(fadeInRainLoop) {
				this.sfxRainLoop.volume = Mathf.Lerp(0f, this.rainVolume, pctTransition);
			}
			yield return null;
		}
		this.fadingLoop = false;
		yield break;
	}
	public IEnumerator FadeOutRainLoop(float fadeTime) {
		yield return StartCoroutine(FadeOutSound(this.sfxRainLoop, fadeTime, false));
		yield break;
	}
	public void LerpShieldLoopVolume(float lerpAmount) {
		if(this.rainLoopPlaying && !this.fadingLoop) {
			// A lerpAmount of 0 gives the rain loop at rainVolume with the shield loop silent. A
			// lerpAmount of 1 gives the shield loop at rainVolume + 0.1 with the rain loop silent.
			this.sfxRainShieldLoop.volume = Mathf.Lerp(0f, this.rainVolume + 0.1f, lerpAmount);
			this.sfxRainLoop.volume = Mathf.Lerp(this.rainVolume, 0f, lerpAmount);
		}
	}
	public override IEnumerator FadeIn(float fadeTime, AnimationCurve animCurve) {
		StartCoroutine(this.rainGradient.FadeIn(fadeTime, animCurve));
		// The gradient fade runs alongside but is not awaited. The storm itself only fades up to
		// 0.75 alpha.
		yield return StartCoroutine(FadeTo(0.75f, fadeTime, animCurve));
	}
	public override IEnumerator FadeOut(float fadeTime) {
		StartCoroutine(this.rainGradient.FadeOut(fadeTime));
		yield return StartCoroutine(base.FadeOut(fadeTime));
	}
	public void SetColor(Color newColor) {
		for(int i = 0; i < RainStorm.numLines; i++) {
			this.rainLines[i].SetColor(newColor, true);
		}
		for(int i = 0; i < this.rainSplashes.Length; i++) {
			this.rainSplashes[i].SetColor(newColor, true);
		}
	}
	public IEnumerator TransitionToColor(Color newColor, float transitionTime) {
		float elapsedTime = 0f;
		float pctTransition = 0f;
		// The start colour is taken from the first column only, and every line and splash is
		// lerped from it.
		Color startColor = this.rainLines[0].RendererColor;
		while(pctTransition < 1f) {
			elapsedTime += DeltaTime;
			pctTransition = elapsedTime / transitionTime;
			this.SetColor(Color.Lerp(startColor, newColor, pctTransition));
			yield return null;
		}
	}
	public void SwitchToLightningGradient() {
		this.rainGradient.Sprite = this.lightningGradientSprite;
	}
	public void SwitchToRainGradient() {
		this.rainGradient.Sprite = this.rainGradientSprite;
	}
	public IEnumerator PartialFadeOut(float fadeTime) {
		for(int i = 0; i < RainStorm.numLines; i++) {
			// Range(0, 2) returns 0 or 1, so each column has an even chance of fading out fully or
			// only down to 0.25.
			if(UnityEngine.Random.Range(0, 2) == 1) {
				StartCoroutine(this.rainLines[i].FadeOut(fadeTime));
			}
			else {
				StartCoroutine(this.rainLines[i].FadeTo(0.25f, fadeTime));
			}
		}
		yield return new WaitForSeconds(fadeTime);
	}
	public IEnumerator PartialFadeOutTwo(float fadeTime) {
		bool fadedLastTime = false;
		// Among columns with alpha above 0, every second one is faded, and invisible columns do
		// not break the alternation. Example: with visible columns 0, 1, 3 and 4, columns 0 and 3
		// fade out.
		for(int i = 0; i < RainStorm.numLines; i++) {
			if(this.rainLines[i].Alpha > 0f) {
				if(fadedLastTime) {
					fadedLastTime = false;
				}
				else {
					fadedLastTime = true;
					StartCoroutine(this.rainLines[i].FadeOut(fadeTime));
				}
			}
		}
		yield return new WaitForSeconds(fadeTime);
	}
	public IEnumerator FinishFadeOut(float fadeTime) {
		for(int i = 0; i < RainStorm.numLines; i++) {
			// Alpha is read when the call is made, so a column that is still fading from an
			// earlier call is faded again.
			if(this.rainLines[i].Alpha > 0f) {
				StartCoroutine(this.rainLines[i].FadeOut(fadeTime));
			}
		}
		yield return new WaitForSeconds(fadeTime);
	}
}
