/*
 * Int-keyed collections of keyed objects that write each item's dictionary key back into its
 * UniqueKey, so a stored item knows the key it is stored under, plus a list that finds an item by
 * that key.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PrinoZa.TimelessData;
namespace PrinoZa.Base
{
    public class IncrementDictionary<T> : Dictionary<int, T> where T : iKeyObject
    {
        /// <summary>
        /// Next automatic key, kept one past the largest key added so far, so adding keys 0 and
        /// then 5 makes the next automatic key 6.
        /// </summary>
        private int increment = 0;

        public void Add(T dataToAdd)
        {
            this.Add(increment, dataToAdd);
        }

        public void Add(int key, T dataToAdd)
        {
            // A duplicate key throws here, before UniqueKey or increment change.
            base.Add(key, dataToAdd);
            dataToAdd.UniqueKey = key;
            increment = Math.Max(increment , key + 1);
        }
    }

    public class TimelessDataDictionary : KeyIncrementDictionary<TimelessData.iTimelessData>
    {        
        public override int Add(TimelessData.iTimelessData itd)
        {
            int r = base.Add(itd);
            itd.UniqueKey = r;
            return r;
        }
    }

    public class SimpleTimelessDictionary : Dictionary<int, TimelessData.iTimelessData>
    { }


    public class TimelessDataList : List<iTimelessData>
    {
        public TimelessDataList(List<iTimelessData> data) : base(data) { }
        public TimelessDataList(int count) : base() { }
        public TimelessDataList() : base() { }
        public iTimelessData getDataWithKey(int uKey)
        {
            // First throws InvalidOperationException when no item has the key.
            return this.First(x => x.UniqueKey == uKey);
        }
        public TimelessDataList(params iTimelessData[] data) : base(data) { }
    }
}
