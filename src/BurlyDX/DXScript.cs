using UnityEngine;
using SimpleJSON;

namespace BurlyDX {
	// A class that stores a zone of the screen that the text can render in
	public class XZone {
		private string name; // What is the name of the zone?
		private float x; // Where is the zone in terms of X?
		private int width; // How wide is the zone?

		public XZone(string zoneName, JSONNode newZone) {
			name = zoneName; // Store the zone's name
			width = newZone["Width"].AsInt; // Store the zone's width
			// Converts the zone's left edge to a centre offset, e.g. Position 100 and Width 200
			// gives 100 + 100 - 1365.5 = -1165.5.
			x = (newZone["Position"].AsInt + width / 2f) - 1365.5f; // Store where the zone is (adjusting the X position to be relative to the center of the screen)
		}

		public string Name { get { return this.name; } }
		public float X { get { return this.x; } }
		public int Width { get { return this.width; } }
	}

	// A class that stores a single "line" or blurb of text from the script
	public class DXLine {
		int lineLength; // Caching the length of the line for quick use
		private int yPosition; // The measure for how far from the top of the screen the text should start
		private string lineCode; // The alphanumeric code associated with this line
		private string lineText; // What is the line of text?
		private string xZone; // What is the string label associated with the x zone this line belongs in?
		private string yZone; // What is the string label associated with the y zone this line belongs in?

		// Empty default constructor
		public DXLine() {
			
		}

		// GETS/SETS
		public string LineCode { get { return this.lineCode; } }
		public string Text { get { return lineText; } }
		public string XZone { get { return xZone; } }
		public string YZone { get { return yZone; } }
		public int Length { get { return this.lineLength; } }
		public int YPosition { get { return this.yPosition; } }

		// Initializes the line with the given numeric information and text
		public void InitLine(JSONNode newLine) {
			lineCode = newLine["lineCode"]; // Store this line's code
			lineText = newLine["line"]; // Store the line's text
			// Reads Length straight away, so a line entry with no "line" field fails here rather
			// than storing an empty text.
			lineLength = lineText.Length; // Store the length of the line
			xZone = newLine["xZone"]; // Store the line's x zone
			yZone = newLine["yZone"]; // Store the line's y zone
			yPosition = newLine["position"].AsInt; // Store the line's Y position on the screen
		}
	}

	// A class that stores a single scene of text
	public class DXScene {
		private string sceneName; // What is the name of this scene in the DX script?
		private int sceneLength; // How long is this scene in terms of number of lines of text?
		private DXLine[] dxLines; // The array of lines in this scene

		// Empty default constructor
		public DXScene() {

		}
		
		// GETS/SETS
		public int Length { get { return this.sceneLength; } }
		public string Name { get { return this.sceneName; } }

		// Done getting/setting variables; now we can do fun stuff

		// Initializes the scene with the given lines of text
		public void InitScene(JSONNode newScene) {
			// The scene name comes from the first line only; an empty scene array has no index 0
			// to read it from.
			sceneName = newScene[0]["scene"]; // Store the scene's name
			sceneLength = newScene.Count; // Store how many lines the scene consists of
			dxLines = new DXLine[sceneLength]; // Initialize the DXLine array
			// Lines keep their file order, and GetLine returns the first match when two lines
			// share a code.
			for (int i = 0; i < sceneLength; i++) { // Iterate through all the lines in the array
				// Initialize the line object
				dxLines[i] = new DXLine();
				dxLines[i].InitLine(newScene[i]);
			}
		}

		// Returns the DXLine that matches the given line code
		public DXLine GetLine(string desiredLine) {
			for (int i = 0; i < sceneLength; i++) { // Iterate through all the lines in the scene
				// Found it!
				if (dxLines[i].LineCode == desiredLine) {
					return dxLines[i]; // Return the line
				}
			}
			return null; // Didn't find it :(
		}

		// Returns all the DXLine objects in this scene
		public DXLine[] Lines {
			get {
				return dxLines;
			}
		}
	}

	// A class for stroring an entire script from the DX file
	public class DXScript {
		private int numScenes; // How many scenes are in this script?
		private DXScene[] dxScenes; // Stores all the scenes in this script as an array of DXScenes

		// Initializes the text with as many scenes as the '.dx' file dictates
		public void InitScript(TextAsset dxFile) {
			// Each top-level entry of the parsed file becomes one scene, in file order.
			JSONNode jsonNode = JSON.Parse(dxFile.text); // Convert the .dx file to a workable JSONNode
			numScenes = jsonNode.Count; // Store how many scenes are in the file
			dxScenes = new DXScene[numScenes]; // Initialize the DXScene array
			for (int i = 0; i < numScenes; i++) { // Iterate through all the scenes in the array
				// Initialize the scene object
				dxScenes[i] = new DXScene();
				dxScenes[i].InitScene(jsonNode[i]);
			}
		}

		// Return a specific DXLine from one of the scenes in this script
		public DXLine GetLine(string desiredLine) {
			// Scenes are searched in order, so a line code repeated across scenes resolves to the
			// earliest scene that has it.
			for (int i = 0; i < numScenes; i++) { // Iterate through all the scenes in the array
				DXLine returnLine = null;
				returnLine = dxScenes[i].GetLine(desiredLine);
				// Found it!
				if (returnLine != null) {
					return returnLine; // Return the DX line
				}
			}
			return null; // Didn't find it :(
		}

		// Returns the scene with the given name
		public DXScene GetScene(string desiredScene) {
			// Returns the first scene with a matching name, or null when none matches, so callers
			// must check for null.
			for (int i = 0; i < numScenes; i++) { // Iterate through all the scenes
				if (dxScenes[i].Name == desiredScene) {
					return dxScenes[i]; // We found it!
				}
			}
			return null; // Didn't find it :(
		}
		
		// GETS/SETS
		public int NumScenes { get { return this.numScenes; } }
	}

}
