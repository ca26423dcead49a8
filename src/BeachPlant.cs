/*
 * Start wires the serialized TouchListener to OnTouch, which calls PlayAnimation(false) only when
 * IsAnimating is false, so touches mid-animation are ignored.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

using static BurlyEngine;

public class BeachPlant : Prop
{
    [ SerializeField ]
    private TouchListener   touchListener;



    protected override void Start()
    {
        base.Start();

        touchListener.OnTouch = OnTouch;
    }



    private void OnTouch( TouchInfo touch )
    {
        if ( !IsAnimating )
        {
            PlayAnimation( false );
        }
    }
}
