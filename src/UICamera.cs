/*
 * Keeps a single UI camera alive across scene loads: the first instance registers itself in static
 * fields and survives loads, and later copies destroy themselves. Other code reads the shared
 * camera, its starting orthographic size and fixed horizontal bounds through the static Manager.
 */
using UnityEngine;

using static BurlyEngine;

/// <summary>
/// This class will live on the UI cameras between scene loads.
/// </summary>
public class UICamera : MonoBehaviour
{
    /// <summary>
    /// The bounds are symmetric, and their span, 2731, is the width ResolutionUpdate stores.
    /// </summary>
    public  const   float   leftBound = -1365.5f;
    public  const   float   rightBound = 1365.5f;

    /// <summary>
    /// Static, so every instance's Camera property returns the first instance's camera.
    /// </summary>
    private static  Camera      camera;
    private static  UICamera    uiCamera;

    private         float       width;
    private         float       height;

    private         float       initialSize;
    private         float       orthographicSize;



    public static   UICamera    Manager
    {
        get
        {
            return uiCamera;
        }
    }
    public Camera   Camera
    {
        get
        {
            return camera;
        }
    }
    public float    InitialSize
    {
        get
        {
            return initialSize;
        }
    }
    public  float   LeftBound
    {
        get
        {
            return leftBound;
        }
    }
    public  float   RightBound
    {
        get
        {
            return rightBound;
        }
    }
    public  float   Width
    {
        get
        {
            return width;
        }
    }
    public  float   Height
    {
        get
        {
            return height;
        }
    }
    public  float   OrthographicSize
    {
        get
        {
            return camera.orthographicSize;
        }
        set
        {
            camera.orthographicSize = value;
        }
    }



    /// <summary>
    /// Called when loaded.
    /// </summary>
    void Awake()
    {
        // initialSize is recorded once, from the first instance, before any changes through
        // OrthographicSize.
        if ( uiCamera == null )
        {
            uiCamera = this;
            camera = GetComponent<Camera>();
            DontDestroyOnLoad( gameObject );
            
            initialSize = camera.orthographicSize;
        }
        else
        {
            Destroy( gameObject );
        }
    }
	


    public void ResolutionUpdate()
    {
        // Orthographic size is half the view height, so doubling it gives the full height; width
        // stays fixed.
        height  = camera.orthographicSize * 2;
        width   = 2731;
    }
}
