/*
 * Pooled impact effect. Each time the pool reuses it, it clears leftover particles from every
 * listed system and plays them again from the start.
 */
using UnityEngine;

namespace MobileFPS
{
    public class ImpactFX : PoolObject
    {
        [SerializeField] private ParticleSystem[] particles;
        
        public override void OnObjectReset()
        {
            for (int i = 0; i < particles.Length; i++)
            {
                particles[i].Clear();
                particles[i].Play();
            }
        }
    }
}
