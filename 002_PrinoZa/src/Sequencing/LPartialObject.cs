/*
 * Groups LComponent time spans, each carrying a list of integer data keys, in an
 * IncrementDictionary, and passes one shared PartialOffset into every component query, clone and
 * cutoff. The Add overloads and GetOrCreateComponent merge keys into a component whose start and
 * end match, and otherwise create a new one. Display and point queries concatenate or forward
 * per-component results. WriteXml and ReadXml round-trip the components together with their
 * dictionary keys. AddUniqueChannels fills a caller-owned map from data key to source channel to
 * playback channel, advancing a counter the caller shares across partials.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using Newtonsoft.Json.Linq;
using PrinoZa;
using PrinoZa.Base;
using PrinoZa.IntervalTrees;
using PrinoZa.MasterManagers;
using Toub.Sound.Midi;

namespace PrinoZa.Sequencing
{
    public class LPartialObject
    {
        public DataType ComponentDataType;
        /// <summary>
        /// Compared against "Bias" in NotesAtPoint, separately from ComponentDataType, and
        /// round-tripped as an XML attribute.
        /// </summary>
        public string DataTypeIdentifier;

        #region " libComponentList "

        /// <summary>
        /// Keyed store of components; Remove deletes entries by these keys and WriteXml persists
        /// them as UniqueKey attributes.
        /// </summary>
        private IncrementDictionary<LComponent> libComponentList = new IncrementDictionary<LComponent>();
        /// <summary>
        /// Never applied here; it is handed to each component's display, point, clone and cutoff
        /// calls.
        /// </summary>
        public double PartialOffset = 0;

        public LPartialObject()
        {
        }

        /// <summary>
        /// The given components are added as-is, not cloned, so later changes through this partial
        /// are visible to the caller's objects.
        /// </summary>
        public LPartialObject(List<LComponent> plcs, double partialOffset = 0)
        {
            foreach (LComponent c in plcs)
            {
                this.libComponentList.Add(c);
            }

            this.PartialOffset = partialOffset;
        }

        public LPartialObject(LComponent plc, double partialOffset = 0)
        {
            this.libComponentList.Add(plc);
            this.PartialOffset = partialOffset;
        }

        /// <summary>
        /// Matching uses exact double equality on both ends, and the key is appended without a
        /// duplicate check. Example: with a component spanning 0–480 holding {3}, Add(5, 0, 480)
        /// gives {3,5}, while Add(5, 0, 960) creates a second component.
        /// </summary>
        public void Add(int key, double start, double end)
        {
            if (this.libComponentList.Values.Any(x => x.StartTime == start && x.EndTime == end))
            {
                this.libComponentList.Values.First(x => x.StartTime == start && x.EndTime == end).KeyList.Add(key);
            }
            else
            {
                var component = new LComponent()
                {
                    ComponentOffset = 0, 
                    StartTime = start,
                    EndTime = end,
                    KeyList = new IntList() {key}
                };
                this.libComponentList.Add(component);
            }
        }

        /// <summary>
        /// On a match, only keys not already present are appended. A new component gets a clone of
        /// keylist, so the caller's list is not shared.
        /// </summary>
        public void Add(IntList keylist, double start, double end)
        {
            if (this.libComponentList.Values.Any(x => x.StartTime == start && x.EndTime == end))
            {
                IntList intList = this.libComponentList.Values.First(x => x.StartTime == start && x.EndTime == end).KeyList;
                foreach (int i in keylist)
                    if (!intList.Contains(i)) intList.Add(i);
            }
            else
            {
                var component = new LComponent()
                {
                    ComponentOffset = 0, 
                    StartTime = start,
                    EndTime = end,
                    KeyList = keylist.Clone()
                };
                this.libComponentList.Add(component);
            }
        }

        #endregion

        /// <summary>
        /// Each component is cloned and wrapped in its own single-component partial with offset 0.
        /// ComponentDataType and DataTypeIdentifier are not copied to these wrappers.
        /// </summary>
        public List<LPartialObject> FlattenedPartialLibrary
        {
            get
            {
                var temp = new List<LPartialObject>(libComponentList.Count);
                foreach (LComponent plc in libComponentList.Values)
                {
                    temp.Add(new LPartialObject(plc.Clone(-1, -1, -1, 1), 0));
                }

                return temp;
            }
        }

        /// <summary>
        /// Returns the live dictionary, so edits through it change this partial directly.
        /// </summary>
        public IncrementDictionary<LComponent> LibraryComponentList
        {
            get { return this.libComponentList; }
        }

        public IEnumerable<LComponent> LibraryComponents
        {
            get { return this.libComponentList.Values; }
        }

        /// <summary>
        /// Results are concatenated in dictionary enumeration order; the component count only sets
        /// the initial capacity.
        /// </summary>
        public List<EventIntervalList> NotesToDisplay(GenotypeNetworkType pitchOrRhythm, double startTick, double endTick, LibraryFilter fLookup, TempoIntervalTree absMasterTempo)
        {
            var temp = new List<EventIntervalList>(this.libComponentList.Count);
            foreach (LComponent c in this.libComponentList.Values)
            {
                temp.AddRange(c.NotesToDisplay(pitchOrRhythm, this.PartialOffset, startTick, endTick, fLookup, absMasterTempo));
            }

            return temp;
        }

        /// <summary>
        /// When track is null, components receive a null array. Their output is attached to track
        /// only when debugging is available and a track was supplied.
        /// </summary>
        public void NotesAtPoint(PointSensorData queryPsd, double queryPoint, LibraryFilter fLookup, JArray track)
        {
            var isDebug = MasterDebugManager.SharedDebug.IsAvailable;
            var hasTrack = track != null;
            var jObject = new JObject();
            var jArray = hasTrack ? new JArray() : null;

            // For Bias partials, every component's EndTime is permanently raised to at least
            // queryPoint before querying. Example: an end of 480 queried at 600 becomes 600.
            if (DataTypeIdentifier == "Bias")
            {
                foreach (var c in libComponentList.Values)
                {
                    c.EndTime = Math.Max(c.EndTime, queryPoint);
                }
            }

            foreach (LComponent c in libComponentList.Values)
            {
                c.NotesAtPoint(queryPsd, PartialOffset, queryPoint, fLookup, jArray);
            }

            if (!isDebug || !hasTrack) return;
            jObject.Add("notes", jArray);
            track.Add(jObject);
        }

        public double TotalPartialTime
        {
            // The longest ComponentOffset plus TotalComponentTicks across components. LINQ Max on
            // an empty dictionary throws InvalidOperationException.
            get { return this.libComponentList.Max(x => x.Value.ComponentOffset + x.Value.TotalComponentTicks); }
        }

        public IntList AllKeys
        {
            get
            {
                // Keys are merged from every component via AddUniqueRange in enumeration order.
                var temp = new IntList();
                foreach (LComponent c in this.libComponentList.Values)
                    temp.AddUniqueRange(c.KeyList);
                return temp;
            }
        }

        public List<string> SourceFilesInside
        {
            get
            {
                // Distinct non-null source file names, in first-seen order.
                var temp = new List<string>();
                foreach (var c in this.libComponentList)
                    if (c.Value.SourceFile != null && !(temp.Contains(c.Value.SourceFile)))
                        temp.Add(c.Value.SourceFile);
                return temp;
            }
        }

        public bool ContainsSourceFile(string sourceFile)
        {
            // Uses string equality, so passing null matches any component whose SourceFile is
            // null.
            return this.libComponentList.Any(x => x.Value.SourceFile == sourceFile);
        }

        #region " XMLSerializable "

        public XmlSchema GetSchema()
        {
            return null;
        }

        public void WriteXml(XmlWriter writer)
        {
            // Layout: an LPartialObject element with three attributes, containing LComponentList,
            // which holds one LComponentObject per entry carrying its UniqueKey and wrapping the
            // component's own XML.
            writer.WriteStartElement("LPartialObject");
            {
                // XmlConvert writes the double culture-independently, matching ReadContentAsDouble
                // on the reading side.
                writer.WriteAttributeString("PartialOffset", XmlConvert.ToString(PartialOffset));
                writer.WriteAttributeString("ComponentDataType", ComponentDataType.ToString());
                writer.WriteAttributeString("DataTypeIdentifier", DataTypeIdentifier);

                writer.WriteStartElement("LComponentList");
                {
                    foreach (var i in libComponentList)
                    {
                        writer.WriteStartElement("LComponentObject");
                        {
                            writer.WriteAttributeString("UniqueKey", i.Key.ToString());
                            i.Value.WriteXml(writer);
                        }
                        writer.WriteEndElement();
                    }
                }
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
        }

        /// <summary>
        /// Expects the reader to be positioned on the LPartialObject start element, because the
        /// attributes are read before any Read call. Existing components are discarded first.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            libComponentList.Clear();
            reader.MoveToAttribute("PartialOffset");
            PartialOffset = reader.ReadContentAsDouble();

            reader.MoveToAttribute("ComponentDataType");
            // Enum.Parse throws if the stored name is not a DataType member.
            ComponentDataType = (DataType)Enum.Parse(typeof(DataType), reader.ReadContentAsString());

            reader.MoveToAttribute("DataTypeIdentifier");
            DataTypeIdentifier = reader.ReadContentAsString();

            //Deserialize list of Lcomponents
            int uniqueKey = -1;
            // The UniqueKey from the most recent LComponentObject is applied to the next
            // LComponent. It stays -1 if no wrapper element precedes it.
            while (reader.Read())
            {
                if (reader.IsStartElement())
                {
                    switch (reader.Name)
                    {
                        case "LComponentObject":
                            reader.MoveToAttribute("UniqueKey");
                            uniqueKey = reader.ReadContentAsInt();
                            break;
                        case "LComponent":
                        {
                            var component = new LComponent();
                            component.ReadXml(reader);
                            this.libComponentList.Add(uniqueKey, component);
                            break;
                        }
                    }
                }

                // Reading stops at this partial's own end element, leaving the reader there for
                // the caller.
                if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "LPartialObject")
                    return;
            }
        }

        #endregion

        /// <summary>
        /// Components are cloned against this PartialOffset and the desired range. They are
        /// re-added without their original keys, while the offset, data type and identifier are
        /// copied.
        /// </summary>
        public LPartialObject Clone(double desiredStartTick = -1, double desiredEndTick = -1)
        {
            var tempLibComponentList = new List<LComponent>();
            foreach (LComponent c in libComponentList.Values)
                tempLibComponentList.Add(c.Clone(PartialOffset, desiredStartTick, desiredEndTick, 1));

            return new LPartialObject(tempLibComponentList, PartialOffset) { ComponentDataType = ComponentDataType, DataTypeIdentifier = DataTypeIdentifier };
        }

        public void shiftComponents(double deltaX)
        {
            foreach (var c in libComponentList.Values)
                c.shift(deltaX);
        }

        public LComponent GetOrCreateComponent(double start, double end)
        {
            // Times are compared after truncation toward zero. Example: an existing span of
            // 480.0–960.7 matches a request for 480.4–960.2, and the returned component keeps its
            // own times.
            if (this.libComponentList.Values.Any(x => Math.Truncate(x.StartTime) ==  Math.Truncate(start) && Math.Truncate(x.EndTime)==  Math.Truncate(end)))
            {
                return this.libComponentList.Values.First(x => Math.Truncate(x.StartTime) ==  Math.Truncate(start) && Math.Truncate(x.EndTime) == Math.Truncate(end));
            }
            else
            {
                // A created component has an empty KeyList, so Remove will drop it on its next
                // call unless keys are added first.
                var component = new LComponent()
                {
                    ComponentOffset = 0, 
                    StartTime = start,
                    EndTime = end,
                    KeyList = new IntList()
                };
                this.libComponentList.Add(component);
                return component;
            }
        }

        /// <summary>
        /// This function is for the PLAYBACK MANAGER
        /// Maps the channels used by each data key to playback channels, skipping channel 9.
        /// </summary>
        public void AddUniqueChannels(Dictionary<int, Dictionary<int, int>> uniqueKeyChannels, ref int currentAvailableChannel)
        {
            // Data for every key in the partial is fetched once. libraryLocalAccumulation is local
            // to this call, so keys within this partial that use the same source channel share one
            // playback channel.
            var componentData = MasterDataManager.SharedDataManager.getDataFromKeys(this.AllKeys);
            var libraryLocalAccumulation = new Dictionary<int, int>();

            switch (this.ComponentDataType)
            {
                case DataType.Midi:

                    // Grouping by MidiChannel only orders the iteration; the per-key mapping
                    // matches the Genetic branch.
                    foreach (var d in componentData.GroupBy(x=>x.ChannelInformation.MidiChannel))
                    {
                        foreach (var td in d)
                        {
                            // If the key is already mapped, the message is printed and the
                            // existing inner dictionary is reused, with only channels it lacks
                            // being added.
                            if (uniqueKeyChannels.ContainsKey(td.UniqueKey))
                            {
                                Console.WriteLine("Doubling up on channel info, wrong instrument being played");
                            }
                            else
                            {
                                uniqueKeyChannels.Add(td.UniqueKey, new Dictionary<int, int>());
                            }

                            foreach (var c in td.UsedChannels)
                            {
                                if (!libraryLocalAccumulation.ContainsKey(c))
                                {
                                    // Channel 9 is never handed out; in zero-based numbering it is
                                    // General MIDI's percussion channel. Example: with the counter
                                    // at 8 and source channels {0,1}, 0→8, 1→10, and the counter
                                    // ends at 11.
                                    if (currentAvailableChannel == 9) currentAvailableChannel += 1;
                                    libraryLocalAccumulation.Add(c, currentAvailableChannel++);
                                }

                                //this code needs to be run, no matter what
                                if (uniqueKeyChannels.ContainsKey(td.UniqueKey)&&!uniqueKeyChannels[td.UniqueKey].ContainsKey(c)) uniqueKeyChannels[td.UniqueKey].Add(c, libraryLocalAccumulation[c]);   
                            }
                        }
                    }
                    break;
                case DataType.Genetic:
                    foreach (var t in componentData)
                    {
                        if (uniqueKeyChannels.ContainsKey(t.UniqueKey))
                        {
                            Console.WriteLine("Doubling up on channel info, wrong instrument being played");
                        }
                        else
                        {
                            uniqueKeyChannels.Add(t.UniqueKey, new Dictionary<int, int>());
                        }

                        foreach (var c in t.UsedChannels)
                        {
                            if (!libraryLocalAccumulation.ContainsKey(c))
                            {
                                if (currentAvailableChannel == 9) currentAvailableChannel += 1;
                                libraryLocalAccumulation.Add(c, currentAvailableChannel++);
                            }
                            //this code needs to be run, no matter what
                            if (uniqueKeyChannels.ContainsKey(t.UniqueKey) && !uniqueKeyChannels[t.UniqueKey].ContainsKey(c)) uniqueKeyChannels[t.UniqueKey].Add(c, libraryLocalAccumulation[c]);
                        }
                    }
                    break;
                // Bias, Conductor and any other type assign nothing and leave the counter
                // unchanged.
                case DataType.Bias:
                    //do nothing
                    break;
                case DataType.Conductor:
                    //do nothing
                    break;
            }
        }

        /// <summary>
        /// Each component is trimmed relative to this PartialOffset.
        /// </summary>
        public void Cutoff(double desiredStartTime, double desiredEndtime)
        {
            foreach (var c in libComponentList.Values)
                c.Cutoff(PartialOffset, desiredStartTime, desiredEndtime);
        }

        public void setComponentLengths(double start, double end)
        {
            var t = this.ComponentDataType;

            // Only Conductor partials have every component's start and end overwritten; other
            // types are left untouched.
            if (t == DataType.Conductor)
            {
                foreach (var co in this.LibraryComponents)
                {
                    co.StartTime = start;
                    co.EndTime = end;
                }
            }
            else
            {
                return;
            }
        }

        public void Remove(IntList keysToRemove)
        {
            // Keys of emptied components are collected and removed after enumeration, rather than
            // while the dictionary is being enumerated. Example: {2,4} minus {4} leaves {2}, while
            // minus {2,4} drops the component. A component that was already empty is also removed.
            var componentsToRemove = new List<int>();
            foreach (var c in this.libComponentList)
            {
                c.Value.KeyList.RemoveAll(key => keysToRemove.Contains(key));
                if (c.Value.KeyList.Count == 0) componentsToRemove.Add(c.Key);
            }

            componentsToRemove.ForEach(compKey => this.libComponentList.Remove(compKey));
        }
    }
    
    /// <summary>
    /// Bundles the NotesToDisplay range and filter parameters with an IsFullSong flag.
    /// </summary>
    public class QueryLibraryObject
    {
        public GenotypeNetworkType pitchOrRhythm;
        public double startTick;
        public double endTick;
        public LibraryFilter fLookup;

        /// <summary>
        /// Shallow copy: the clone shares the same LibraryFilter reference.
        /// </summary>
        public QueryLibraryObject Clone()
        {
            return new QueryLibraryObject()
            {
                pitchOrRhythm = pitchOrRhythm,
                startTick = startTick,
                endTick = endTick,
                fLookup = fLookup,
                IsFullSong = IsFullSong

            };
        }
        public bool IsFullSong = false;
    }

    /// <summary>
    /// Adds no members beyond List of LPartialObject.
    /// </summary>
    public class PartialObjectList : List<LPartialObject>
    {
    }
}
