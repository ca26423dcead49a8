/*
 * Plays the Fishing Village and the Credits from a chosen boot, driving narratives, drags, doors
 * and slides with scripted input. Long waits let each walk or animation end before its check.
 * Slide and Heading find a credits slide by its numbered name and read its heading's text. Camera
 * and layer positions are compared rounded to one decimal place.
 */
using TMPro;
using UnityEngine;
using Xunit;

/// <summary>Fishing Village and Credits, played from the start.</summary>
public class VillageRoomsTests {
	static GameObject Slide(int i) { return GameObject.Find("room_Credits/slides" + i); }
	static string Heading(int i) { return Slide(i).transform.Find("heading").GetComponent<TextMeshPro>().text; }

	[Fact]
	public void NewAdventureReadsTheMapWalksTheShoreAndEntersTheBakery() {
		using (Play play = new Play()) {
			play.Do("wait 2", "tap room_MainMenu/newAdventureButton", "wait 6");
			Assert.Equal("Fishing Village", Play.Scene);
			// The map narrative: five lines, each waiting for a touch, then the men walk up the dock
			play.Do("key Space", "wait 12", "key Space", "wait 3", "key Space", "wait 3", "key Space", "wait 3", "key Space", "wait 35");
			Assert.True((bool)Play.State.GetValue("FishingVillage", "didMapNarrative"));
			// Dragging the mask to the right takes the men and the view along the shore, waypoint by waypoint
			play.Do("drag 1200 540 1800 540", "wait 12", "drag 1700 540 1900 540", "wait 10");
			Assert.Equal(1600f, BurlyCamera.Manager.X, 1);
			Assert.Equal(800f, GameObject.Find("room_FishingVillage/bgCloudsDeparture").transform.position.x, 1); // the parallax layer follows at half the camera's pace
			play.Do("tap room_FishingVillage/bakeryDoor", "wait 5");
			Assert.Equal("Bakery", Play.Scene);
			Assert.Equal("FishingVillage", Play.State.PreviousRoom);
		}
	}

	[Fact]
	public void ADoorChosenWhileAnotherOpensIsTheOneTakenAndTheOtherCloses() {
		using (Play play = new Play("Bakery")) {
			play.Do("wait 10", "tap room_Bakery/door", "wait 15");
			Door coffeeShop = GameObject.Find("room_FishingVillage/coffeeShopDoor").GetComponent<Door>();
			// The second door is tapped 0.2 s after the first, while the first is still opening.
			play.Do("tap room_FishingVillage/coffeeShopDoor", "wait 0.2", "tap room_FishingVillage/blacksmitheryDoor", "wait 2");
			// Two seconds on, the first door is closed again, and the later scene shows that the
			// second choice won.
			Assert.False(coffeeShop.IsOpen);
			play.Do("wait 8");
			Assert.Equal("Blacksmithery", Play.Scene);
		}
	}

	[Fact]
	public void ALayerAddedWhilePlayingFollowsTheCameraAnchoredAtItsBottom() {
		using (Play play = new Play("Fishing Village")) {
			play.Do("wait 3");
			GameObject layer = new GameObject("layer");
			layer.AddComponent<Prop>();
			// The 0.5 is the pace checked below; the camera moves only after the layer is added.
			Object.FindObjectOfType<BurlyParallax>().AddLayer(layer.transform, 0.5f, 1f, false, true, true);
			BurlyCamera.Manager.X += 100;
			play.Do("wait 1");
			Assert.Equal(0.5f * BurlyCamera.Manager.X, layer.transform.position.x, 1); // at half the camera's pace
		}
	}

	[Fact]
	public void BackFromTheBakeryADragRightWalksOnToTheCoffeeShop() {
		using (Play play = new Play("Bakery")) {
			play.Do("wait 10", "tap room_Bakery/door", "wait 15", "drag 1000 540 1500 540", "wait 12");
			Assert.True(BurlyMask.Manager.AtWaypoint("Coffee Shop"));
		}
	}

	[Fact]
	public void CreditsShowTheSlidesInOrderThenReturnToTheVillage() {
		using (Play play = new Play("Credits")) {
			play.Do("wait 2");
			Assert.True(Slide(0).activeSelf);
			Assert.False(Slide(1).activeSelf);
			Assert.Equal("CRED_0001", Heading(0));
			// Headings are line codes and do not follow slide order: slide 4 carries CRED_0007 and
			// slide 7 carries CRED_0006.
			Assert.Equal("CRED_0007", Heading(4));
			Assert.Equal("CRED_0006", Heading(7));
			// By eight seconds in, the first slide has given way to the second.
			play.Do("wait 6");
			Assert.False(Slide(0).activeSelf);
			Assert.True(Slide(1).activeSelf);
			// Forty-five more seconds let the remaining slides run out before the return.
			play.Do("wait 45");
			Assert.Equal("Fishing Village", Play.Scene);
			Assert.Equal("Credits", Play.State.PreviousRoom);
		}
	}

	[Fact]
	public void FestivalBuildShowsToBeContinuedResetsAndGoesToTheMainMenu() {
		using (Play play = new Play("Credits", Play.EngineWith("festivalBuild"))) {
			Play.State.HasVisitedPath("wonDraugRace");
			// Two Space presses, three seconds apart, pass the festival's lines before the reset.
			play.Do("wait 3", "key Space", "wait 3", "key Space", "wait 6");
			Assert.Equal("Main Menu", Play.Scene);
			// The recorded win is cleared to false, not removed, since the bool cast needs the
			// key.
			Assert.False((bool)Play.State.VisitedPaths["wonDraugRace"]);
		}
	}
}
