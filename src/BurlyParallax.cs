using UnityEngine;
using System.Collections.Generic;

// Used for grouping parallax scrolling instances together for organization
[System.Serializable]
public class ParallaxLayer {

	[SerializeField] private Transform layer; // Points to the Transform of the layer
	[SerializeField] private BurlyObject singleObject; // Stores the BurlyObject for a single object layer
	[SerializeField] private BurlyGroup groupObject; // Stores the BurlyGroup for an object group layer
	[SerializeField] private bool lensCompression = true; // Should we try to keep our scroll behind a lens?
	[SerializeField] private bool maintainVisibleSize; // Should we maintain the visual size of the layer (i.e. scale it)?

	[SerializeField] private bool anchorScaleAtBottom; // Should we anchor the bottom of the scale if we're keeping the visual size of the layer?
	[SerializeField] private float positionScale; // What is the scale factor for determining a new position?
	[SerializeField] private float scaleIntensity = 1f; // What is the scale factor for how much we zoom?

	// Constructor
	public ParallaxLayer(Transform layerTransform, float positionFactor, float zoomFactor, bool willMaintainVisibleSize, bool hasLensCompression, bool anchorAtBottom) {
		layer = layerTransform;
		singleObject = layerTransform.GetComponent<BurlyObject>();
		groupObject = layerTransform.GetComponent<BurlyGroup>();
		positionScale = positionFactor;
		scaleIntensity = zoomFactor;
		maintainVisibleSize = willMaintainVisibleSize;
		lensCompression = hasLensCompression;
		anchorScaleAtBottom = anchorAtBottom;
	}
	
	// Getters/Setters
	public bool MaintainVisibleSize { get { return maintainVisibleSize; } }
	public bool LensCompression { get { return lensCompression;  } }
	public bool AnchorScaleAtBottom { get { return anchorScaleAtBottom; } }
	public Transform Layer { get { return layer; } }
	public float PositionScale { get { return positionScale; } }
	public float ScaleIntensity { get { return scaleIntensity; } }
	/// <summary>
	/// Both properties read and write the layer Transform directly; the layer must be assigned or
	/// they throw.
	/// </summary>
	public Vector3 Position { get { return layer.position;} set { layer.position = value;} }
	public Vector3 LocalScale { get { return layer.localScale;} set { layer.localScale = value;} }
	/// <summary>
	/// Uses the single object when it is set and otherwise the group, so a layer needs one of the
	/// two assigned.
	/// </summary>
	public float HalfOriginalHeight { get { if (singleObject != null) { return singleObject.HalfOriginalHeight; } else { return groupObject.HalfOriginalHeight; } } }
}

// Parallax layers for playing with parallax scrolling (requires the layers are siblings of the object components within them or just positioned at 0, 0, 0 relative to their children).
// Use the editor window for parallax to create the Parallax object in the scene (it'll fix the object for you if you accidentally destroyed it)
public class BurlyParallax : MonoBehaviour {

	[SerializeField] private Vector2 cameraRelativePoint; // This stores the relative point from the initial position we should consider when calculating the position of the layer
	[SerializeField] private List<ParallaxLayer> layers; // This stores our list of Transforms that we would like to pan against as the camera moves
	private BurlyCamera camera; // Point to the camera singleton
	private float prevCameraSize; // Store the previous orthographic size of the camera
	private float cameraZoomFactor; // What is the camera's zoom factor
	private int numLayers; // How many layers are there?
	private Vector2 layerTargetPosition; // Stores the new calculation for a position to try moving the layer to
	private List<Vector2> initialLayerPositions; // Stores the initial position of all the layers for referencing the target position
	private List<Vector2> initialLayerScales; // Stores the initial scale of all the layers for referencing the target position
	private Vector2 prevCameraPosition; // Store the last known position of the camera
	private Vector3 layerTargetScale; // Stores the new calculation for a scale to try scaling the layer to
	private Vector3 newLayerPosition; // Store new layer positions for scaling for perspective
	/// <summary>
	/// Forces one pass even when the camera is still, so layers snap to their offset when parallax
	/// starts.
	/// </summary>
	private bool forceUpdate; // Force the scroll to update? (Need for the initial update when the level starts)
	private bool parallaxActive = false; // Used by the camera component to determine if we should update camera scrolling yet

	// Getters/Setters
	public Vector2 RelativePoint { get { return cameraRelativePoint; } set { cameraRelativePoint = value; } }

	// Initialize stuffs! (Turns out initialization comes at the wrong time for add layers, so let's do initialization in Start).
	void Start () {
		camera = BurlyCamera.Manager; // Setup the camera object
		// numLayers must stay equal to layers.Count and to both initial lists; AddLayer and
		// RemoveLayer keep them in step.
		numLayers = layers.Count; // Figure out how long the layer count is
		prevCameraPosition = camera.Position2D; // Store the camera position
		prevCameraSize = camera.OrthographicSize; // Store the camera orthographic size
		// We really only need the initial scales, so just store them for each layer
		initialLayerScales = new List<Vector2>(); // Create the new list for remembering layer scales
		for (int i = 0; i < numLayers; i++) { // Iterate through all the layers
			// Scales are captured in Start, but positions wait until StartParallax, so layers can
			// be placed between the two.
			initialLayerScales.Add(layers[i].LocalScale); // Store the layer's current scale
		}
	}
		
