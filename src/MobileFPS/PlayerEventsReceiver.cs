using UnityEngine;

namespace MobileFPS
{
    // This class works very similar to MonsterEventsReceiver,
    // scripts that need the player events inherit from it.
    public class PlayerEventsReceiver : MonoBehaviour
    {
        // Used for subscribing to player events
        protected PlayerEvents playerEvents;

        // On Awake we try to find the player events script
        protected virtual void Awake()
        {
            // First we search in the parents.
            playerEvents = GetComponentInParent<PlayerEvents>();

            // If we didn't find it, then search in the children.
            if (!playerEvents)
                playerEvents = GetComponentInChildren<PlayerEvents>();
        }
    }
}
