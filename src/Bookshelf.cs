using UnityEngine;
using System.Collections.Generic;
using static BurlyEngine;

/// <summary>
/// The shelf of finished adventures: one book for each adventure StateMan keeps in ShelfBooks,
/// labelled with the three scenes of its path and its code.
/// </summary>
public class Bookshelf : Prop {

	[SerializeField] private TextProp[] books; // One slot for each of the twelve books StateMan keeps, in the order finished

	// Shows a book in each slot whose adventure has been finished and hides the empty ones
	public void FillShelf() {
		Dictionary<string, object> shelfBooks = Manager.StateManager.ShelfBooks;
		for (int i = 0; i < books.Length; i++) {
			string key = "Book" + (i + 1);
			string code = (string)shelfBooks[key + "Code"];
			if (string.IsNullOrEmpty(code)) {
				books[i].Disable();
			} else {
				books[i].Enable();
				books[i].TextMesh.text = shelfBooks[key + "BranchOne"] + ", " + shelfBooks[key + "BranchTwo"] + ", " + shelfBooks[key + "BranchThree"] + ": " + code;
			}
		}
	}
}
