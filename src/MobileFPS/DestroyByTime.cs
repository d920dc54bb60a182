/*
 * Schedules its object to be destroyed destroyAfter seconds after Start, which is one second by
 * default.
 */
using UnityEngine;

namespace MobileFPS
{
    public class DestroyByTime : MonoBehaviour
    {
        [SerializeField]
        private float destroyAfter = 1f;

        void Start()
        {
            Destroy(gameObject, destroyAfter);
        }
    }
}
