/*
 * Serializable three-float vector with implicit conversions to and from Vector3; each conversion
 * builds a new value.
 */
using UnityEngine;

[System.Serializable]
public class BurlyVector3 {
    public float x;
    public float y;
    public float z;

    public BurlyVector3(float newX, float newY, float newZ) {
        x = newX;
        y = newY;
        z = newZ;
    }

    /// <summary>
    /// A null BurlyVector3 throws here.
    /// </summary>
    public static implicit operator Vector3(BurlyVector3 burlyVector3) {
        return new Vector3(burlyVector3.x, burlyVector3.y, burlyVector3.z);
    }

    public static implicit operator BurlyVector3(Vector3 vector3) {
        return new BurlyVector3(vector3.x, vector3.y, vector3.z);
    }
}
