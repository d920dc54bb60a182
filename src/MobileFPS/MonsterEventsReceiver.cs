using UnityEngine;

namespace MobileFPS
{
    // This class works very similar to PlayerEventsReceiver,
    // and very similar to the class found in NPC folder (EntityEventsReceiver). 
    public class MonsterEventsReceiver : MonoBehaviour
    {
        // Used for subscribing to monster events
        protected MonsterEvents monsterEvents;

        // On Awake we try to find the monster events script
        protected virtual void Awake()
        {
            // First we search in the parents.
            monsterEvents = GetComponentInParent<MonsterEvents>();

            // If we didn't find it, then search in the children.
            if (!monsterEvents)
                monsterEvents = GetComponentInChildren<MonsterEvents>();
        }
    }
}
