// Stand-in for SVG Importer: vector-art assets and the components showing them keep what is set on them and draw nothing.
using UnityEngine;
using UnityEngine.UI;

namespace SVGImporter {
	/// An imported vector drawing; the stand-in holds only its name.
	public class SVGAsset : Object { }

	/// Shows an SVGAsset in the world, keeping its colour, bounds and sorting.
	public class SVGRenderer : Renderer {
		public SVGAsset vectorGraphics;
		public Color color = Color.white;

		/// Rebuilds the drawing from vectorGraphics and color; there is nothing to rebuild here.
		public void UpdateRenderer() { }
	}

	/// Shows an SVGAsset in the UI.
	public class SVGImage : MaskableGraphic { }

	/// Swaps the drawing of the SVGRenderer beside it frame by frame as an animation plays; no scene here has frames to swap.
	[RequireComponent(typeof(SVGRenderer))]
	public class SVGFrameAnimator : MonoBehaviour {
		/// Shows the current frame now, without waiting for the end of the frame.
		public void ForceUpdate() { }
	}
}
