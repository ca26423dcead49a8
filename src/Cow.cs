using UnityEngine;

/// <summary>
/// The cow in the chicken shed, who flicks her tail and moos when touched.
/// </summary>
public class Cow : Prop {

	// Her own sound is the moo
	public void Flick() { PlayAnimation("Cow-Flick"); }
}
