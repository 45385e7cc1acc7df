/*
 * Holds one shared instance with a keyed dictionary of timeless data and a string-to-string map.
 * The lookup methods index allDataDictionary directly and return either the stored object or one
 * of its properties.
 */
using System;
using System.Collections.Generic;

using PrinoZa.TimelessData;
using PrinoZa.Base;

namespace PrinoZa.MasterManagers {
    //------------------------------------------------------------------
    //
    // MasterDataManager
    //    - (singleton) holder of all timeless data, accessed by key
    //
    //------------------------------------------------------------------
    public sealed class MasterDataManager {
        // for singleton patter
        private static readonly MasterDataManager instance;
        /// <summary>
        /// The static constructor builds the single instance once, when the type is first used. The
        /// runtime's type initialisation guarantees it runs only once, even across threads.
        /// </summary>
        static MasterDataManager() {
            instance = new MasterDataManager ();
        }

        /// <summary>
        /// A public field, so any caller can add or replace entries that every other user of the
        /// shared instance will see.
        /// </summary>
        public TimelessDataDictionary allDataDictionary = new TimelessDataDictionary ();
        public Dictionary<string, string> UUIDtoInformation = new Dictionary<string, string> (); // UUID to information mapping

        private MasterDataManager () {}

        public static MasterDataManager SharedDataManager {
            get {
                return instance;
            }
        }

        #region  Functions for Getting / Manipulating external data
        public iTimelessData getDataFromKey(int dataKey) {
			return allDataDictionary[dataKey];
        }

        /// <summary>
        /// Keeps the key order and adds one entry per key, so duplicate keys give duplicate
        /// entries. The list is presized to the key count.
        /// </summary>
        public TimelessDataList getDataFromKeys(IntList il) {
            TimelessDataList resultData = new TimelessDataList(il.Count);
            foreach (int i in il)
                resultData.Add(allDataDictionary[i]);
            return resultData;
        }


        //
        //   Function returns length for data
        //
        public double LengthFromDataKey(int key) {
            return allDataDictionary[key].TotalTickLength;
        }

        //
        //   Function returns DataType for a given key
        //
        public DataType getDataTypeFromKey (int uKey) {
            return allDataDictionary[uKey].DataType;
        }

        public string getDataIdentifierFromKey(int uKey) {
            return allDataDictionary[uKey].DataIdentifier;
        }
        #endregion
    }
}
