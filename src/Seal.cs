/*
 * Makes a resting seal bob up and down. LateUpdate starts a bob coroutine whenever the seal is
 * idle, and that coroutine loops until it sees movement.
 */
using UnityEngine;

using System.Collections;
using System.Collections.Generic;

//-------------------------------------------------------------------------------
// Seal

//! An inheriting class for an ambient seal.
public class Seal : Actor {

    private bool    isBobbing;
    private float   originalY;

    //-------------------------------------------------------------------------------
    // Methods

    private void LateUpdate() {
        // isBobbing stops a second bob coroutine from being started every frame while one is
        // running.
        if (!isBobbing && !isMoving) StartCoroutine(BobWhileResting());
    }
    
    private IEnumerator BobWhileResting() {
        isBobbing = true;
        
        // isMoving is only tested between cycles, so a cycle already begun finishes all 16 frames
        // even after a move starts.
        while(!isMoving) {
            // Each step waits two frames, then moves one unit. Y goes 0, -1, -2, -3, -2, -1, 0,
            // +1, 0 from the start, so every cycle ends where it began.
            yield return(null);
            yield return(null);
            Y -= 1;
            yield return(null);
            yield return(null);
            Y -= 1;
            yield return(null);
            yield return(null);
            Y -= 1;
            yield return(null);
            yield return(null);
            Y += 1;
            yield return(null);
            yield return(null);
            Y += 1;
            yield return(null);
            yield return(null);
            Y += 1;
            yield return(null);
            yield return(null);
            Y += 1;
            yield return(null);
            yield return(null);
            Y -= 1;
        }

        isBobbing = false;
    }
}
