/*
 * Serializable per-room waypoint data: names, one Vector2 list per burly-men entry, and camera
 * points. BurlyMenWaypoints wraps each list because Unity does not serialize nested arrays
 * directly.
 */
using UnityEngine;

namespace BurlyWaypoints {
    [System.Serializable]
    public class RoomWaypoints {
        [SerializeField]
        string[] names;

        [SerializeField]
        BurlyMenWaypoints[] burlyMenWaypoints;

        [SerializeField]
        Vector2[] cameraWaypoints;

        public int NumWaypoints {
            // Counts names only; the other arrays are not checked against this length.
            get { return names.Length; }
        }

        public string[] Names {
            get { return names; }
        }

        /// <summary>
        /// Returns the stored array itself, so callers can change its elements.
        /// </summary>
        public BurlyMenWaypoints[] BurlyWaypoints {
            get { return burlyMenWaypoints; }
        }
        
        public Vector2[] CameraWaypoints {
            get { return cameraWaypoints; }
        }
    }

    [System.Serializable]
    public class BurlyMenWaypoints {
        [SerializeField]
        Vector2[] waypoints;

        public Vector2[] Waypoints {
            get { return waypoints; }
        }
    }
}
