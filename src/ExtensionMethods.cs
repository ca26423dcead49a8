using BurlyDX;
using UnityEngine;

/// <summary>
/// Extension Methods class: This class is used to store all of the preset functions that perform an action on an instance of a type
/// and returns the result.
/// </summary>
public static class ExtensionMethods
{
    public static Vector3[] ToVector3Array(this BurlyVector3[] burlyVector3)
    {
        Vector3[] returnArray = new Vector3[burlyVector3.Length];
        for (int x = 0; x < burlyVector3.Length; ++x)
        {
            // Conversion stops at the first null element, so any later entries remain zero
            // vectors.
            if (burlyVector3[x] != null)
                returnArray[x] = new Vector3(burlyVector3[x].x, burlyVector3[x].y, burlyVector3[x].z);
            else
                break;
        }

        return returnArray;
    }

    public static BurlyVector3[] ToBurlyVector3Array(this Vector3[] vector3)
    {
        BurlyVector3[] returnArray = new BurlyVector3[vector3.Length];
        for (int x = 0; x < vector3.Length; ++x)
        {
            // Each element is copied field by field, so the returned array shares no references
            // with the input.
            returnArray[x] = new BurlyVector3(vector3[x].x, vector3[x].y, vector3[x].z);
        }

        return returnArray;
    }
}
