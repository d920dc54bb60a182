using System.Collections;
using UnityEngine;

namespace MobileFPS
{
    public class PoolObject : MonoBehaviour
    {
        [SerializeField]
        protected bool hide = true;
        [SerializeField]
        protected float hideAfter = 15f;
        
        /// <summary>
        /// Start runs only on the first activation, so only the first use gets the hide timer;
        /// deactivation also stops it.
        /// </summary>
        protected virtual void Start()
        {
            if (hide)
            {
                StartCoroutine(HideAfter());
            }
        }

        public virtual void OnObjectReset()
        {

        }

        protected IEnumerator HideAfter()
        {
            yield return new WaitForSeconds(hideAfter);
            gameObject.SetActive(false);
        }
    }
}
