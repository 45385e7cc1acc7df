/*
 * An int-keyed dictionary that hands out sequential keys from a static counter shared by every
 * instance of the same runtime type, so keys stay unique across instances. Add uses the counter
 * and advances it, while KeySafeAdd and SetLastKey move it forward for keys chosen elsewhere.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PrinoZa.Interfaces;
using System.Threading;

namespace PrinoZa.Base {
    public class KeyIncrementDictionary<T> : Dictionary<int, T> {
        public int NextKey {
            get {
                if (!uniqueKeys.ContainsKey(this.GetType()))
                    return 0;
                else
                    return uniqueKeys[this.GetType()];
            }
        }

        public KeyIncrementDictionary() {
            if (!uniqueKeys.ContainsKey(this.GetType()))
                uniqueKeys.Add(this.GetType(), 0);
        }

        /// <summary>
        /// Because it is static in a generic class, there is one table per T, keyed further by
        /// runtime subclass.
        /// </summary>
        public static Dictionary<Type, int> uniqueKeys = new Dictionary<Type, int>(3);
        /// <summary>
        /// Returns the key it used: with the counter at 5, the item goes in at 5 and the counter
        /// becomes 6.
        /// </summary>
        public virtual int Add(T dataAdd) {
            var type = this.GetType();
            lock (uniqueKeys) {
                var toRet = uniqueKeys[type];
                int uniq = uniqueKeys[type];
                lock (this) {
                    base.Add(uniq, dataAdd);
                }
                Interlocked.Increment(ref uniq);
                uniqueKeys[type] = uniq;
                return toRet;
            }
        }
        /// <summary>
        /// Raises the counter to key, not key + 1: from 3, SetLastKey(7) returns 7 and the next Add
        /// stores at 7.
        /// </summary>
        public int SetLastKey(int key) {
            var type = this.GetType();

            uniqueKeys[type] = Math.Max(key, uniqueKeys[type]);
            return uniqueKeys[type];
        }
        /// <summary>
        /// The counter becomes at least key + 1, so a later Add does not reuse the same value.
        /// </summary>
        public virtual void KeySafeAdd(int key, T dataAdd) {
            var type = this.GetType();
            var toRet = uniqueKeys[type];

            uniqueKeys[type] = Math.Max(key + 1, uniqueKeys[type]);
            base.Add(key, dataAdd);
        }
        public int UniqueKey { get { return uniqueKeys[this.GetType()]; } }
    }
    public class PairingDisplayDictionary : KeyIncrementDictionary<iPairingDisplay> {
        public PairingDisplayDictionary()
            : base() { }
    }
}
