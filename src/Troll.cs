using UnityEngine;

using System.Collections;
using System.Collections.Generic;

//-------------------------------------------------------------------------------
// Troll

//! An inheriting class for the friendly troll.
public class Troll : Actor {
    [SerializeField] private Actor  trollEye;
    [SerializeField] private Prop   fgMask;
    [SerializeField] private Prop   mgMask;
    [SerializeField] private Prop   bgMask;
    [SerializeField] private Color  trollMaskColor;
    [SerializeField] private AudioClip sfxRise;
    [SerializeField] private AudioClip sfxTalk;

    private const float         defaultCameraShakeAmount = 5f;
    private bool                walkHasLooped;
    private BurlyCamera         camera;
    private DXMan               dxMan;
    private float               cameraShakeAmount = defaultCameraShakeAmount;
    private MeshRenderer[]      meshRenderers;

    //-------------------------------------------------------------------------------
    // Accessors
    
    public float CameraShakeAmount {
        get { return cameraShakeAmount; }
        set { cameraShakeAmount = value; }
    }

    public override float Width {
        get {
            // Combines the bounds of every child mesh; meshRenderers needs at least one entry or
            // index 0 throws.
            float masterMax = meshRenderers[0].bounds.max.x;
            float masterMin = meshRenderers[0].bounds.min.x;
            float currentMax;
            float currentMin;
            for(int i = 1; i < meshRenderers.Length; i++) {
                currentMax = meshRenderers[i].bounds.max.x;
                currentMin = meshRenderers[i].bounds.min.x;
                if (currentMax > masterMax) masterMax = currentMax;
                if (currentMin < masterMin) masterMin = currentMin;
            }
            return(masterMax - masterMin);
        }
    }

    public override float Height {
        get {
            float masterMax = meshRenderers[0].bounds.max.y;
            float masterMin = meshRenderers[0].bounds.min.y;
            float currentMax;
            float currentMin;
            for(int i = 1; i < meshRenderers.Length; i++) {
                currentMax = meshRenderers[i].bounds.max.y;
                currentMin = meshRenderers[i].bounds.min.y;
                if (currentMax > masterMax) masterMax = currentMax;
                if (currentMin < masterMin) masterMin = currentMin;
            }
            return(masterMax - masterMin);
        }
    }

    public override Vector3 LeftBound {
        get {
            Vector3 leftMinBound = meshRenderers[0].bounds.min;
            Vector3 currentMin;
            for(int i = 1; i < meshRenderers.Length; i++) {
                currentMin = meshRenderers[i].bounds.min;
                // Keeps the whole min vector of the renderer reaching furthest left, so y and z
                // come from that renderer.
                if (currentMin.x < leftMinBound.x) leftMinBound = currentMin;
            }
            return(leftMinBound);
        }
    }

    public override Vector3 RightBound {
        get {
            Vector3 rightMaxBound = meshRenderers[0].bounds.max;
            Vector3 currentMax;
            for(int i = 1; i < meshRenderers.Length; i++) {
                currentMax = meshRenderers[i].bounds.max;
                if (currentMax.x > rightMaxBound.x) rightMaxBound = currentMax;
            }
            return(rightMaxBound);
        }
    }

    //-------------------------------------------------------------------------------
    // Methods

    protected override void Awake() {
        base.Awake();

        meshRenderers = GetComponentsInChildren<MeshRenderer>();
        // The troll walks using the Run animator bool.
        walkAnimatorBool = "Run";
    }

    protected override void Start() {
        base.Start();

        camera = BurlyCamera.Manager;
        dxMan = DXMan.Manager;
    }

    //! Stand up on all fours with a bounce.
    public void StandUp() {
        SetAnimatorTrigger("StandUp");
        PlayAudioClip(sfxRise);
    }
    //! Reset animation to standing state.
    public void SetStanding() {
        SetAnimatorTrigger("StandingState");
        trollEye.SetAnimatorTrigger("NormalState");
    }
    //! Lurch forward as if getting slapped.
    public void Slump() {
        SetAnimatorTrigger("Slump");
    }
    //! Spring backwards in surprise.
    public void Startled() {
        SetAnimatorTrigger("Startled");
    }

    //! Ensure the entire mesh is moved the right direction.
    public override void Flip() {
        base.Flip();
        // Moves 48 units after the flip so the mesh stays in place.
        if (facing == Facing.Left) X -= 48f;
        else                       X += 48f;
    }

    public void HappyEye() {
        trollEye.SetAnimatorTrigger("Happy");
    }
    //! Make the eye look sad.
    public void SadEye() {
        trollEye.SetAnimatorTrigger("Sad");
    }
    //! Return the eye to its normal look.
    public void NormalEye() {
        trollEye.SetAnimatorTrigger("Normal");
    }
    public void NormalEyeState() {
        trollEye.SetAnimatorTrigger("NormalState");
    }
    public void HappyEyeState() {
        trollEye.SetAnimatorTrigger("HappyState");
    }
    
    //! Look to the camera and grin emphatically, eyes done with sparkles.
    public void HappyDance() {
        HappyEye();
        SetAnimatorBool("HappyDance", true);
    }

    //! Perform a single beat of speaking, with eye animation
    public void Talk() {
        SetAnimatorTrigger("Talk");
        PlayAudioClip(sfxTalk);
    }
    //! Perform a single beat of speaking, with eye animation
    public IEnumerator CoTalk() {
        Talk();
        yield return(StartCoroutine(WaitForAnimationToFinish("Troll-Talk")));
    }

    //-------------------------------------------------------------------------------
    // Custom Methods

    public override void Rest() {
        base.Rest();
        SetAnimatorBool("HappyDance", false);
        StopShakingCamera();
        walkHasLooped = false;
    }

    public void WalkHasLooped() {
        walkHasLooped = true;
    }

    //! Shake the camera as the troll walks through the scene
    public void ShakeCamera() {
        PlayFootstepSound();

        // The first walk loop makes only footstep sounds; shaking starts after WalkHasLooped.
        if (walkHasLooped) {
            StartCoroutine(camera.Shake(cameraShakeAmount, camera.MoveSpeed, true));
            StartCoroutine(dxMan.Shake(cameraShakeAmount, camera.MoveSpeed, true));
        }
        // tempMoveSpeed is zeroed on each footstep and set back by StopShakingCamera; a walk in
        // progress keeps its pace, as RampDownShakeAmount over its RemainingTime expects.
        tempMoveSpeed = 0f;
    }
    //! Ramp down the shaking.
    public IEnumerator RampDownShakeAmount(float rampDownTime) {
        float elapsedTime = 0f;
        float pctComplete = 0f;
        // Fades from the default amount to 0; for example, over 2 seconds the shake is 2.5 after
        // one second. The amount then goes back to the default.
        while(pctComplete < 1f) {
            elapsedTime += DeltaTime;
            pctComplete = elapsedTime / rampDownTime;
            // Always starts from the default shake, whatever amount was set before.
            cameraShakeAmount = Mathf.Lerp(defaultCameraShakeAmount, 0, pctComplete);
            yield return(null);
        }
        ResetShakeAmount();
    }

    //! Stop the camera from shaking.
    public void StopShakingCamera() {
        camera.StopShaking();
        dxMan.StopShaking();
        // Sets back what the footsteps zeroed.
        tempMoveSpeed = moveSpeed;
        ResetShakeAmount();
    }
    //! Reset shake amount.
    public void ResetShakeAmount() {
        cameraShakeAmount = defaultCameraShakeAmount;
    }
}
