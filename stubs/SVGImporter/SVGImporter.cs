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

	/// Puts frames[frameIndex] on the SVGRenderer beside it whenever frameIndex (driven by an animation) moves to another frame.
	[RequireComponent(typeof(SVGRenderer))]
	public class SVGFrameAnimator : MonoBehaviour {
		public SVGAsset[] frames = new SVGAsset[0];
		public float frameIndex;
		int shownIndex = -1;

		void LateUpdate() {
			if ((int)frameIndex != shownIndex) ForceUpdate();
		}

		/// Shows the current frame now, without waiting for the end of the frame.
		public void ForceUpdate() {
			shownIndex = (int)frameIndex;
			if (frames.Length > 0) GetComponent<SVGRenderer>().vectorGraphics = frames[Mathf.Clamp(shownIndex, 0, frames.Length - 1)];
		}
	}
}
