/*
 * Controls a body of water and its set of animated waves, including their fades and a switch
 * between normal and DX colours. Start copies the shared wave settings into every Wave and places
 * each one at its own point in the cycle. OnEnable repeats this when the object is re-enabled.
 * waterColor holds the water's normal colour: Awake sets it from defaultWaterColor and Start
 * replaces it with the renderer's current colour. The transition methods lerp the water and waves
 * between the normal colours and the DX colours.
 */
using UnityEngine;
using System.Collections;
public class SeaWater : Prop {
	[SerializeField]
	private Vector2 travelDistance = new Vector2(0f, -44f);
	[SerializeField]
	private bool scaleWaves = true;
	[SerializeField]
	private Vector2 scaleFactor = Vector2.one;
	[SerializeField]
	private float fadeToAlpha = 0.5f;
	[SerializeField]
	private float fadeInTime = 1f;
	[SerializeField]
	private float fadeOutTime = 0.5f;
	[SerializeField]
	private float waveMoveTime = 4f;
	[SerializeField]
	private AnimationCurve movementCurve;
	[SerializeField]
	private Color defaultWaterColor;
	[SerializeField]
	private Color waterDXColor = new Color(1f, 1f, 1f, 0.75f);
	[SerializeField]
	private Color waveDXColor = new Color(1f, 1f, 1f, 0.75f);
	[SerializeField]
	private Prop water;
	[SerializeField]
	private Wave[] waves;
	private bool hasCalledStart;
	private Color waterColor;
	private int numWaves;
	/// <summary>
	/// Setting alpha directly also stops any fade in progress on the waves, so a running fade
	/// cannot overwrite the new value.
	/// </summary>
	public float Alpha {
		set {
			if(this.water != null) {
				this.water.Alpha = value;
			}
			for(int i = 0; i < this.waves.Length; i++) {
				this.waves[i].Alpha = value;
				this.waves[i].FadeWave = false;
				this.waves[i].StopFading();
			}
		}
	}
	public Color DefaultWaterColor {
		get {
			return this.defaultWaterColor;
		}
	}
	public Color WaterColor {
		get {
			return this.waterColor;
		}
		set {
			this.waterColor = value;
		}
	}
	public Color WaterDXColor {
		get {
			return this.waterDXColor;
		}
		set {
			this.waterDXColor = value;
		}
	}
	public Color WaveDXColor {
		get {
			return this.waveDXColor;
		}
		set {
			this.waveDXColor = value;
		}
	}
	public Prop Water {
		get {
			return this.water;
		}
	}
	public Color WaveColor {
		get {
			return this.waves[0].WaveColor;
		}
	}
	protected override void Awake() {
		base.Awake();
		if(this.water != null) {
			this.waterColor = this.defaultWaterColor;
		}
	}
	private void Start() {
		this.hasCalledStart = true;
		if(this.water != null) {
			this.waterColor = this.water.RendererColor;
		}
		this.numWaves = this.waves.Length;
		this.StartWaves();
	}
	private void OnEnable() {
		// OnEnable runs before Start the first time the object is enabled. The flag stops the
		// waves from being set up twice, and from being set up before numWaves is known.
		if(this.hasCalledStart) {
			this.StartWaves();
		}
	}
	public void StartWaves() {
		for(int i = 0; i < this.waves.Length; i++) {
			this.waves[i].Setup(this.travelDistance, this.scaleWaves, this.scaleFactor, this.movementCurve, this.fadeToAlpha, this.fadeInTime, this.fadeOutTime, this.waveMoveTime);
			// Each wave is given the total count and its own index, so the waves start at
			// different points in their movement.
			this.waves[i].StartInPosition(this.numWaves, i);
		}
	}
	public void SetWaveColor(Color newColor) {
		for(int i = 0; i < this.waves.Length; i++) {
			this.waves[i].SetColor(newColor, true);
		}
	}
	public void ResetWaveColor() {
		this.SetWaveColor(this.waves[0].WaveColor);
	}
	public override IEnumerator FadeIn() {
		yield return StartCoroutine(FadeIn(defaultFadeTime));
	}
	public override IEnumerator FadeIn(float fadeTime) {
		for(int i = 0; i < this.waves.Length; i++) {
			this.waves[i].FadeWave = true;
			// Each wave fades to the alpha of its own WaveColor, and the water fades to the alpha
			// of waterColor.
			StartCoroutine(this.waves[i].FadeIn(this.waves[i].WaveColor.a, fadeTime));
		}
		if(this.water != null) {
			// Only the water's fade is awaited. With no water, the coroutine ends at once while
			// the wave fades continue.
			yield return StartCoroutine(this.water.FadeIn(this.waterColor.a, fadeTime));
		}
	}
	public override IEnumerator FadeOut() {
		yield return StartCoroutine(FadeOut(defaultFadeTime, true));
	}
	public IEnumerator FadeOut(float fadeTime, bool fadeWater = true) {
		for(int i = 0; i < this.waves.Length; i++) {
			this.waves[i].FadeWave = false;
			StartCoroutine(this.waves[i].FadeOut(fadeTime));
		}
		if(fadeWater && this.water != null) {
			yield return StartCoroutine(this.water.FadeOut(fadeTime));
		}
	}
	public void SetToNormalState() {
		this.water.SetColor(this.waterColor, false);
		for(int i = 0; i < this.numWaves; i++) {
			this.waves[i].SetColor(this.waves[i].WaveColor, true);
		}
	}
	public void SetToDXState() {
		this.water.SetColor(this.waterDXColor, false);
		for(int i = 0; i < this.numWaves; i++) {
			this.waves[i].SetColor(this.waveDXColor, true);
		}
	}
	public IEnumerator TransitionToDXState() {
		yield return StartCoroutine(this.TransitionToState(true, this.defaultFadeTime));
	}
	public IEnumerator TransitionToDXState(float transTime) {
		yield return StartCoroutine(this.TransitionToState(true, transTime));
	}
	public IEnumerator TransitionToNormalState() {
		yield return StartCoroutine(this.TransitionToState(false, this.defaultFadeTime));
	}
	public IEnumerator TransitionToNormalState(float transTime) {
		yield return StartCoroutine(this.TransitionToState(false, transTime));
	}
	public IEnumerator TransitionToState(bool enteringDXState, float transTime) {
		// With no water, the whole transition is skipped, including the wave colours.
		if(this.water != null) {
			Color waterStartColor;
			Color waterEndColor;
			Color waveStartColor;
			Color waveEndColor;
			if(enteringDXState) {
				// Entering DX starts from the stored normal colour, while leaving DX starts from
				// the renderer's current colour. This way a transition that is interrupted partway
				// still ends on the normal colour.
				waterStartColor = this.waterColor;
				waterEndColor = this.waterDXColor;
				waveStartColor = this.waves[0].WaveColor;
				waveEndColor = this.waveDXColor;
			}
			else {
				waterStartColor = this.water.RendererColor;
				waterEndColor = this.waterColor;
				waveStartColor = this.waveDXColor;
				waveEndColor = this.waves[0].WaveColor;
			}
			// Both wave end colours have alpha 0, so the lerped colour always has alpha 0. The
			// waves receive it with preserveAlpha set.
			waveStartColor.a = 0f;
			waveEndColor.a = 0f;
			float elapsedTime = 0f;
			float pctTransition = 0f;
			while(pctTransition < 1f) {
				elapsedTime += DeltaTime;
				pctTransition = elapsedTime / transTime;
				this.water.SetColor(Color.Lerp(waterStartColor, waterEndColor, pctTransition), false);
				for(int i = 0; i < this.numWaves; i++) {
					this.waves[i].SetColor(Color.Lerp(waveStartColor, waveEndColor, pctTransition), true);
				}
				yield return null;
			}
		}
		yield break;
	}
	public IEnumerator TransitionWaveColor(Color destColor, float transTime) {
		// The start colour is taken from the first wave's renderer, and every wave is lerped from
		// it.
		Color waveStartColor = this.waves[0].RendererColor;
		waveStartColor.a = 0f;
		destColor.a = 0f;
		float elapsedTime = 0f;
		float pctTransition = 0f;
		while(pctTransition < 1f) {
			elapsedTime += DeltaTime;
			pctTransition = elapsedTime / transTime;
			for(int i = 0; i < this.numWaves; i++) {
				this.waves[i].SetColor(Color.Lerp(waveStartColor, destColor, pctTransition), true);
			}
			yield return null;
		}
		yield break;
	}
}
