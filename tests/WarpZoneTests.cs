/*
 * Boots the Warp Zone and checks that it holds nineteen chickens with distinct labels. It then
 * taps one chicken twice and expects a single move to the Bakery, shown by one printed scene line.
 */
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>The Warp Zone, one chicken a destination.</summary>
public class WarpZoneTests {
	[Fact]
	public void TouchingAChickenFluttersItAndWarpsToItsRoomOnce() {
		using (Play play = new Play("Warp Zone")) {
			play.Do("wait 2");
			Assert.Equal(19, Object.FindObjectsOfType<WarpZoneItem>().Length);
			Assert.Equal(19, Object.FindObjectsOfType<WarpZoneItem>().Select(item => item.GetComponentInChildren<TMPro.TextMeshPro>().text).Distinct().Count());
			play.Do("tap room_WarpZone/items2/chicken", "tap room_WarpZone/items2/chicken", "wait 3");
			Assert.Equal("Bakery", Play.Scene);
			Assert.Equal("Bakery", Play.State.CurrentRoom);
			Assert.Equal(1, play.Printed("[scene] Bakery"));
		}
	}
}
