using System;
using System.Collections.Generic;

namespace AudioNote.Util.SimpleHttpServer
{
    /// <summary>
    /// Generates and validates nonce values for use by the Digest authentication
    /// method.
    /// </summary>
    internal class NonceValueManager
    {
        /// <summary>
        /// Generating an eleventh nonce evicts the oldest, so earlier challenges stop working.
        /// </summary>
        private const int MAX_COUNT = 10;       // Allow up to this many outstanding nonce values
        /// <summary>
        /// A nonce turns stale on its tenth use, so it authenticates at most nine requests.
        /// </summary>
        private const int MAX_REUSE_COUNT = 10; // Maximum number of reuses of a single nonce value

        private object syncObj;
        private Dictionary<string, int> useCounts;
        private LinkedList<string> allNonceValues;

        public NonceValueManager()
        {
            syncObj = new object();
            useCounts = new Dictionary<string, int>();
            allNonceValues = new LinkedList<string>();
        }

        /// <summary>
        /// Generates a new nonce value.
        /// </summary>
        /// <returns>The new nonce value</returns>
        public string Generate()
        {
            // The 16 GUID bytes encode to a 24-character Base64 string.
            string value = Convert.ToBase64String(Guid.NewGuid().ToByteArray());
            lock (syncObj)
            {
                // The list and dictionary are changed together under the lock. The list keeps
                // issue order, so eviction is oldest-first.
                if (allNonceValues.Count == MAX_COUNT)
                {
                    string removedValue = allNonceValues.First.Value;
                    allNonceValues.RemoveFirst();
                    useCounts.Remove(removedValue);
                }
                useCounts[value] = 0;
                allNonceValues.AddLast(value);
            }
            return value;
        }

        /// <summary>
        /// Increments the use count of a nonce value.
        /// </summary>
        /// <param name="nonceValue">The nonce value to increment</param>
        /// <param name="newUseCount">[out] New value of the use count</param>
        /// <param name="isStale">[out] Flags whether the nonce value is stale</param>
        /// <returns>True if it was valid to increment the nonce value; false if the nonce
        /// value does not exist</returns>
        public bool IncrementUseCount(string nonceValue, out int newUseCount,
            out bool isStale)
        {
            lock (syncObj)
            {
                if (useCounts.TryGetValue(nonceValue, out newUseCount))
                {
                    newUseCount++;
                    useCounts[nonceValue] = newUseCount;
                    // On reaching the limit the nonce is removed. newUseCount is set to -1 so it
                    // can never equal a client's nc.
                    if (newUseCount >= MAX_REUSE_COUNT)
                    {
                        InvalidateNonceValue(nonceValue);
                        newUseCount = -1;
                        isStale = true;
                    }
                    else
                        isStale = false;
                    return true;
                }
                else
                {
                    // An unknown nonce returns false with a count of 0 and isStale false.
                    newUseCount = 0;
                    isStale = false;
                    return false;
                }
            }
        }

        /// <summary>
        /// Invalidates a nonce value.
        /// </summary>
        /// <param name="value">The nonce value to invalidate</param>
        public void InvalidateNonceValue(string value)
        {
            lock (syncObj)
            {
                useCounts.Remove(value);
                // LinkedList.Remove is a linear search, bounded by MAX_COUNT entries.
                allNonceValues.Remove(value);
            }
        }
    }
}