	// Scroll the layers in LateUpdate to give any other Camera movement priority over this (in case they're driven by the camera, like player dust)
	void LateUpdate () {
		if (parallaxActive) { // Is parallax active?
			ParallaxUpdate(); // Update the parallax
		}
	}
	
	// Enable the parallax filter
	public void StartParallax() {
		// Positions are captured again on every StartParallax, so restarting uses the layers'
		// current positions as the new base.
		initialLayerPositions = new List<Vector2>(); // Make the new list for remembering layer positions
		for (int i = 0; i < numLayers; i++) { // Iterate through all the layers
			initialLayerPositions.Add(layers[i].Position); // Store the layer's current position
		}
		this.prevCameraPosition = camera.Position2D; // Store the camera previous position
		this.prevCameraSize = camera.OrthographicSize; // Store the camera previous orthographic size
		parallaxActive = true; // We're actually going to do some parallax stuffs
		forceUpdate = true; // Make a pre-emptive call to update the layers to the player's initial distance value (because Time.time == 0 at the start)
	}

	// Enable the parallax filter with a given relative point
	public void StartParallaxRelativeToPoint(Vector2 relativePoint) {
		cameraRelativePoint = relativePoint;
		StartParallax();
	}

	// Disable the parallax filter
	public void StopParallax() {
		parallaxActive = false;
	}

	// Update the parallax positions of every layer based on the current position of the camera
	public void ParallaxUpdate() {
		// Skips the per-layer work on frames where the camera neither moves nor zooms.
		if (forceUpdate || camera.IsMoving || camera.IsZooming || camera.Position2D != prevCameraPosition || !Mathf.Approximately(camera.OrthographicSize, prevCameraSize)) { // Has the camera moved or zoomed?
			for (int i = 0; i < numLayers; i++) { // Iterate through all the layers
				// Position scaling
				layerTargetPosition = initialLayerPositions[i] + layers[i].PositionScale * (camera.Position2D - cameraRelativePoint); // Calculate a temporary position
				newLayerPosition = layers[i].Position; // Get the layer's position first
				// Only X follows the camera; Y keeps its current value unless bottom anchoring
				// sets it below.
				newLayerPosition.x = layerTargetPosition.x; // We'll calculate the vertical separately
				layers[i].Position = newLayerPosition; // Update the layer's new X (as well as Z) position
				// When both flags are set, MaintainVisibleSize wins over lens compression.
				if (layers[i].MaintainVisibleSize || layers[i].LensCompression) { // Should we maintain a consistent visible size or scale based on a camera lens as well as horizontal panning?
					if (layers[i].MaintainVisibleSize) { // Consistent Visible Size?
						cameraZoomFactor = camera.ZoomScaleFactor;
					} else if (layers[i].LensCompression) { // Camera Lens Compression?
						cameraZoomFactor = camera.CurrentZoomFactor;
					}
					// ScaleIntensity blends from the initial scale to the zoomed one, e.g. scale
					// 1, zoom 1.2 and intensity 0.5 gives 1.1.
					layerTargetScale = initialLayerScales[i] + ((initialLayerScales[i]  * cameraZoomFactor - initialLayerScales[i]) * layers[i].ScaleIntensity);
					// Z is fixed at 1 so zooming never scales depth.
					layerTargetScale.z = 1f;
					layers[i].LocalScale = layerTargetScale; // Maintain a visible distance delta for the layer's scale
					if (layers[i].AnchorScaleAtBottom) { // Do we need to adjust the scaling layer's vertical position to keep anchored to a single point?
						// Moves the layer by the height lost or gained to scaling, e.g. scale 0.8
						// and half height 10 lowers it by 2.
						newLayerPosition.y = initialLayerPositions[i].y - ((1f - layerTargetScale.y) * layers[i].HalfOriginalHeight);
						layers[i].Position = newLayerPosition;
					}
				}
			}
			if (forceUpdate) { // Is this the first update?
				forceUpdate = false; // Latch!
			}
		}
		// Saved every frame, including skipped ones, so the next frame compares against the latest
		// camera state.
		prevCameraPosition = camera.Position2D; // Update the previous camera position
		prevCameraSize = camera.OrthographicSize; // Update the previous camera size
	}
	
	// Adds a layer to the parallax filter during runtime
	public void AddLayer(Transform transform, float positionScale, float zoomScale, bool maintainVisibleSize, bool lensCompression, bool anchorAtBottom = false) {
		layers.Add(new ParallaxLayer(transform, positionScale, zoomScale, maintainVisibleSize, lensCompression, anchorAtBottom)); // Add the layer to the list of layers
		// Throws if StartParallax has not run yet, since the position list is only created there.
		initialLayerPositions.Add(transform.position); // Store the initial position of the transform
		initialLayerScales.Add(transform.localScale); // Store the scale of the layer to be able to zoom from only the camera and not extraneous transformations accidentally applied
		numLayers++; // Increase the layer count
	}
	
	// Removes a layer from the parallax filter during runtime
	public void RemoveLayer(int layerIndex) {
		// Removes the same index from all three lists so they stay aligned; an index out of range
		// throws before numLayers changes.
		layers.RemoveAt(layerIndex); // Remove the layer's layer transform from the list
		initialLayerPositions.RemoveAt(layerIndex); // Remove the layer's position relative to the parallax filter
		initialLayerScales.RemoveAt(layerIndex); // Remove the layer's scale relative to the parallax filter
		numLayers--; // Decrease the layer count
	}
}
