/*
 * Places one or more shared data items, listed by key, on a sequence timeline. StartTime and
 * EndTime select a window of the items' own timeless time, and ComponentOffset plus a caller's
 * partial offset put the start of that window on the outer timeline. Display and point queries
 * fetch the items from the shared data manager, skip those the library filter hides, and map times
 * between the two timelines. Cutoff, Clone and shift trim or move the window, and the XML methods
 * store the offset, the window and the key list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Windows;
using PrinoZa.Base;
using PrinoZa.TimelessData;
using System.Xml.Serialization;
using System.Xml.Schema;
using PrinoZa.IntervalTrees;
using PrinoZa.MasterManagers;
using IntervalTreeLib;


namespace PrinoZa.Sequencing
{
    public class LComponent : DependencyObject, iKeyObject
    {
        #region Dependency Properties
        /// <summary>
        /// The registered default is 0.0, so an LComponent built with the parameterless constructor
        /// has Volume 0, while the other constructors default it to 1.0.
        /// </summary>
        public static readonly DependencyProperty VolumeProperty = DependencyProperty.Register("Volume", typeof(double), typeof(LComponent), new UIPropertyMetadata(0.0));
        #endregion
        #region Properties
        public double Volume { set { this.SetValue(VolumeProperty, value); } get { return (double)this.GetValue(VolumeProperty); } }

        /// <summary>
        /// Keys into the shared data manager; the parameterless constructor leaves this null until
        /// ReadXml fills it.
        /// </summary>
        public IntList KeyList;

        /// <summary>
        /// Start and end of the window in the data's own time; NotesAtPoint reads source time as
        /// StartTime plus the distance from the component's start.
        /// </summary>
        public double StartTime;
        public double EndTime;
        /// <summary>
        /// Where the component starts, measured from the partial offset passed to the display and
        /// query methods.
        /// </summary>
        public double ComponentOffset;

        /// <summary>
        /// The specific source of this component.
        /// </summary>
        string sFile;
        #endregion

        #region constructors
        public LComponent() { }
        public LComponent(int singleItem, double startTime, double endTime, double sequenceOffset = 0, double Volume = 1.0) 
            : this(startTime, endTime, sequenceOffset, Volume)
        {
            KeyList = new IntList();
            KeyList.Add(singleItem);
        }

        public LComponent(IntList keyList, double startTime, double endTime, double sequenceOffset = 0, double Volume = 1.0)
            : this(startTime, endTime, sequenceOffset, Volume)
        {
            KeyList = new IntList(keyList);
        }

        /// <summary>
        /// Shared by the public constructors, which then build KeyList.
        /// </summary>
        private LComponent(double startTime, double endTime, double sequenceOffset, double volume) 
        {
            this.StartTime = startTime;
            this.EndTime = endTime;
            this.ComponentOffset = sequenceOffset;
            this.Volume = volume;
        }
        #endregion

        #region Note Display methods
        /// <summary>
        /// Get the notes associated with this LComponent, which will be displayed within a rectangle.
        /// </summary>
        /// <returns></returns>
        public List<EventIntervalList> NotesToDisplay(GenotypeNetworkType pitchOrRhythm, double partialOffset, double desiredStartTime, double desiredEndTime, LibraryFilter fLookup, TempoIntervalTree crushedTempo)
        {
            List<EventIntervalList> r = new List<EventIntervalList>(KeyList.Count);

            // Start and end of the component on the outer timeline. Example: partialOffset 100,
            // ComponentOffset 20 and window 0-50 give 120 to 170.
            double partialTimelessOffset = partialOffset + ComponentOffset;
            double maxRight = partialTimelessOffset + TotalComponentTicks;

            // Amounts of the component that lie before desiredStartTime and after desiredEndTime,
            // never negative; with 130-160 desired in the example above, 10 is cut from each end.
            double timelessPartialOffset = Math.Max(0.0, desiredStartTime - partialTimelessOffset);
            double timelessPartialLength = Math.Max(0.0, maxRight - desiredEndTime);
            foreach (var i in MasterDataManager.SharedDataManager.getDataFromKeys(KeyList))
            {
                // Only items of the requested network type that the filter lets through are drawn.
                if(i.NetworkType != pitchOrRhythm || fLookup.isFiltered(i.DataType, i.DataIdentifier))
                    continue;

                // Output starts at the trimmed point and covers the trimmed source window, which
                // is 10 to 40 in the example.
                var l = i.zeroedTimelessIntervalOutputs(partialOffset + timelessPartialOffset, StartTime + timelessPartialOffset, EndTime - timelessPartialLength, crushedTempo);
                // Empty interval lists are dropped, so the result can hold fewer lists than
                // KeyList has keys.
                foreach (EventIntervalList ll in l)
                    if (ll.Intervals.Count > 0)
                        r.Add(ll);               
                   
                
            }
            return r;
        }

        /// <summary>
        /// Adds the unfiltered notes of this component at the query point to psd.
        /// </summary>
        public void NotesAtPoint(PointSensorData psd, double partialOffset, double queryPoint, LibraryFilter fLookup, Newtonsoft.Json.Linq.JArray notes)
        {

            // for debugging only
            bool isDebug = MasterDebugManager.SharedDebug.IsAvailable;
            // The JSON trace is built only when the debug manager is available and a notes array
            // was given; otherwise it doesn't affect the result.
            Newtonsoft.Json.Linq.JObject jObj = new Newtonsoft.Json.Linq.JObject();
            bool notesAvailable = notes != null;
            if (isDebug && notesAvailable)
            {
                jObj.Add("component", Newtonsoft.Json.Linq.JObject.FromObject(this, new Newtonsoft.Json.JsonSerializer { ReferenceLoopHandling = Newtonsoft.Json.ReferenceLoopHandling.Ignore }));
                jObj.Add("keys", Newtonsoft.Json.Linq.JArray.FromObject(KeyList));
            }

            double partialTimelessOffset = partialOffset + ComponentOffset;
            double maxRight = partialTimelessOffset + TotalComponentTicks;

            // Distance of the query point from the component's start on the outer timeline; both
            // ends are inclusive, so a point exactly at the start or at the end is still queried.
            double sequenceStartDifference = queryPoint - partialTimelessOffset;
            if (sequenceStartDifference < 0)
            {
                // for debugging only
                if (isDebug && notesAvailable)
                {
                    jObj.Add("note", Newtonsoft.Json.Linq.JToken.FromObject("null"));
                    jObj.Add("reason", Newtonsoft.Json.Linq.JToken.FromObject("sequenceStartDifference < 0"));
                    notes.Add(jObj);
                }
                return;
            }
            if (sequenceStartDifference > this.TotalComponentTicks)
            {
                // for debugging only
                if (isDebug && notesAvailable)
                {
                    jObj.Add("note", Newtonsoft.Json.Linq.JToken.FromObject("null"));
                    jObj.Add("reason", Newtonsoft.Json.Linq.JToken.FromObject("sequenceStartDifference > this.TotalComponentTicks"));
                    notes.Add(jObj);
                }
                return;
            }

            
            // for debugging only
            Newtonsoft.Json.Linq.JObject pitchObj = new Newtonsoft.Json.Linq.JObject();
            Newtonsoft.Json.Linq.JObject rhythmObj = new Newtonsoft.Json.Linq.JObject();
            Newtonsoft.Json.Linq.JObject tempObj;


            foreach (var i in MasterDataManager.SharedDataManager.getDataFromKeys(KeyList))
            {
                // Items whose network type is not Pitch are traced under rhythm.
                tempObj = i.NetworkType == GenotypeNetworkType.Pitch ? pitchObj : rhythmObj;
                if (fLookup.isFiltered(i.DataType, i.DataIdentifier))
                {
                    if (isDebug && notesAvailable)
                        tempObj.Add(i.UniqueKey.ToString(), Newtonsoft.Json.Linq.JToken.FromObject("filtered"));
                    continue;
                }
                // Each item is asked at the same outer point and at the matching source time,
                // StartTime plus that distance; items with nothing there add nothing to psd.
                Interval<NoteEvent, double> j = i.timelessDataAtPoint(partialOffset + sequenceStartDifference, StartTime + sequenceStartDifference);
                if (j != null)
                {
                    psd.Add(i.UniqueKey, j);
                    if (isDebug && notesAvailable)
                        tempObj.Add(i.UniqueKey.ToString(), Newtonsoft.Json.Linq.JObject.FromObject(j));
                }
                else if (isDebug && notesAvailable)
                {
                    tempObj.Add(i.UniqueKey.ToString(), Newtonsoft.Json.Linq.JToken.FromObject("null"));
                }
            }

            // for debugging only
            if (isDebug && notesAvailable)
            {
                tempObj = new Newtonsoft.Json.Linq.JObject();
                tempObj.Add("pitch", pitchObj);
                tempObj.Add("rhythm", rhythmObj);
                jObj.Add("note", Newtonsoft.Json.Linq.JObject.FromObject(tempObj));
                jObj.Add("reason", Newtonsoft.Json.Linq.JToken.FromObject("went through keylist"));
                notes.Add(jObj);
            }
        }
        #endregion

        #region Public Methods


        /// <summary>
        /// The total length of this component.
        /// </summary>
        public double TotalComponentTicks
        {
            // Length in source time; the span on the outer timeline has the same length.
            get { return EndTime - StartTime; }
        }

        /// <summary>
        /// The source file of this component.
        /// </summary>
        public string SourceFile
        {
            get
            {
                // An empty key list gives null, and a set sFile is returned without looking at the
                // data.
                if (KeyList.Count == 0) return null;
                if (sFile != null) return sFile;

                // Only the first key's data is checked, by reflection, for a SourceFile property;
                // types without one give null.
                iTimelessData t = MasterDataManager.SharedDataManager.getDataFromKey(KeyList[0]);
                if (DataUtilities.HasProperty(t.GetType(), "SourceFile"))
                {
                    return (string)t.GetType().GetProperty("SourceFile").GetValue(t, null);
                }
                else
                    return null;
            }
        }

        /// <summary>
        /// Determines if a uniqueKey is present in the keyList.
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public bool ContainsKey(int key)
        {
            return KeyList.Contains(key);
        }
        #endregion

        #region iKeyObject

        int uniqueKey = 0;
        public int UniqueKey
        {
            get { return uniqueKey; }
            set { uniqueKey = value; }
        }
        #endregion

        #region XmlMethods
        //=====================================Xml Methods=============
        public System.Xml.Schema.XmlSchema GetSchema()
        {
            return null;
        }

        public void WriteXml(System.Xml.XmlWriter writer)
        {
            writer.WriteStartElement("LComponent");
            writer.WriteAttributeString("ComponentOffset", XmlConvert.ToString(ComponentOffset));
            writer.WriteAttributeString("StartTime", XmlConvert.ToString(StartTime));
            writer.WriteAttributeString("EndTime", XmlConvert.ToString(EndTime));
            string s = "";

            // Keys are written comma-separated with a trailing comma, so keys 3 and 7 become
            // "3,7,".
            foreach (int key in KeyList)
            {
                s += key + ",";

            }
            writer.WriteAttributeString("KeyList", s);

            
            writer.WriteEndElement();
        }

        public void ReadXml(System.Xml.XmlReader reader)
        {
            // The old list is emptied before a new one replaces it, so any other holder of that
            // list also sees it cleared.
            if (KeyList != null) KeyList.Clear();

            reader.MoveToAttribute("ComponentOffset");
            ComponentOffset = reader.ReadContentAsDouble();
            reader.MoveToAttribute("StartTime");
            StartTime = reader.ReadContentAsDouble();
            reader.MoveToAttribute("EndTime");
            EndTime = reader.ReadContentAsDouble();
            reader.MoveToAttribute("KeyList");
            string sKeyList = reader.ReadContentAsString();

            string[] s0 = sKeyList.Split(',');
            // Empty pieces from the trailing comma or from an empty attribute are dropped;
            // int.Parse throws on any other non-number.
            string[] s = s0.Where(x => x.Length > 0).ToArray();
            KeyList = new IntList();
            foreach (var i in s)
            {
                KeyList.Add(int.Parse(i));
            }
        }

        #endregion


       
        
        
        #region Performance clone
        public LComponent Clone(double partialOffset = -1, double desiredStartTime = -1, double desiredEndTime = -1, double Volume = 1.0)
        {
            // A desiredStartTime of -1 asks for a plain copy with the same window; the copy takes
            // this component's Volume.
            if (desiredStartTime == -1)
                return new LComponent(KeyList.Clone(), StartTime, EndTime, ComponentOffset, this.Volume);
            else
            {
                LComponent r = new LComponent(KeyList.Clone(), StartTime, EndTime, ComponentOffset, this.Volume);
                double partialTimelessOffset = partialOffset + ComponentOffset;
                double maxRight = partialTimelessOffset + TotalComponentTicks;


                // Same trimming as Cutoff, applied to the copy instead of to this component.
                double timelessPartialOffset = Math.Max(0.0, desiredStartTime - partialTimelessOffset);
                double timelessPartialLength = Math.Max(0.0, maxRight - desiredEndTime);
                r.StartTime = StartTime + timelessPartialOffset;
                // EndTime is kept no lower than StartTime, so a component that lies wholly outside
                // the desired range ends up with zero length.
                r.EndTime = Math.Max(r.StartTime, EndTime - timelessPartialLength);
                return r;
            }
        }
        #endregion

        #region Cutoff / Shift

        public void shift(double deltaX)
        {
            double oldStartTime = StartTime;
            // StartTime can't go below 0, and EndTime moves by the distance StartTime actually
            // moved, which keeps the length: window 10-30 shifted by -15 becomes 0-20.
            StartTime = Math.Max(0, StartTime + deltaX);
            EndTime += StartTime - oldStartTime;
            if (KeyList.Count > 0)
            {
                double oldEndTime = this.EndTime;
                // With keys present, the end is capped at the first key's data length and the
                // start is pulled back by the same amount: with length 100, window 90-110 becomes
                // 80-100.
                EndTime = Math.Min(EndTime, MasterDataManager.SharedDataManager.LengthFromDataKey(KeyList[0]));
                if (oldEndTime - EndTime > 0)
                    StartTime += EndTime - oldEndTime;
            }
        }

        /// <summary>
        /// Trims the window in place to the part that falls in [desiredStartTime, desiredEndTime]
        /// on the outer timeline. StartTime moves forward by the amount before the range, and
        /// EndTime moves back by the amount after it, but never past StartTime.
        /// </summary>
        public void Cutoff(double partialOffset, double desiredStartTime, double desiredEndTime)
        {

            double partialTimelessOffset = partialOffset + ComponentOffset;
            double maxRight = partialTimelessOffset + TotalComponentTicks;


            double timelessPartialOffset = Math.Max(0.0, desiredStartTime - partialTimelessOffset);
            double timelessPartialLength = Math.Max(0.0, maxRight - desiredEndTime);
            StartTime += timelessPartialOffset;
            EndTime = Math.Max(StartTime, EndTime - timelessPartialLength);
        }

        #endregion
    }
}
