/*
 * Overlay for the underwater mask that copies the two MaskHalf positions onto outer and inner
 * props every LateUpdate and raises the inner pieces vertically while the mask is open. It also
 * crossfades two ambience channels by how far the left inner piece has travelled. Start caches the
 * managers and registers ResolutionUpdate, which sizes the render texture, background, alpha mask
 * and spell to the screen. Setup must then be called after Start, because it reads burlyMask,
 * which Start assigns. LateUpdate does nothing until Setup has supplied leftMask and the ambience
 * channels. BreakSpell runs the gradient sweep and freezes the crossfade.
 */
using UnityEngine;
using System.Collections;

public class MaskUnderwater : Prop
{
    [SerializeField] private Prop leftOuter;
    [SerializeField] private Prop rightOuter;

    [SerializeField] private Prop leftInner;
    [SerializeField] private Prop rightInner;

    [SerializeField] private Prop topLine;
    [SerializeField] private Prop bottomLine;
    [SerializeField] private Prop leftLine;
    [SerializeField] private Prop rightLine;

    [SerializeField] private BurlyObject maskUnderwaterBG;
    [SerializeField] private Camera maskCamera;
    [SerializeField] private Prop maskCameraProp;
    [SerializeField] private BurlyObject alphaMask;
    [SerializeField] private RenderTexture maskTexture;
    [SerializeField] private Prop spell;
    [SerializeField] private Prop spellBreakGradientLeft;
    [SerializeField] private Prop spellBreakGradientRight;
    [SerializeField] private BurlyObject spellBreakFill;

    [SerializeField] private AudioClip sfxSpellAmbience;
    [SerializeField] private AudioClip sfxExpandedSpellAmbience;
    private AudioSource spellAmbienceChannel;
    private AudioSource expandedSpellAmbienceChannel;

    // cached values
    private bool hasSetLeftInnerStartY = false;
    private bool hasSetRightInnerStartY = false;
    private bool spellBreaking = false;
    private BurlyCamera camera;
    private BurlyMask burlyMask;
    private float leftInnerStartY;
    private float rightInnerStartY;
    private float leftMaskTravelPct;
    private float maskUnderwaterBGExtents;
    private float spellGradientExtents;
    private MaskHalf leftMask;
    private MaskHalf rightMask;
    private UICamera uiCamera;

    /// <summary>
    /// Only the y values are used as vertical growth targets. leftInnerMax.x is the divisor for the
    /// ambience crossfade.
    /// </summary>
    private Vector2 leftInnerMax = new Vector2(-550.5f, -700);
    private Vector2 rightInnerMax = new Vector2(550.5f, 700);

    // private defaults
    private float defaultAmbienceVolume = 0.75f;

    // overrides
    public override float Alpha {
        get {
            return spell.Alpha;
        }
        set {
            spell.Alpha = value;
        }
    }

    // public property
    public Prop Spell {
        get {
            return spell;
        }
    }

    public Prop Camera {
        get {
            return maskCameraProp;
        }
    }

    // monobehavior callbacks
    protected override void Start() {
        base.Start();
        burlyMask = BurlyMask.Manager;
        camera = BurlyCamera.Manager;
        uiCamera = UICamera.Manager;
        // Widths are cached once and used as divisors for scaling to the screen.
        maskUnderwaterBGExtents = maskUnderwaterBG.Width;
        spellGradientExtents = spell.Width;
        // Resolution changes now resize everything. OnDestroy removes the registration.
        BurlyCamera.Manager.UpdateEvents.Add(new BurlyCamera.UpdateEvent(ResolutionUpdate));


        // inital resolution
        ResolutionUpdate();
    }

    private void LateUpdate() {
        // Skips all syncing until Setup has assigned the masks.
        if (leftMask != null) {
            leftOuter.Position2D = leftMask.Position2D;
            rightOuter.Position2D = rightMask.Position2D;

            leftInner.X = leftOuter.X;
            rightInner.X = rightOuter.X;

            // left and right growth
            if (leftMask.AtMax && rightMask.NearMax) {
                leftInner.Y = Mathf.MoveTowards(leftInner.Y, leftInnerMax.y, camera.MoveSpeed * DeltaTime);
                rightInner.Y = Mathf.MoveTowards(rightInner.Y, rightInnerMax.y, camera.MoveSpeed * DeltaTime);
            }
                // left and right shrink
            else {
                // When a half reaches x = 0 the inner piece snaps to 0. While it is shrinking, y
                // lerps from the value recorded at the first shrinking frame by the fraction
                // travelled back. Starting at -700 with the mask halfway to max gives t = 0.5, so
                // y is -350.
                if (!Mathf.Approximately(leftInner.Y, 0)) {
                    if (Mathf.Approximately(leftMask.X, 0f)) {
                        hasSetLeftInnerStartY = false;
                        leftInner.Y = 0f;
                    }
                    else if (leftMask.IsShrinking) {
                        if (!hasSetLeftInnerStartY) {
                            leftInnerStartY = leftInner.Y;
                            hasSetLeftInnerStartY = true;
                        }
                        leftInner.Y = Mathf.Lerp(leftInnerStartY, 0, 1f - (leftMask.X / leftMask.MaxPosition.x));
                    }
                    else {
                        // Outside a shrink, y eases toward 0 at camera speed and the recorded
                        // start is discarded, so the next shrink records a fresh one.
                        hasSetLeftInnerStartY = false;
                        leftInner.Y = Mathf.MoveTowards(leftInner.Y, 0, camera.MoveSpeed * DeltaTime);
                    }
                }
                else {
                    hasSetLeftInnerStartY = false;
                }

                if (!Mathf.Approximately(rightInner.Y, 0)) {
                    if (Mathf.Approximately(rightMask.X, 0f)) {
                        hasSetRightInnerStartY = false;
                        rightInner.Y = 0f;
                    }
                    else if (rightMask.IsShrinking) {
                        if (!hasSetRightInnerStartY) {
                            rightInnerStartY = rightInner.Y;
                            hasSetRightInnerStartY = true;
                        }
                        rightInner.Y = Mathf.Lerp(rightInnerStartY, 0, 1f - (rightMask.X / rightMask.MaxPosition.x));
                    }
                    else {
                        hasSetRightInnerStartY = false;
                        rightInner.Y = Mathf.MoveTowards(rightInner.Y, 0, camera.MoveSpeed * DeltaTime);
                    }
                }
                else {
                    hasSetRightInnerStartY = false;
                }
            }

            // spell ambience crossfade - do not affect if spell is breaking
            if (!spellBreaking) {
                // A leftInner.X of -275.25 gives 0.5, so both channels play at 0.375. Lerp clamps
                // t, so a positive X keeps only the default ambience at 0.75.
                leftMaskTravelPct = leftInner.X / leftInnerMax.x;
                spellAmbienceChannel.volume = Mathf.Lerp(defaultAmbienceVolume, 0f, leftMaskTravelPct);
                expandedSpellAmbienceChannel.volume = Mathf.Lerp(0f, defaultAmbienceVolume, leftMaskTravelPct);
            }
        }
    }

