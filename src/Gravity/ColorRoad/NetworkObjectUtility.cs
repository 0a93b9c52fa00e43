/*
 * Helpers for network objects identified by an int InstanceID. They create an object with a given
 * ID, re-key a dictionary by its values' IDs, and draw random positive IDs that avoid 0 and any
 * key already taken. The key generators throw after ten failed draws.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Gravity.ColorRoad
{
    public static class NetworkObjectUtility
    {
        private const int UniqueKeyMaxIterationCount = 10;


        /// <summary>
        /// The ID is set as given, with no check that it is unused.
        /// </summary>
        public static T CreateObject<T>(int instanceID) where T : INetworkObject, new()
        {
            T instance = new T();
            instance.InstanceID = instanceID;
            return instance;
        }

        /// <summary>
        /// Values are copied out before Clear, then re-added under their current InstanceID. If two
        /// values share an ID, Add throws.
        /// </summary>
        public static void RebuildDictionary<T>(IDictionary<int, T> dictionary) where T : INetworkObject
        {
            var list = new List<T>(dictionary.Values);
            dictionary.Clear();
            foreach (var item in list)
            {
                dictionary.Add(item.InstanceID, item);
            }
        }        

        public static int GenerateKey(ICollection<int> keys)
        {
            int instanceID;
            int iterationCount = 0;

            do
            {
                if (iterationCount >= UniqueKeyMaxIterationCount)
                {
                    throw new System.ApplicationException("Key generation failed");
                }

                // Masking with int.MaxValue clears the sign bit, so -5 becomes 2147483643. A draw
                // of 0 or of a taken key is retried, and after ten draws the next pass throws
                // ApplicationException.
                instanceID = Utility.GenerateRandomInt32() & int.MaxValue;

                iterationCount++;
            } while (keys.Contains(instanceID) || instanceID == 0);

            return instanceID;
        }

        /// <summary>
        /// Same as the overload above, except that a key in either collection counts as taken.
        /// </summary>
        public static int GenerateKey(ICollection<int> keys, ICollection<int> cacheKeys)
        {
            int instanceID;
            int iterationCount = 0;

            do
            {
                if (iterationCount >= UniqueKeyMaxIterationCount)
                {
                    throw new System.ApplicationException("Key generation failed");
                }

                instanceID = Utility.GenerateRandomInt32() & int.MaxValue;

                iterationCount++;
            } while (keys.Contains(instanceID) || cacheKeys.Contains(instanceID) || instanceID == 0);

            return instanceID;
        }

        /// <summary>
        /// Only 0 is rejected here, so uniqueness is left to the caller.
        /// </summary>
        public static int GenerateKey()
        {

            int instanceID;
            int iterationCount = 0;

            do
            {
                if (iterationCount >= UniqueKeyMaxIterationCount)
                {
                    throw new System.ApplicationException("Key generation failed");
                }

                instanceID = Utility.GenerateRandomInt32() & int.MaxValue;

                iterationCount++;
            } while (instanceID == 0);

            return instanceID;
        }
    }
}
