using UnityEngine;

namespace MobileFPS
{
    public static class ExtensionMethods
    {
        //This functions searches all the hierarchy (children, children, children...) every time is called
        public static Transform FindDeepChild(this Transform parent, string name)
        {
            // Checks direct children first, then each child's subtree depth-first; null when
            // nothing matches.
            var result = parent.Find(name);
            
            if (result)
                return result;

            foreach (Transform child in parent)
            {
                result = child.FindDeepChild(name);
                
                if (result)
                    return result;
            }

            return null;
        }
    }
}
