using UnityEngine;

namespace MobileFPS
{
    public class PoolObjectInstance
    {
        private GameObject gameObject;
        private Transform transform;
        private PoolObject poolObject;

        /// <summary>
        /// Instances start inactive; the first UseObject runs their Awake and Start.
        /// </summary>
        public PoolObjectInstance(GameObject prefab, Transform parent)
        {
            gameObject = Object.Instantiate(prefab);
            transform = gameObject.transform;
            transform.parent = parent;
            // Also finds subclasses such as ImpactFX; null when the prefab has none.
            poolObject = transform.GetComponent<PoolObject>();

            gameObject.SetActive(false);
        }

        public GameObject UseObject(Vector3 position, Quaternion rotation)
        {
            /*If our object doesn't exist, the queue reference is still available but associated objects were destroyed,
            this is really helpful for reloading scenes when using pool pattern*/
            if (!gameObject)
                return null;

            // Activated before moving, so OnEnable code sees the old pose; OnObjectReset runs
            // after the new one is set.
            gameObject.SetActive(true);
            transform.position = position;
            transform.rotation = rotation;
            
            //If our object has a poolObjectScript, we reset the object
            if (poolObject)
            {
                poolObject.OnObjectReset();
            }

            return gameObject;
        }
    }
}
