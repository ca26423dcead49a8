/*
 * Controls a wisp and its three aura props. Appearing, vanishing, dimming and dragging each pair a
 * named animation with a sound and alpha fades. When active, the wisp is opaque and the auras sit
 * at half alpha; when hidden, all four are at zero. Several coroutines compare the current SVG
 * frame with appearFrameFive to start a fade partway through an animation.
 */
using UnityEngine;
using SVGImporter;

using System.Collections;
using System.Collections.Generic;

//-------------------------------------------------------------------------------
// Wisp

//! An inheriting class for one of the wispy little bits.
public class Wisp : Prop {
    [SerializeField] private Prop       leftAura;
    [SerializeField] private Prop       centerAura;
    [SerializeField] private Prop       rightAura;
    /// <summary>
    /// This frame is compared with SVGFile in Appear, Disappear and Diminish. Reaching it, or the
    /// animation ending first, starts the delayed fade.
    /// </summary>
    [SerializeField] private SVGAsset   appearFrameFive;
    [SerializeField] private AudioClip  sfxAppear;
    [SerializeField] private AudioClip  sfxAppearToDot;
    [SerializeField] private AudioClip  sfxDisappear;
    [SerializeField] private AudioClip  sfxDisappearToDot;
    [SerializeField] private AudioClip  sfxUnderwaterAppear;
    [SerializeField] private AudioClip  sfxUnderwaterDisappear;

    /// <summary>
    /// isAppearing covers only Appear's run. isActive is set by ActiveState and at the end of
    /// Appear, and cleared by InactiveState and at the start of Disappear.
    /// </summary>
    private bool    isAppearing;
    private bool    isActive;
    private bool    isBeingDraggedLeft;
    private bool    isBeingDraggedRight;

    //-------------------------------------------------------------------------------
    // Accessors

    /// Accessor for testing if the wisp is active.
    public bool IsActive { get { return isActive; } }

    /// Accessor for testing if the wisp is appearing.
    public bool IsAppearing { get { return isAppearing; } }

    /// Accessor for testing if this wisp is being dragged.
    public bool IsBeingDragged {
        // Drag always sets exactly one of the two flags and EndDrag clears both, so this holds
        // from Drag until EndDrag.
        get { return isBeingDraggedLeft || isBeingDraggedRight; }
    }
    /// Accessor for testing if this wisp is being dragged left.
    public bool IsBeingDraggedLeft { get { return isBeingDraggedLeft; } }
    /// Accessor for testing if this wisp is being dragged right.
    public bool IsBeingDraggedRight { get { return isBeingDraggedRight; } }

    public Prop LeftAura { get { return leftAura; } }
    public Prop CenterAura { get { return centerAura; } }
    public Prop RightAura { get { return rightAura; } }

    //-------------------------------------------------------------------------------
    // Methods

    protected override void Start() {
        base.Start();
        // All four start invisible until Appear or ActiveState brings them up.
        Alpha = 0f;
        leftAura.Alpha = 0f;
        centerAura.Alpha = 0f;
        rightAura.Alpha = 0f;
    }

    public void ActiveState() {
        // Sets the settled look at once, with no fade or sound: the wisp opaque and each aura at
        // 0.5.
        Alpha = 1f;
        leftAura.Alpha = 0.5f;
        centerAura.Alpha = 0.5f;
        rightAura.Alpha = 0.5f;
        PlayAnimation("Wisp-Idle");
        isActive = true;
    }

    public void InactiveState() {
        PlayAnimation("Wisp-Dot");
        Alpha = 0f;
        leftAura.Alpha = 0f;
        centerAura.Alpha = 0f;
        rightAura.Alpha = 0f;
        isActive = false;
    }

    public void PlayAppearSound() {
        PlayAudioClip(sfxAppear);
    }

    public void PlayAppearToDotSound() {
        PlayAudioClip(sfxAppearToDot);
    }

    public void PlayDisappearSound() {
        PlayAudioClip(sfxDisappear);
    }

    public void PlayDisappearToDotSound() {
        PlayAudioClip(sfxDisappearToDot);
    }

