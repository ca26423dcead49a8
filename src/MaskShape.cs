/*
 * Holds inspector references to one mask's left and right MaskHalf and exposes them read-only.
 */
using UnityEngine;

public class MaskShape : BurlyObject
{
    // inspector
    [SerializeField] private MaskHalf maskLeft;
    [SerializeField] private MaskHalf maskRight;

    // public properties
    public MaskHalf MaskLeft {
        get {
            return maskLeft;
        }
    }

    public MaskHalf MaskRight {
        get {
            return maskRight;
        }
    }
}
