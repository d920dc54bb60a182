using UnityEngine;

namespace MobileFPS
{
    /// <summary>
    /// An animation clip that does damage (e.g. a punch), and the part of it, in normalized time,
    /// where the damage is dealt.
    /// </summary>
    [System.Serializable]
    public class ClipDamageRange
    {
        // The clip that does damage.
        public AnimationClip targetClip;
        // Where in the clip the damage is dealt, 0 is the start and 1 the end.
        public DamageRange damageRange;

        [System.Serializable]
        public class DamageRange
        {
            public float min;
            public float max;
        }
    }
}
