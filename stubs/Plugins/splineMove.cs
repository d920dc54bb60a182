// Stand-in for the SWS (Simple Waypoint System) plug-in's splineMove: the component that moves its
// object along a path; the scripts only set the speed at which it follows that path.
using UnityEngine;

namespace SWS
{
    public class splineMove : MonoBehaviour
    {
        // Speed at which the object follows its path.
        public float speed;
    }
}
