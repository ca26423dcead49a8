/*
 * Drives a nymph's animator. Each coroutine fires a trigger or bool, then waits on the animation
 * or state of the same name, so a caller can yield on it to sequence a scene. Start works out her
 * facing from the sign of her X scale.
 */
using UnityEngine;

using System.Collections;
using System.Collections.Generic;

//-------------------------------------------------------------------------------
// Nymph

//! An inheriting class for nymphs.
public class Nymph : Actor {

    /// <summary>
    /// When false, GestureExtend and GestureRetract end at once without firing any trigger, so
    /// Gesture does nothing.
    /// </summary>
    [SerializeField] private bool facingCamera = true;

    //-------------------------------------------------------------------------------
    // Methods

    //! Set the nymph's facing direction from her scale.
    protected override void Start() {
        base.Start();
        // Left is the default. A negative X scale means the model is mirrored, so she faces Right
        // and the animator's FacingLeft bool is cleared to match.
        facing = Facing.Left;
        if (LocalScale.x < 0f) {
            facing = Facing.Right;
            SetAnimatorBool("FacingLeft", false);
        }
    }

    public IEnumerator Duck() {
        SetAnimatorTrigger("Duck");
        yield return(StartCoroutine(WaitForAnimationToFinish("Duck")));
    }
    
    public IEnumerator Nod() {
        SetAnimatorTrigger("Nod");
        yield return(StartCoroutine(WaitForAnimationToFinish("Nod")));
    }
    
    public IEnumerator DoubleNod() {
        SetAnimatorTrigger("Nod_Double");
        yield return(StartCoroutine(WaitForAnimationToFinish("Nod_Double")));
    }
    
    public void Sway() {
        SetAnimatorBool("Sway", true);
    }
    
    public IEnumerator StopSwaying() {
        SetAnimatorBool("Sway", false);
        // Clearing the bool alone does not end the sway. Waiting for the Rest state lets a caller
        // resume only after the animator has settled there.
        yield return(StartCoroutine(WaitForAnimatorState("Rest")));
    }

    public IEnumerator Turn() {
        // Runs the two turns back to back. Each waits for its own clip, so Turn lasts the sum of
        // both and always ends facing right.
        yield return(StartCoroutine(TurnLeft()));
        yield return(StartCoroutine(TurnRight()));
    }

    public IEnumerator TurnLeft() {
        SetAnimatorTrigger("Turn_Left");
        yield return(StartCoroutine(WaitForAnimationToFinish("Turn_Left")));
    }

    public IEnumerator TurnRight() {
        SetAnimatorTrigger("Turn_Right");
        yield return(StartCoroutine(WaitForAnimationToFinish("Turn_Right")));
    }

    //! Extend her hand and wave to the camera.
    public IEnumerator Gesture() {
        yield return(StartCoroutine(GestureExtend()));
        yield return(StartCoroutine(GestureRetract()));
    }
    //! Extend her hand to the camera.
    public IEnumerator GestureExtend() {
        if (facingCamera) {
            SetAnimatorTrigger("Gesture_Extend");
            yield return(StartCoroutine(WaitForAnimationToFinish("Gesture_Extend")));
        }
    }
    //! Retract her hand from being extended.
    public IEnumerator GestureRetract() {
        if (facingCamera) {
            SetAnimatorTrigger("Gesture_Retract");
            yield return(StartCoroutine(WaitForAnimationToFinish("Gesture_Retract")));
        }
    }
}
