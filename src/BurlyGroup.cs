using System.Collections;
using UnityEngine;

/// <summary>
/// This prop is composed of several props.
/// </summary>
public class BurlyGroup : Prop {

    /// <summary>
    /// The array of layers that comprise this prop.
    /// </summary>
    [SerializeField]
    private Prop[] layers;
    /// <summary>
    /// The number of layers that comprise this prop.
    /// </summary>
    private int numLayers;
    /// <summary>
    /// The last index of the layers array.
    /// </summary>
    private int highestIndex;
    /// <summary>
    /// The array of mesh renderers that comprise this prop.
    /// </summary>
    private MeshRenderer[] meshRenderers;

    /// <summary>
    /// The fist layer's transparency.
    /// </summary>
    public override float Alpha {
        // Only the first layer is read. The setter gives every layer the same value, so the first
        // layer stands for the group. With no layers the group reports fully opaque (1).
        get {
            if (numLayers > 0) {
                return layers[0].Alpha;
            }
            return 1;
        }
        set {
            for (int i = 0; i < numLayers; i++) {
                layers[i].Alpha = value;
            }
        }
    }
    /// <summary>
    /// The rightmost point between the layers minus the leftmost point between the layers.
    /// </summary>
    public override float Width {
        get {
            // Bounds are world-space boxes, so this is the span of the union of the boxes. For
            // example, renderers spanning x 0..2 and 1..5 give a width of 5 - 0 = 5.
            float rightBound = meshRenderers[0].bounds.max.x;
            float leftBound = meshRenderers[0].bounds.min.x;
            float max;
            float min;
            for (int i = 1; i < meshRenderers.Length; i++) {
                max = meshRenderers[i].bounds.max.x;
                min = meshRenderers[i].bounds.min.x;
                if (max > rightBound) {
                    rightBound = max;
                }
                if (min < leftBound) {
                    leftBound = min;
                }
            }
            return rightBound-leftBound;
        }
    }
    /// <summary>
    /// The highest point between the layers minus the lowest point between the layers.
    /// </summary>
    public override float Height {
        get {
            // This works like Width but on the y axis. For example, y spans -1..1 and 0..3 give a
            // height of 3 - (-1) = 4.
            float upperBound = meshRenderers[0].bounds.max.y;
            float lowerBound = meshRenderers[0].bounds.min.y;
            float max;
            float min;
            for (int i = 1; i < meshRenderers.Length; i++) {
                max = meshRenderers[i].bounds.max.y;
                min = meshRenderers[i].bounds.min.y;
                if (max > upperBound) {
                    upperBound = max;
                }
                if (min < lowerBound) {
                    lowerBound = min;
                }
            }
            return upperBound-lowerBound;
        }
    }
    /// <summary>
    /// The leftmost point between the layers.
    /// </summary>
    public override Vector3 LeftBound {
        get {
            // The whole min corner of the renderer with the smallest x is returned. Its y and z
            // come from that renderer, not from the lowest point of the group.
            Vector3 bound = meshRenderers[0].bounds.min;
            Vector3 point;
            for (int i = 1; i < meshRenderers.Length; i++) {
                point = meshRenderers[i].bounds.min;
                if (point.x < bound.x) {
                    bound = point;
                }
            }
            return bound;
        }
    }
    /// <summary>
    /// The rightmost point between the layers.
    /// </summary>
    public override Vector3 RightBound {
        get {
            // The whole max corner of the renderer with the largest x is returned. Its y and z
            // belong to that renderer only.
            Vector3 bound = meshRenderers[0].bounds.max;
            Vector3 point;
            for (int i = 1; i < meshRenderers.Length; i++) {
                point = meshRenderers[i].bounds.max;
                if (point.x > bound.x) {
                    bound = point;
                }
            }
            return bound;
        }
    }

    /// <summary>
    /// Initializes the layers array and the array of mesh renderers.
    /// </summary>
    protected override void Awake() {
        // The layer count and last index are fixed here. Later changes to the layers array are not
        // reflected by the loops below.
        numLayers = layers.Length;
        highestIndex = numLayers - 1;
        // This collects every MeshRenderer under this object, including nested ones, not only the
        // layers. Size and bounds therefore measure all child meshes.
        meshRenderers = GetComponentsInChildren<MeshRenderer>();
        base.Awake();
    }

    /// <summary>
    /// Starts the task of changing the color of the layers.
    /// </summary>
    /// <param name="newColor"> The color to change the layers to </param>
    /// <param name="transitionTime"> The time the color change should take </param>
    public IEnumerator TransitionToColor(Color newColor, float transitionTime) {
        // This stops before the last layer, which is started separately below.
        for (int i = 0; i < highestIndex; i++) {
            // These coroutines run on this object at the same time and are not awaited.
            StartCoroutine(layers[i].TransitionToColor(newColor, transitionTime));
        }
        // Only the last layer is yielded on, so a caller waiting on this resumes when that layer
        // finishes. The other layers get the same duration, so they end at about the same time.
        yield return StartCoroutine(layers[highestIndex].TransitionToColor(newColor, transitionTime));
    }
    /// <summary>
    /// Sets the color of the layers.
    /// </summary>
    /// <param name="newColor"> The color to change the layers to </param>
    /// <param name="preserveAlpha"> Should the changed layers preserve their original transparency? </param>
    public void SetColor(Color newColor, bool preserveAlpha = false) {
        for (int i = 0; i < numLayers; i++) {
            layers[i].SetColor(newColor, preserveAlpha);
        }
    }
    /// <summary>
    /// Hides all the layers.
    /// </summary>
    public void Hide() {
        for (int i = 0; i < numLayers; i++) {
            layers[i].Hide();
        }
    }
    /// <summary>
    /// Shows all the layers.
    /// </summary>
    public void Show() {
        for (int i = 0; i < numLayers; i++) {
            layers[i].Show();
        }
    }
}
