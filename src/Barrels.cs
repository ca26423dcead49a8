/*
 * Each public method plays one serialized clip (bob, pick-up or drop) through PlayAudioClip,
 * always passing false as the second argument.
 */
using UnityEngine;

using static BurlyEngine;

public class Barrels : Prop
{
    [ SerializeField ]
	private AudioClip sfxBob;
    
    [ SerializeField ]
	private AudioClip sfxPickUp;
	
    [ SerializeField ]
	private AudioClip sfxDrop;



	public void PlayBobSound() { PlayAudioClip( sfxBob, false ); }
	public void PlayPickUpSound() { PlayAudioClip( sfxPickUp, false ); }
    public void PlayDropSound() { PlayAudioClip( sfxDrop, false ); }
}
