/*
 * Base for pooled objects. When hide is set, each enable starts a timer that deactivates the
 * object after hideAfter seconds, which leaves it inactive and ready for reuse. Subclasses
 * override OnObjectReset, which is called when a pool instance is reused.
 */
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
        /// Every activation starts the hide timer; deactivation stops it.
        /// </summary>
        protected virtual void OnEnable()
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