    // ResolutionUpdate is called whenever aspect ratio of the screen changes - in the editor this can happen
    // a lot as the editor resizes, in a game this should virtually never happen on a mobile device since the
    // aspect ratio is locked.
    private void ResolutionUpdate() {
        // World width is derived from the UI camera's height times its aspect ratio.
        float newWidth = uiCamera.Height * uiCamera.Camera.aspect;

        // mask texture
        if (maskTexture.IsCreated()) {
            maskTexture.DiscardContents();
            maskTexture.Release();
        }

        maskTexture.height = Screen.height;
        maskTexture.width = Mathf.RoundToInt(maskTexture.height * uiCamera.Camera.aspect);

        // Quality settings use 0 for antialiasing off, while a RenderTexture expects 1 for no
        // multisampling.
        if (QualitySettings.antiAliasing != 0) {
            maskTexture.antiAliasing = QualitySettings.antiAliasing;
        }
        else {
            maskTexture.antiAliasing = 1;
        }

        // Scales are ratios of the new screen size to the widths cached in Start.
        maskUnderwaterBG.LocalXScale = newWidth/maskUnderwaterBGExtents;
        maskUnderwaterBG.LocalYScale = uiCamera.Height/maskUnderwaterBGExtents;
        maskTexture.Create();


        // alpha mask
        alphaMask.LocalXScale = newWidth;
        alphaMask.LocalYScale = uiCamera.Height;


        // spell
        spell.LocalXScale = newWidth / spellGradientExtents;
        spell.LocalYScale = uiCamera.Height / spellGradientExtents;


        // mask camera
        maskCamera.targetTexture = maskTexture;
        maskCamera.orthographicSize = uiCamera.OrthographicSize;
        maskCamera.Render();
    }

    protected override void OnDestroy() {
        base.OnDestroy();
        BurlyCamera.Manager.UpdateEvents.Remove(new BurlyCamera.UpdateEvent(ResolutionUpdate));
    }

    // all alterations interfere with the masks and overlays always being set to the same world position,
    // just in different sorting layers, thus in the same place
    // this is called manually instead of in start since start is occasionally called before BurlyMask's
    // awake and the masks aren't yet set
    public void Setup() {
        leftMask = burlyMask.MaskLeft;
        rightMask = burlyMask.MaskRight;
        spellAmbienceChannel = MXMan.Manager.GetChannel(sfxSpellAmbience);
        expandedSpellAmbienceChannel = MXMan.Manager.GetChannel(sfxExpandedSpellAmbience);
    }

    public IEnumerator BreakSpell(float breakTime, AnimationCurve animCurve) {
        // spellBreaking is never cleared here, so the ambience crossfade stays frozen after a
        // break begins.
        spellBreaking = true;
        Vector2 leftGradientDestination = new Vector2(uiCamera.LeftBound, 1f);
        Vector2 rightGradientDestination = new Vector2(uiCamera.RightBound, 1f);

        // With a right bound of 512, scaling takes 512/1024 = half of breakTime.
        float scaleTime = (512f/(rightGradientDestination.x + 512f)) * breakTime;
        StartCoroutine(spellBreakGradientLeft.ScaleTo(new Vector3(1f, spellBreakGradientLeft.LocalYScale, 1f), scaleTime));
        StartCoroutine(spellBreakGradientRight.ScaleTo(new Vector3(1f, spellBreakGradientRight.LocalYScale, 1f), scaleTime));

        StartCoroutine(spellBreakGradientLeft.MoveTo(leftGradientDestination, breakTime, false));
        StartCoroutine(spellBreakGradientRight.MoveTo(rightGradientDestination, breakTime, false));

        // The fill is stretched to the gap between the two gradients, divided by 100, until the
        // left gradient stops moving.
        while (spellBreakGradientLeft.IsMoving) {
            spellBreakFill.LocalXScale = (spellBreakGradientRight.X - spellBreakGradientLeft.X)/100f;
			yield return null;
		}
    }
}
