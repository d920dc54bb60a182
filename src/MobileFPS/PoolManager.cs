using System.Collections.Generic;
using UnityEngine;

namespace MobileFPS
{
    public class PoolManager : MonoBehaviour
    {
        public static PoolManager instance { get; private set; }

        //Every prefab will have a queue to store its instances
        private Dictionary<int, Queue<PoolObjectInstance>> objectPools
            = new Dictionary<int, Queue<PoolObjectInstance>>();

        /// <summary>
        /// Only one instance is kept; any later copy destroys its own GameObject.
        /// </summary>
        void Awake()
        {
            if (!instance)
                instance = this;
            else if (instance != this)
                Destroy(gameObject);
        }
        
        public void CreatePoolForObject(GameObject prefab, int poolSize)
        {
            // Keyed by the prefab's instance ID. A second call for the same prefab is ignored,
            // even with another size.
            int instanceKey = prefab.GetInstanceID();

            if (objectPools.ContainsKey(instanceKey))
                return;
            
            //Create a GameObject to organize our pool objects in the hierarchy (not necessary)
            var poolHolder = new GameObject(prefab.name + " pool");
            poolHolder.transform.parent = transform;

            //Create a new queue to store our instances
            Queue<PoolObjectInstance> queue = new Queue<PoolObjectInstance>();

            //Enqueue the instances
            for (int i = 0; i < poolSize; i++)
            {
                queue.Enqueue(new PoolObjectInstance(prefab, poolHolder.transform));
            }

            //Add the queue to the Dictionary
            objectPools.Add(instanceKey, queue);
        }

        /// <summary>
        /// Round robin: with a pool of 5, the sixth call reuses the first instance even if it is
        /// still showing. Null for a prefab without a pool or a destroyed instance; a pool of size
        /// 0 makes Dequeue throw.
        /// </summary>
        public GameObject GetInstanceFromPool(GameObject prefab, Vector3 position, Quaternion rotation)
        {
            //Attempt to find the prefab asset (we use the instanceID as a key)
            int key = prefab.GetInstanceID();

            //Attempt to find a Dictionary key with the prefab asset instanceID
            if (objectPools.ContainsKey(key))
            {
                //We attempt to obtain an instance from the front of the Queue
                var instance = objectPools[key].Dequeue();

                //We re-enqueue the instance so it can be used forever (As long as user doesn't deplete the pool)
                objectPools[key].Enqueue(instance);

                return instance.UseObject(position, rotation);
            }

            return null;
        }
    }
}
