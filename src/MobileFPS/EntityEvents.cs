using UnityEngine;

namespace MobileFPS
{
    // This class basically holds all the events of an any alive entity,
    // player, monster, mutant, NPC, etc... Try to use this if you
    // need to modify an existing script, or add a script, so we don't have copy and pasted
    // code, thus this is where you should define events.
    public class EntityEvents : MonoBehaviour
    {
        // Invoked when this entity dies
        public event System.Action OnDeath;
        // Invoked when this entity respawns/spawns
        public event System.Action OnRespawn;
        // Invoked when health of this entity changes (on hit, or healed)
        public event System.Action<float, float, HealthChangeType> OnHealthChanged;

        // Holds whether this entity is alive or not.
        private bool alive = true;

        // Invokes OnDeath event, only if this entity is NOT already dead.
        public void TriggerOnDeath()
        {
            // If we are already dead: stop here.
            if (!alive)
                return;

            // If the event is not null (meaning there are subscribers)
            if (OnDeath != null)
            {
                // The entity is now dead
                alive = false;
                // Invoke the event
                OnDeath();
            }
        }

        // Invokes OnRespawn event.
        public void TriggerOnRespawn()
        {
            // If the event is not null (meaning there are subscribers)
            if (OnRespawn != null)
            {
                // Invoke the event
                OnRespawn();
            }
            // The entity is now alive
            alive = true;
        }

        // Invokes OnHealthChanged event
        public void TriggerHealthChange(float healthDelta, float currentHealth, HealthChangeType changeType)
        {
            // healthDelta is the change and currentHealth the value after it.
            if (OnHealthChanged != null)
                OnHealthChanged(healthDelta, currentHealth, changeType);
        }
    }
}
