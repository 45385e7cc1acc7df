/*
 * Keeps a library as a list of pieces, each holding the keys of one data type and identifier, and
 * answers queries over them. Keys come in through InsertData, which looks up each key's data type
 * and identifier in MasterDataManager and files the key under the matching piece. Queries hand
 * every piece the range or point, the filter and, for ranges, the tempo tree cut to that range
 * when one is set, then gather what the pieces return. NotesAtPoints can reuse its last answer,
 * checked against a text signature of the pieces. WriteXml and ReadXml store the key, the volume
 * and the pieces.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using Newtonsoft.Json.Linq;
using PrinoZa.Base;
using PrinoZa.IntervalTrees;
using PrinoZa.MasterManagers;

namespace PrinoZa.Sequencing
{
    /// <summary>
    /// A library: pieces (LPartialObject) of stored data placed on one timeline, queried for the
    /// notes to show or play and for the notes at given points.
    /// </summary>
    public class BaseLibraryObject : DependencyObject, IXmlSerializable, iKeyObject
    {
        /// <summary>
        /// Registered as WPF dependency properties so they can be bound; the defaults are false,
        /// false and a volume of 1.0.
        /// </summary>
        public static readonly DependencyProperty IsPlayingProperty =
            DependencyProperty.Register("IsPlaying", typeof(bool), typeof(BaseLibraryObject), new PropertyMetadata(false));
        public static readonly DependencyProperty IsLoadedProperty =
            DependencyProperty.Register("IsLoaded", typeof(bool), typeof(BaseLibraryObject), new PropertyMetadata(false));
        public static readonly DependencyProperty LibraryVolumeProperty =
            DependencyProperty.Register("LibraryVolume", typeof(double), typeof(BaseLibraryObject), new PropertyMetadata(1.0));

        public bool IsPlaying
        {
            get { return (bool)GetValue(IsPlayingProperty); }
            set { SetValue(IsPlayingProperty, value); }
        }

        public bool IsLoaded
        {
            get { return (bool)GetValue(IsLoadedProperty); }
            set { SetValue(IsLoadedProperty, value); }
        }

        public double LibraryVolume
        {
            get { return (double)GetValue(LibraryVolumeProperty); }
            set { SetValue(LibraryVolumeProperty, value); }
        }

        /// <summary>
        /// Pieces in insertion order; InsertData keeps one piece per data type and identifier pair,
        /// but Add and the list constructor take any piece as given.
        /// </summary>
        protected List<LPartialObject> libraryDataList = new List<LPartialObject>();
        /// <summary>
        /// Tempo tree that range queries cut to the queried range and pass to each piece; when it
        /// is null, the pieces get null.
        /// </summary>
        protected TempoIntervalTree tMap;

        /// <summary>
        /// State of the last cached NotesAtPoints call: a copy of its points, its filter, the
        /// content signature and the result, all set together and only when caching is asked for.
        /// </summary>
        List<double> cachedQueryPoints;
        LibraryFilter cachedFilter;
        string cachedContents;
        List<PointSensorData> cachedPoints;

        #region constructors
        public BaseLibraryObject() { }

        public BaseLibraryObject(LPartialObject plo)
        {
            Add(plo);
        }

        public BaseLibraryObject(List<LPartialObject> ploList)
        {
            foreach (LPartialObject plo in ploList)
                Add(plo);
        }

        /// <summary>
        /// Places every key from startTime to endTime.
        /// </summary>
        public BaseLibraryObject(IntList intList, double startTime, double endTime)
        {
            InsertData(intList, startTime, endTime);
        }
        #endregion

        #region Contents
        public List<LPartialObject> Objects
        {
            get { return libraryDataList; }
        }

        public void Add(LPartialObject plo)
        {
            libraryDataList.Add(plo);
        }

        /// <summary>
        /// Removes the keys from every piece, then the pieces left without components.
        /// </summary>
        public void Remove(IntList keysToRemove)
        {
            // Keys leave every piece first, so the second pass drops pieces this call emptied as
            // well as pieces that were already empty.
            libraryDataList.ForEach(x => x.Remove(keysToRemove));
            libraryDataList.RemoveAll(x => x.LibraryComponentList.Count == 0);
        }

        public void Clear()
        {
            libraryDataList.Clear();
        }

        /// <summary>
        /// Adds the key to the piece of its data type and identifier, creating that piece if needed.
        /// </summary>
        public virtual void InsertData(int key, double start, double end)
        {
            MasterDataManager mdm = MasterDataManager.SharedDataManager;
            DataType dataType = mdm.getDataTypeFromKey(key);
            string identifier = mdm.getDataIdentifierFromKey(key);
            // Linear search for the piece matching both data type and identifier; two keys that
            // map to the same pair land in the same piece.
            LPartialObject plo = libraryDataList.FirstOrDefault(x => x.ComponentDataType == dataType && x.DataTypeIdentifier == identifier);
            if (plo == null)
            {
                plo = new LPartialObject() { ComponentDataType = dataType, DataTypeIdentifier = identifier };
                Add(plo);
            }
            plo.Add(key, start, end);
        }

        public virtual void InsertData(IntList keys, double start, double end)
        {
            foreach (int key in keys)
                InsertData(key, start, end);
        }

        public IntList AllKeysInLibraryObject
        {
            get
            {
                IntList r = new IntList();
                foreach (LPartialObject plo in libraryDataList)
                    r.AddUniqueRange(plo.AllKeys);
                return r;
            }
        }

        /// <summary>
        /// The end of the latest piece, or 0 without pieces.
        /// </summary>
        public double TotalObjectTime
        {
            // Example: a piece at offset 0 lasting 8 and one at offset 4 lasting 10 give max(8,
            // 14) = 14.
            get { return libraryDataList.Count == 0 ? 0.0 : libraryDataList.Max(x => x.PartialOffset + x.TotalPartialTime); }
        }

        public TempoIntervalTree MasterTempoMap
        {
            get { return tMap; }
        }

        public bool HasBaseTempoMap
        {
            get { return tMap != null; }
        }
        #endregion

        #region Queries
        public QueryLibraryObject LastNoteQuery { get; private set; }

        /// <summary>
        /// The notes of the whole library.
        /// </summary>
        public List<EventIntervalList> NotesToDisplay(GenotypeNetworkType pitchOrRhythm, LibraryFilter fLookup)
        {
            // The inner call replaces LastNoteQuery, so IsFullSong has to be set after it; running
            // that saved query again then uses the library's length at that later time.
            List<EventIntervalList> r = NotesToDisplay(pitchOrRhythm, 0, TotalObjectTime, fLookup);
            LastNoteQuery.IsFullSong = true;
            return r;
        }

        /// <summary>
        /// The notes from startTick to endTick; a null filter leaves nothing out.
        /// </summary>
        public List<EventIntervalList> NotesToDisplay(GenotypeNetworkType pitchOrRhythm, double startTick, double endTick, LibraryFilter fLookup)
        {
            // The query is recorded with the filter as given, null included, before null is
            // swapped for the default filter.
            LastNoteQuery = new QueryLibraryObject() { pitchOrRhythm = pitchOrRhythm, startTick = startTick, endTick = endTick, fLookup = fLookup };
            return internalQueryNotes(pitchOrRhythm, startTick, endTick, fLookup ?? LibraryFilter.DefaultFilter);
        }

        /// <summary>
        /// Runs a saved query again with another filter; a full-song query takes the current length.
        /// </summary>
        public List<EventIntervalList> NotesToDisplay(QueryLibraryObject query, LibraryFilter fLookup)
        {
            if (query.IsFullSong)
                return NotesToDisplay(query.pitchOrRhythm, fLookup);
            return NotesToDisplay(query.pitchOrRhythm, query.startTick, query.endTick, fLookup);
        }

        protected virtual List<EventIntervalList> internalQueryNotes(GenotypeNetworkType pitchOrRhythm, double startTick, double endTick, LibraryFilter fLookup)
        {
            List<EventIntervalList> r = new List<EventIntervalList>(libraryDataList.Count);
            // Each piece adds its own lists, and the tempo tree is cut again for every piece over
            // the same range.
            foreach (LPartialObject plo in libraryDataList)
                r.AddRange(plo.NotesToDisplay(pitchOrRhythm, startTick, endTick, fLookup, (tMap == null ? null : tMap.ShortenedTempoTree(startTick, endTick, 0))));
            return r;
        }

        /// <summary>
        /// The notes of every piece at each query point, one PointSensorData per point. With
        /// caching, a repeat of the last query points and filter returns the last result while the
        /// pieces and their components are unchanged. The notes of each point go to notesTracking under the point's index.
        /// </summary>
        public List<PointSensorData> NotesAtPoints(List<double> queryPoints, LibraryFilter fLookup = null, bool caching = false, JObject notesTracking = null)
        {
            // This runs before the cache check, so null and the default filter count as the same
            // filter; otherwise filters are compared by reference, not by their entries.
            fLookup = fLookup ?? LibraryFilter.DefaultFilter;
            // The signature is built only when caching, because it walks every component of every
            // piece.
            string contents = caching ? contentSignature() : null;
            // A hit returns the cached list instance itself, and notesTracking receives nothing
            // from it.
            if (caching && cachedPoints != null && cachedFilter == fLookup && cachedContents == contents && cachedQueryPoints.SequenceEqual(queryPoints))
                return cachedPoints;

            List<PointSensorData> r = new List<PointSensorData>(queryPoints.Count);
            for (int i = 0; i < queryPoints.Count; i++)
            {
                PointSensorData psd = new PointSensorData();
                // Each point gets its own array, added under the point's index as text ("0", "1",
                // ...); JObject.Add throws if notesTracking already holds that name.
                JArray track = notesTracking != null ? new JArray() : null;
                // Every piece writes into the same PointSensorData, so the result for one point
                // merges the notes of all pieces.
                foreach (LPartialObject plo in libraryDataList)
                    plo.NotesAtPoint(psd, queryPoints[i], fLookup, track);
                if (track != null)
                    notesTracking.Add(i.ToString(), track);
                r.Add(psd);
            }

            if (caching)
            {
                // The points are copied, so later changes to the caller's list cannot make the
                // cache look current when it is not.
                cachedQueryPoints = new List<double>(queryPoints);
                cachedFilter = fLookup;
                cachedContents = contentSignature();
                cachedPoints = r;
            }
            return r;
        }

        /// <summary>
        /// Text made of each piece's offset and of each component's offset, start, end and keys.
        /// For example, offset 0 with a component at offset 0 from 1 to 3 holding keys 5 and 7
        /// gives "0|0,1,3:5,7;". Equal text counts as unchanged contents, and changes to fields not
        /// written here do not alter it.
        /// </summary>
        string contentSignature()
        {
            var sb = new System.Text.StringBuilder();
            foreach (LPartialObject plo in libraryDataList)
            {
                sb.Append(plo.PartialOffset).Append('|');
                foreach (LComponent c in plo.LibraryComponents)
                    sb.Append(c.ComponentOffset).Append(',').Append(c.StartTime).Append(',').Append(c.EndTime).Append(':').Append(string.Join(",", c.KeyList)).Append(';');
            }
            return sb.ToString();
        }

        /// <summary>
        /// Gives each source channel of each key a playback channel, continuing after the highest
        /// channel already in uniqueKeyChannels (a new map is made for null). Returns the map.
        /// </summary>
        public Dictionary<int, Dictionary<int, int>> UniqueKeyChannelMapping(Dictionary<int, Dictionary<int, int>> uniqueKeyChannels)
        {
            if (uniqueKeyChannels == null)
                uniqueKeyChannels = new Dictionary<int, Dictionary<int, int>>();
            // Channels already handed out across all keys. Example: {60: {0: 0, 1: 1}, 62: {0: 2}}
            // makes the next free channel 3; an empty map starts at 0.
            var used = uniqueKeyChannels.Values.SelectMany(x => x.Values);
            int currentAvailableChannel = used.Any() ? used.Max() + 1 : 0;
            foreach (LPartialObject plo in libraryDataList)
                plo.AddUniqueChannels(uniqueKeyChannels, ref currentAvailableChannel);
            return uniqueKeyChannels;
        }

        public virtual void redrawData(double rewindValue = 0.0) { }
        #endregion

        #region iKeyObject
        /// <summary>
        /// Stays 0 until it is set or read from XML.
        /// </summary>
        int uniqueKey = 0;
        public int UniqueKey
        {
            get { return uniqueKey; }
            set { uniqueKey = value; }
        }
        #endregion

        #region XmlMethods
        public XmlSchema GetSchema()
        {
            return null;
        }

        public void WriteXml(XmlWriter writer)
        {
            // The volume is written with XmlConvert, which does not depend on culture, so ReadXml
            // can read it back with ReadContentAsDouble.
            writer.WriteStartElement("LibraryObject");
            writer.WriteAttributeString("UniqueKey", UniqueKey.ToString());
            writer.WriteAttributeString("LibraryVolume", XmlConvert.ToString(LibraryVolume));
            foreach (LPartialObject plo in libraryDataList)
                plo.WriteXml(writer);
            writer.WriteEndElement();
        }

        /// <summary>
        /// The reader must be on the LibraryObject element; it is left on its end.
        /// </summary>
        public virtual void ReadXml(XmlReader reader)
        {
            // Reading replaces the pieces instead of adding to them. The key and volume come from
            // the attributes before the reader moves into the content.
            Clear();
            reader.MoveToAttribute("UniqueKey");
            UniqueKey = reader.ReadContentAsInt();
            reader.MoveToAttribute("LibraryVolume");
            LibraryVolume = reader.ReadContentAsDouble();
            reader.MoveToElement();
            // An empty element has no content and no end tag, so without this return the loop
            // would read on past it into what follows.
            if (reader.IsEmptyElement)
                return;

            while (reader.Read())
            {
                // Each LPartialObject start element is handed to a new piece to read; other nodes
                // are passed over.
                if (reader.IsStartElement() && reader.Name == "LPartialObject")
                {
                    LPartialObject plo = new LPartialObject();
                    plo.ReadXml(reader);
                    Add(plo);
                }
                if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "LibraryObject")
                    return;
            }
        }
        #endregion
    }
}
