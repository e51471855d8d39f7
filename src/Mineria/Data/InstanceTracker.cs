/*
 * Static per-type-name integer counts held in one shared dictionary, read through Snapshot under a
 * lock on that dictionary.
 */
using System.Collections.Generic;

namespace Mineria.Data
{
	public class InstanceTracker
    {
        public InstanceTracker()
        {
        }

        private static Dictionary<string, int> s_initializeMapInstance()
        {
            return new Dictionary<string, int>();
        }

        public static void Increase(string type)
        {
        }

        public static void Decrease(string type)
        {
        }

        public static void Increase(object obj)
        {
        }

        public static void Decrease(object obj)
        {
        }

        /// <summary>
        /// Copies the entries while holding the lock, so the caller gets an independent dictionary
        /// it can read or change without locking or touching the shared counts.
        /// </summary>
        public static Dictionary<string, int> Snapshot()
        {
            Dictionary<string, int> mapInstance = new Dictionary<string, int>();
            lock (s_mapInstance)
            {
                foreach (string type in s_mapInstance.Keys)
                {
                    mapInstance[type] = s_mapInstance[type];
                }
            }
            return mapInstance;
        }

        private static Dictionary<string, int> s_mapInstance = s_initializeMapInstance();
	}
}
