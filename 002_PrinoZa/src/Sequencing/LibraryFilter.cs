using System.Collections.Generic;
using PrinoZa.Base;
using PrinoZa.MasterManagers;

namespace PrinoZa.Sequencing
{
    /// <summary>
    /// Decides which data a library query leaves out, by data type and data identifier. A Normal
    /// filter leaves out the entries it holds; a ReverseFilter leaves out everything else. The
    /// default filter holds nothing and is Normal, so it leaves out nothing.
    /// </summary>
    public class LibraryFilter
    {
        static readonly LibraryFilter defaultFilter = new LibraryFilter();

        Dictionary<DataType, List<string>> entries = new Dictionary<DataType, List<string>>();
        FilterType filterType = FilterType.Normal;

        public static LibraryFilter DefaultFilter
        {
            get { return defaultFilter; }
        }

        public bool isFiltered(DataType dataType, string identifier)
        {
            bool held = entries.ContainsKey(dataType) && entries[dataType].Contains(identifier);
            return filterType == FilterType.ReverseFilter ? !held : held;
        }

        /// <summary>
        /// Adds an entry once; adding it again changes nothing.
        /// </summary>
        public void SafeAdd(DataType dataType, string identifier)
        {
            if (!entries.ContainsKey(dataType))
                entries.Add(dataType, new List<string>());
            if (!entries[dataType].Contains(identifier))
                entries[dataType].Add(identifier);
        }

        public LibraryFilter Clone()
        {
            LibraryFilter r = new LibraryFilter();
            r.filterType = filterType;
            foreach (var kvp in entries)
                r.entries.Add(kvp.Key, new List<string>(kvp.Value));
            return r;
        }

        /// <summary>
        /// Builds a filter from the data type and identifier of each key in MasterDataManager.
        /// </summary>
        public static LibraryFilter CreateKeyFilter(IntList keys, FilterType filterType)
        {
            MasterDataManager mdm = MasterDataManager.SharedDataManager;
            LibraryFilter r = new LibraryFilter();
            r.filterType = filterType;
            foreach (int key in keys)
                r.SafeAdd(mdm.getDataTypeFromKey(key), mdm.getDataIdentifierFromKey(key));
            return r;
        }
    }
}
