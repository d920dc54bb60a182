using UnityEngine;

namespace MobileFPS
{
    /// <summary>
    /// Represents a reload sound, these are played when reloading
    /// a weapon.
    /// </summary>
    [System.Serializable]
    public class ReloadSound
    {
        /// <summary>
        /// Seconds to wait after the previous reload sound.
        /// </summary>
        public float delay;
        public AudioClip clip;
    }
}
