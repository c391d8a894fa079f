using System.Collections.Generic;
using UnityEngine;
using System.Linq;


namespace ResourceTrey
{
    public static class ResourceTrey
    {
        private static Dictionary<string, System.WeakReference> trey = new Dictionary<string, System.WeakReference>();

        /// <summary>
        /// Passes straight to Resources.Load: the path is relative to a Resources folder, without
        /// extension, and null comes back if nothing matches.
        /// </summary>
        public static T Load<T>(string s) where T : UnityEngine.Object
        {
            var obj = Resources.Load<T>(s);
            return obj;
        }
    
        public static void Clear()
        {

            var destroyalbeRef = trey.Where(item => item.Value.IsAlive).ToDictionary(i => i.Key);

        }

    }
}