    public IEnumerator Appear(bool earlyAuraFadeIn = false) {
        isAppearing = true;
        StartCoroutine(FadeIn(1f / 15f));
        PlayAnimation("Wisp-Appear");
        PlayAppearSound();
        if (!earlyAuraFadeIn) {
            while(SVGFile != appearFrameFive && IsAnimating) yield return(null);
            StartCoroutine(centerAura.FadeTo(0.5f, 1f / 5f));
            StartCoroutine(leftAura.FadeTo(0.5f, 1f / 5f));
            StartCoroutine(rightAura.FadeTo(0.5f, 1f / 5f));
        } else {
            // With earlyAuraFadeIn, the auras fade in straight away and a little faster, over 1/6
            // s rather than 1/5 s.
            StartCoroutine(centerAura.FadeTo(0.5f, 1f / 6f));
            StartCoroutine(leftAura.FadeTo(0.5f, 1f / 6f));
            StartCoroutine(rightAura.FadeTo(0.5f, 1f / 6f));
        }
        while(IsAnimating) yield return(null);
        isAppearing = false;
        // The wisp only counts as active once the appear animation has finished.
        isActive = true;
    }

    public IEnumerator Disappear(bool earlyFade = false) {
        isActive = false;
        PlayAnimation("Wisp-Disappear");
        PlayDisappearSound();
        StartCoroutine(centerAura.FadeOut(1f / 6f));
        StartCoroutine(leftAura.FadeOut(1f / 6f));
        StartCoroutine(rightAura.FadeOut(1f / 6f));
        if (earlyFade) {
            // Early fade: after 1/30 s the wisp fades over 4/15 s, instead of waiting for frame
            // five and fading over 1/5 s.
            yield return(new WaitForSeconds(1f/30f));
            StartCoroutine(FadeOut(4f / 15f));
        }
        else {
            while(SVGFile != appearFrameFive && IsAnimating) yield return(null);
            StartCoroutine(FadeOut(1f / 5f));
        }
        while(IsAnimating) yield return(null);
    }

    public IEnumerator Diminish() {
        // Dims the center aura to 0.25 and leaves the wisp at half alpha. The side auras are left
        // as they are.
        StartCoroutine(centerAura.FadeTo(0.25f, 1f));
        StartCoroutine(CoPlayAnimation("Wisp-Disappear"));
        PlayDisappearToDotSound();
        while(SVGFile != appearFrameFive && IsAnimating) yield return(null);
        yield return(StartCoroutine(FadeTo(0.5f, 1f/5f)));
    }

    public IEnumerator UnderwaterTrail() {
        PlayAudioClip(sfxUnderwaterAppear);
        StartCoroutine(FadeIn(1f / 15f));
        // The appear and trail animations run in turn with a half-second pause between them. The
        // final one-second fade out is not awaited, so the coroutine ends while the wisp is still
        // fading.
        yield return(StartCoroutine(CoPlayAnimation("Wisp-Appear")));
        yield return(new WaitForSeconds(0.5f));
        PlayAudioClip(sfxUnderwaterDisappear);
        yield return(StartCoroutine(CoPlayAnimation("Wisp-UnderwaterTrail")));
        StartCoroutine(FadeOut(1f));
    }

    public IEnumerator FadeOutAll(float fadeTime) {
        StartCoroutine(leftAura.FadeOut(fadeTime));
        StartCoroutine(rightAura.FadeOut(fadeTime));
        StartCoroutine(centerAura.FadeOut(fadeTime));
        // The auras fade alongside the wisp over the same fadeTime, but only the wisp's own fade
        // is awaited.
        yield return(StartCoroutine(FadeOut(fadeTime)));
    }

    public IEnumerator FadeInAll(float fadeTime) {
        StartCoroutine(leftAura.FadeTo(0.5f, fadeTime));
        StartCoroutine(rightAura.FadeTo(0.5f, fadeTime));
        StartCoroutine(centerAura.FadeTo(0.5f, fadeTime));
        yield return(StartCoroutine(FadeIn(fadeTime)));
    }

    //! Ready the wisp for dragging, putting it in the dragging animation mode.
    public void Drag(bool dragLeft = false) {
        // Flips only when the X scale sign disagrees with the drag direction: a left drag expects
        // a negative scale and a right drag a positive one. For example, scale 1 with dragLeft
        // true flips, while scale -1 with dragLeft true does not.
        if ((dragLeft && LocalXScale > 0f) || (!dragLeft && LocalXScale < 0f)) {
            Flip();
        }
        isBeingDraggedLeft  = dragLeft;
        isBeingDraggedRight = !dragLeft;
        PlayAnimation("Wisp-Drag");
    }

    public void EndDrag() {
        isBeingDraggedLeft  = false;
        isBeingDraggedRight = false;
        // Returns to idle without flipping back, so the wisp keeps facing the last drag direction.
        PlayAnimation("Wisp-Idle");
    }

    public void PlayFloatDownAnimation() {
        PlayAnimation("Wisp-FloatDown");
    }
}
