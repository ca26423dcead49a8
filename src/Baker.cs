/*
 * Passes the serialized rolling-pin clips to PlayRandomSound on request.
 */
using UnityEngine;

public class Baker : Prop
{
    [ SerializeField ]
    private AudioClip [] sfxRollingPin;



    public void PlayRollingPinSound()
    {
        PlayRandomSound( sfxRollingPin );
    }
}
