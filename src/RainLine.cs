/*
 * Animates one column of rain as two line segments that leapfrog each other downward. Start picks
 * a per-instance fall time and caches the UI camera, so Rainfall must not run before it. Rainfall
 * first drops the whole pair from just above the camera view to just below it. It then loops for
 * as long as isFalling stays true: the lower segment jumps above the other with a new random
 * shape, and both slide down by one segment height. RainStorm sets IsSplashing while a splash is
 * playing under this column.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
public class RainLine : Prop {
	[SerializeField]
	private SVGImporter.SVGAsset[] lineTypes;
	[SerializeField]
	private Prop lineOne;
	[SerializeField]
	private Prop lineTwo;
	private const float defaultFallTime = 2f;
	private bool isFalling;
	private bool isSplashing;
	private float fallTime;
	private int numLineTypes;
	private Prop tempLine;
	private SVGImporter.SVGAsset tempSVGAsset;
	private UICamera uiCamera;
	private Vector2 fallDestination;
	/// <summary>
	/// The getter reads only lineOne, and the setter keeps both segments at the same alpha.
	/// </summary>
	public override float Alpha {
		get {
			return this.lineOne.Alpha;
		}
		set {
			this.lineOne.Alpha = value;
			this.lineTwo.Alpha = value;
		}
	}
	public bool IsSplashing {
		get {
			return this.isSplashing;
		}
		set {
			this.isSplashing = value;
		}
	}
	/// <summary>
	/// Compares world Y, so the answer stays correct after Rainfall swaps the two fields.
	/// </summary>
	public Prop LowerLine {
		get {
			if(this.lineOne.Y < this.lineTwo.Y) {
				return this.lineOne;
			}
			return this.lineTwo;
		}
	}
	private void Start() {
		this.numLineTypes = this.lineTypes.Length;
		// This is a float Range, so the value lies between 1.25 and 2 seconds and differs per
		// column, which keeps the columns out of step.
		this.fallTime = UnityEngine.Random.Range(1.25f, RainLine.defaultFallTime);
		this.uiCamera = UICamera.Manager;
	}
	public IEnumerator Rainfall() {
		if(!this.isFalling) {
			this.isFalling = true;
			this.lineOne.SVGFile = this.RandomLineType();
			this.lineTwo.SVGFile = this.RandomLineType();
			// Places lineTwo so that its bottom edge sits at the top of the view, and stacks
			// lineOne directly on top of it.
			this.Y = this.uiCamera.OrthographicSize + this.lineTwo.Bounds.extents.y;
			this.lineOne.Y = this.lineTwo.Bounds.max.y + this.lineOne.Bounds.extents.y;
			yield return StartCoroutine(MoveTo(new Vector2(this.X, -this.uiCamera.OrthographicSize - this.lineTwo.Bounds.extents.y), fallTime * 2f));
			while(this.isFalling) {
				// Swaps the fields so that lineOne always names the segment that is about to be
				// recycled, which is the lower one.
				this.tempLine = this.lineTwo;
				this.lineTwo = this.lineOne;
				this.lineOne = this.tempLine;
				this.lineOne.SVGFile = this.RandomLineType();
				this.lineOne.LocalY += this.lineTwo.Bounds.size.y + this.lineOne.Bounds.size.y;
				StartCoroutine(this.lineOne.MoveToLocal(new Vector2(this.lineOne.LocalX, this.lineOne.LocalY - this.lineTwo.Bounds.size.y), this.fallTime));
				// Only lineTwo's move is awaited. Both moves use the same distance and time, so
				// the pair finishes together before the next swap.
				yield return StartCoroutine(this.lineTwo.MoveToLocal(new Vector2(this.lineTwo.LocalX, this.lineTwo.LocalY - this.lineTwo.Bounds.size.y), this.fallTime));
			}
		}
	}
	private SVGImporter.SVGAsset RandomLineType() {
		return this.lineTypes[UnityEngine.Random.Range(0, this.numLineTypes)];
	}
	public void SetColor(Color newColor, bool preserveAlpha = false) {
		this.lineOne.SetColor(newColor, preserveAlpha);
		this.lineTwo.SetColor(newColor, preserveAlpha);
	}
}
