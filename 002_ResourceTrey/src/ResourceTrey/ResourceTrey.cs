/*
 * Loads assets by path straight through Resources.Load. A static table maps strings to weak
 * references, and Clear gathers the entries whose targets are still alive into a dictionary keyed
 * by name.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;


namespace ResourceTrey
{
    public static class ResourceTrey
    {
        private static Dictionary<string, System.WeakReference> trey = new Dictionary<string, System.WeakReference>();

        public static T Load<T>(string path) where T : UnityEngine.Object
        {
            return Resources.Load<T>(path);
        }
    
        public static void Clear()
        {

            var destroyableRef = trey.Where(item => item.Value.IsAlive).ToDictionary(i => i.Key);

        }

    }
}
