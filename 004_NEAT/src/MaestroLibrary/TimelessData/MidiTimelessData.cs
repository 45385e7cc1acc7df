using System;
using System.Collections.Generic;
using System.Linq;
using IntervalTreeLib;
using PrinoZa.IntervalTrees;
using PrinoZa;
using PrinoZa.Midi;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Schema;
using PrinoZa.Conversion;
using System.IO;
using PrinoZa.Interfaces;
using PrinoZa.Base;
using MaestroLibrary.MasterManagers;
using PrinoZa.TimelessData;

namespace MaestroLibrary.TimelessData
{
    /// <summary>
    /// Encapsulating class containing a Midi Data. Serializable to XML. We have a XMLRoot attribute since we are not passing around a List so the 
    /// XML parser wants a global encapsulating class .. this is it folks.
    /// </summary>
    [Serializable()]
    [XmlRoot("MidiTimeless")]
    public class MidiTimelessData : iTimelessData, iKeyObject, iPairingData, iPlaybackHandler, IXmlSerializable
    {
        private GenotypeNetworkType gnType = GenotypeNetworkType.Pitch;
        private MidiInfo midiTrackInformation;
        private string sourceFile;
        private double songLength;
        public EventIntervalList allMidiEventList;
        private EventIntervalList allVoiceEventList;
        private EventIntervalList allNonVoiceEventList;
        private int uKey;
        private TempoIntervalTree playDivison;
        private List<int> channels;

        private MaestroManager mdm = MaestroManager.SharedDataManager;
        private MasterSettingsManager msm = MasterSettingsManager.SharedSettingsManager;

        public double SongMilliSecondLength
        {
            get
            {
                return this._SongMilliSecondLength;
            }
            set
            {
                this._SongMilliSecondLength = value;
            }
        }
        public double MaxNoteValue
        {
            get
            {
                return this._MaxNoteValue;
            }
            set
            {
                this._MaxNoteValue = value;
            }
        }
        public double MinNoteValue
        {
            get
            {
                return this._MinNoteValue;
            }
            set
            {
                this._MinNoteValue = value;
            }
        }

        private double _SongMilliSecondLength;
        private double _MaxNoteValue;
        private double _MinNoteValue;
        private string dataIdentify = "";

        /// <summary>
        /// A simple dictionary storing a list of iPairingDisplay that are "paired" to this data. Pairing displays should be tied
        /// to display active data. Can be used for whatever other purposes hat you can imagine.
        /// </summary>
        private PairingDisplayDictionary pairedDisplays = new PairingDisplayDictionary();

        /// <summary>
        /// Default constructor. Only really used by the reading XML. We call it though to "get it" out of class. In either case,
        /// the flash isn't called and may have to be called externally.
        /// </summary>
        public MidiTimelessData()
        {
        }
        private MidiTimelessData(String source, TempoIntervalTree division, GenotypeNetworkType gnType, MidiInfo mInfo)
        {
            // Built only for display and XML round trips, in the form "T:track, C:channel,
            // VC:virtual channel, Name:source name".
            dataIdentify = string.Format("T:{0}, C:{1}, VC:{2}, Name:{3}",
                mInfo.MidiTrack,
                mInfo.MidiChannel,
                mInfo.VirtualChannel,
                MidiToXML.midiNameFromSource(source)
                );
            this.gnType = gnType;
            sourceFile = source;
            playDivison = division;
            // The track info is cloned so that later changes to the caller's MidiInfo do not reach
            // this data.
            midiTrackInformation = mInfo.Clone();
            // Max starts at the lowest double and min at the highest, so the first real note
            // replaces both. These hold until an event list is set.
            MaxNoteValue = double.MinValue;
            MinNoteValue = double.MaxValue;

        }
        public void setEventList()
        {
            // Pulls this track's events from the shared data manager by source file. The source
            // file must already be loaded there, or the lookup has nothing to return.
            setMidiEventList(MaestroManager.SharedDataManager.getMidiTrackData(sourceFile).DecomposedMidi.EventsForMidiInfo(midiTrackInformation));
        }
        public MidiTimelessData(String sourceFile, GenotypeNetworkType gnType, MidiInfo mInfo, EventIntervalList allMidiEvents)
            : this(sourceFile, null, gnType, mInfo)
        {
            setMidiEventList(allMidiEvents);

        }
        /// <summary>
        /// Sets the full list and derives everything else from it. Call it again whenever the
        /// events change, or the split lists, the note range and the length go stale.
        /// </summary>
        private void setMidiEventList(EventIntervalList allMidiEvents)
        {
            allMidiEventList = allMidiEvents;
            // Voice and non-voice events are kept apart because the window cutting below treats
            // each kind by its own rules.
            allVoiceEventList = new EventIntervalList(this.allMidiEventList.Intervals.Where(x => x.Data.NoteType == NoteType.Voice).ToList());
            allNonVoiceEventList = new EventIntervalList(this.allMidiEventList.Intervals.Where(x => x.Data.NoteType == NoteType.NonVoice).ToList());
            MaxNoteValue = allMidiEvents.MaxNote;
            MinNoteValue = allMidiEvents.MinNote;
            // The length is the latest end of any voiced finish event. Max throws on an empty
            // sequence, so there must be at least one voiced event.
            SongMilliSecondLength = allVoiceEventList.Intervals.Max(x => x.Data.FinishEventEnd);
        }

        #region IXmlSerializable Members

        /// <summary>
        /// Returns no schema for the class.
        /// </summary>      
        /// <returns>An <see cref="XmlSchema"/> that describes the XML representation of the object that is produced by the <see cref="MidiTimelessData.WriteXml"/> method and consumed by the <see cref="MidiTimelessData.ReadXml"/> method.</returns>
        /// <remarks>For Serialization to function correctly this must be implemented. In this case, we return nothing returning null as required.</remarks>
        public System.Xml.Schema.XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// Reads Xml data and fills a MidiData class according to the schema defined by WriteXml
        /// </summary>
        /// <param name="reader">The Read "head" of an XML file</param>
        /// <remarks>Xml Serialization Requirement</remarks>
        public void ReadXml(XmlReader reader)
        {
            // Each attribute is read by moving the reader to it first. An attribute that is
            // missing leaves the reader where it is, and the read that follows takes the wrong
            // value or throws.
            reader.MoveToAttribute("GNType");
            gnType = (GenotypeNetworkType)Enum.Parse(typeof(GenotypeNetworkType), reader.ReadContentAsString());
            reader.MoveToAttribute("UniqueKey");
            uKey = reader.ReadContentAsInt();
            reader.MoveToAttribute("SongLength");
            songLength = reader.ReadContentAsDouble();
            reader.MoveToAttribute("SourceFile");
            sourceFile = reader.ReadContentAsString();
            reader.MoveToAttribute("MaxNoteValue");
            MaxNoteValue = reader.ReadContentAsDouble();
            reader.MoveToAttribute("MinNoteValue");
            MinNoteValue = reader.ReadContentAsDouble();
            reader.MoveToAttribute("DataIdentifier");
            dataIdentify = reader.ReadContentAsString();
            // Child elements are read until this element's end tag. The element names must match
            // those written in WriteXml.
            while (reader.Read())
            {
                if (reader.IsStartElement())
                {
                    switch (reader.Name)
                    {
                        case "MidiTrackInfo":
                            // A placeholder built with -1 fields is filled in at once by its own
                            // ReadXml.
                            midiTrackInformation = new MidiInfo(-1, -1, -1, null);
                            midiTrackInformation.ReadXml(reader);
                            break;
                        case "TimelessMidiTree":
                            break;
                        case "PlaybackDivision":
                            PlaybackDivision = new TempoIntervalTree();
                            PlaybackDivision.ReadXml(reader);
                            break;                        
                    }
                    
                }
                if(reader.NodeType == XmlNodeType.EndElement && reader.Name == "MidiTimelessData"){break;}
            }
            // Paired displays are told to redraw only once all fields are loaded.
            flashCachedData();

        }

        /// <summary>
        /// Writes the Midi Data object as XML
        /// </summary>
        /// <param name="writer">The XmlWriter speaking to the MidiData being written</param>
        /// <remarks>Xml Serialization Requirement</remarks>
        public void WriteXml(XmlWriter writer)
        {
            // Attributes must be written before the child element, because they belong to the
            // start tag.
            writer.WriteStartElement("MidiTimelessData");
            writer.WriteAttributeString("GNType", this.gnType.ToString());
            writer.WriteAttributeString("UniqueKey", this.UniqueKey.ToString());
            // The numbers are written in the XML double format, which ReadXml parses back.
            writer.WriteAttributeString("SongLength", XmlConvert.ToString(this.songLength));
            writer.WriteAttributeString("SourceFile", this.sourceFile);
            writer.WriteAttributeString("MaxNoteValue", XmlConvert.ToString(this.MaxNoteValue));
            writer.WriteAttributeString("MinNoteValue", XmlConvert.ToString(this.MinNoteValue));
            writer.WriteAttributeString("DataType", this.DataType.ToString());
            writer.WriteAttributeString("DataIdentifier", this.dataIdentify);

            writer.WriteStartElement("MidiTrackInfo");
            this.midiTrackInformation.WriteXml(writer);
            writer.WriteEndElement();
            writer.WriteEndElement();
        }

        /// <summary>
        /// Static helper to serialize a MidiTimelessData class as XML. Used to test the validity of the class.
        /// </summary>
        /// <param name="mtd">The MidiData you wish to serialize</param>
        public static void SerializeToXML(MidiTimelessData mtd)
        {
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Indent = true;
            settings.IndentChars = ("\t");
            // Writes to a fixed relative path and reads the same file back, so any earlier
            // test.xml there is overwritten.
            using (XmlWriter writer = XmlWriter.Create("..\\test.xml", settings))
            {
                writer.WriteStartDocument();
                mtd.WriteXml(writer);
                writer.WriteEndDocument();
            }
            MidiTimelessData lvt = new MidiTimelessData();
            using (XmlReader reader = XmlReader.Create("..\\test.xml"))
            {
                while (reader.Read())
                {
                    if (reader.IsStartElement())
                    {
                        System.Console.WriteLine(reader.Name);
                        switch (reader.Name)
                        {
                            case "MidiTimelessData":
                                break;
                            default:
                                // Skips every element until the data root is found, then hands the
                                // reader to ReadXml.
                                continue;
                        }

                        lvt.ReadXml(reader);
                    }
                }
            }
        }
        #endregion

        #region iTimelessData Members

        public string SourceFile
        {
            get { return sourceFile; }
        }

        public int UniqueKey
        {
            get
            {
                return uKey;
            }
            set
            {
                uKey = value;
            }
        }

        public TempoIntervalTree PlaybackDivision
        {
            get
            {
                return this.playDivison;
            }
            set
            {
                this.playDivison = value;
            }
        }

        public GenotypeNetworkType NetworkType
        {
            get { return gnType; }
        }

        public DataType DataType
        {
            get { return DataType.Midi; }
        }

        public string DataIdentifier
        {
            get { return dataIdentify; }
        }

        public double TotalTickLength
        {
            get
            {
                return SongMilliSecondLength;

            }

        }

        public MidiInfo ChannelInformation
        {
            get { return midiTrackInformation; }
        }

        public List<int> UsedChannels
        {
            get
            {
                // Computed once and cached. Changing the event list later does not refresh this
                // result.
                if (channels != null) return channels;
                channels = new List<int>();
                // The channel is read by reflection, because only some MIDI event types have a
                // Channel property. The value is a byte that is widened to int.
                allMidiEventList.Intervals
                    .Where(x => x.Data.BeginEventInterval.Data.GetType().GetProperty("Channel") != null).ToList()
                    .ForEach(i => channels.Add((int)(byte)i.Data.BeginEventInterval.Data.GetType().GetProperty("Channel").GetValue(i.Data.BeginEventInterval.Data, null)));
                // Finish events may be null for events with no ending, so they are checked before
                // the reflection lookup.
                allMidiEventList.Intervals
                    .Where(x => x.Data.FinishEventInterval != null && x.Data.FinishEventInterval.Data.GetType().GetProperty("Channel") != null).ToList()
                    .ForEach(i => channels.Add((int)(byte)i.Data.FinishEventInterval.Data.GetType().GetProperty("Channel").GetValue(i.Data.FinishEventInterval.Data, null)));
                // Begin and finish events mostly share a channel, so duplicates are removed, for
                // example 1,1,2 gives 1,2.
                channels = channels.Distinct().ToList();
                return channels;


            }
        }

        public void depair(iPairingDisplay ipd)
        {
            pairedDisplays.Remove(ipd.UniqueKey);
        }


        public int pair(iPairingDisplay ipd)
        {
            // The dictionary issues the key, and it is written back to the display so depair can
            // later find it.
            int key = pairedDisplays.Add(ipd);

            ipd.UniqueKey = key;
            return key;
        }

        public void flashCachedData()
        {
            redrawData();
        }

        public void redrawData()
        {
            foreach (iPairingDisplay ipd in pairedDisplays.Values)
            {
                ipd.redrawRequested(this, 0.0);
            }
        }
        #endregion

        #region iPlaybackHandler Members
        public double defaultArrayValue(int semKey, MaestroLibrary.Settings.PlaybackSettings ps, double start)
        {
            double defaultArray = 0.0;
            // Only pitch networks use absolute pitch. For other types, every element starts at
            // zero.
            if (NetworkType == GenotypeNetworkType.Pitch) //absolute, empty discontinuities
            {
                if (ps.baseTrackSettings.SilenceType == NEAT.Enums.PitchSilenceTreatment.asZero)
                {
                    return defaultArray;
                }
                bool addedVoice = false; //false if we've never found a note
                List<Interval<NoteEvent, double>> tickEvents = allMidiEventList.GetIntervals(start); //get everything happening right now. 
                Interval<NoteEvent, double> foundNote = null; //the current note we have found
                int offSetted = MasterOutputManager.SharedOutputManager.instrumentRangeForEvolution(semKey)[0]; //semkey range
                //sometimes the range starts in the middle of an octive. Go to the preceating C
                offSetted = (offSetted / 12) * 12;

                foreach (Interval<NoteEvent, double> t in tickEvents)
                {
                    // A volume of -1 marks a note that is sounding at the start time. The last one
                    // found in the list is the one kept.
                    if (t.Data.Volume == -1)
                    {
                        foundNote = t;
                        addedVoice = true;
                    }
                }
                if (!addedVoice)
                {
                    // With no note sounding, the tonic above the octave base is scaled into 0 to 1
                    // by dividing by 127, for example (5 + 48) / 127 ≈ 0.417.
                    return (ps.outTrackSettings.TonicIndex + offSetted) / 127.0;
                }
                
                //All that crazy is setting up to find the most recent event (any event), to so we can find the closest note to our current playback poisition. 
                //findthe last tick where we had a note event (any note).
                tickEvents = allMidiEventList.GetIntervals(foundNote.Start);
                double rollingMin = double.MaxValue;
                if (tickEvents.Count == 0) return ((ps.outTrackSettings.TonicIndex + offSetted) / 127.0);//small chance we have no discontinues think he far reaching b major one would have zero notes in bar one
                
                double nearestNote = 0.0;
                foreach (Interval<NoteEvent, double> ie in tickEvents)
                {
                    if (foundNote.Start - ie.Start < rollingMin)//stupid simple, absolute is the difference.
                    {
                        nearestNote = ie.Data.Note;
                        rollingMin = foundNote.Start - ie.Start;
                    }
                }
                return nearestNote;
            }
            return defaultArray; //relative, we are zeroed out every time we move to a new element so just render as zero's
        }

        public EventIntervalList timelessIntervalOutputs(int semKey, double totalTickCount, double start, double end)
        {
            throw new NotImplementedException("No longer use this call, need to remove it in the future please!");


        }

        public Interval<NoteEvent, double> timelessDataAtPoint(double offsetAmount, double queryPoint)
        {
            // Only events that have a finish event count. When notes overlap, the one that started
            // latest is returned.
            var q = allMidiEventList.GetIntervals(queryPoint, StubMode.StartEnd).Where(x => x.Data.FinishEventInterval != null);
            if (q.Count() == 0) return null;
            return q.OrderByDescending(x => x.Start).First();
        }


        /// <summary>
        /// Modifies the timless event interval tree into a zeroed out scaled version between startZero and endZero, at the offset distance from zero.
        /// </summary>
        /// <param name="offsetAmount">The distance you wish to shift all values.</param>
        /// <param name="startAbsSongTime">teh value less than 0, that will scale to 0.</param>
        /// <param name="endAbsSongTime">the value greater than 1 that will be scaled into one.</param>
        /// <param name="baseTrackTempo">teh Length of the base output to scale everything beyond</param>
        /// <returns>A vector of EventIntervals</returns>
        public List<EventIntervalList> zeroedTimelessIntervalOutputs(double offsetAmount, double startAbsSongTime, double endAbsSongTime, TempoIntervalTree baseTrackTempo)
        {
            EventIntervalList returned = new EventIntervalList();


            // Non-voice events are clamped to the window and shifted. For example, with a window
            // of 10 to 20 and an offset of 100, an event from 5 to 25 becomes 100 to 110.
            foreach (var p in allNonVoiceEventList.Intervals.Where(x => x.Start <= endAbsSongTime))
            {
                var z = p.Clone();
                // Events that start before the window are pinned to the window start, not dropped.
                z.Start = Math.Max(0,z.Start - startAbsSongTime) + offsetAmount;
                z.End = Math.Max(0,Math.Min(endAbsSongTime - startAbsSongTime, z.End - startAbsSongTime)) + offsetAmount;
                returned.Add(z);

            }



            // Keeps notes that start inside the window, end inside it, or span all of it.
            foreach (var a in allMidiEventList.Intervals.Where(x => x.Data.FinishEventInterval != null)
                .Where(x => contains(x.Start, startAbsSongTime, endAbsSongTime) || contains(x.End, startAbsSongTime, endAbsSongTime) || (x.Start <= startAbsSongTime && x.End >= endAbsSongTime))
                )
            {
                var sourceInterval = a;
                // The note data is cloned, so moving its inner begin and finish intervals leaves
                // the source list unchanged.
                var i = new Interval<NoteEvent, double>(sourceInterval.Start, sourceInterval.End, sourceInterval.Data.Clone());
                i.Start = Math.Max(0, i.Start - startAbsSongTime) + offsetAmount;
                // The duration is taken before Start is moved, so the end can be rebuilt from the
                // new start.
                double dur = i.Data.BeginEventEnd - i.Data.BeginEventStart;
                i.Data.BeginEventInterval.Start = Math.Max(0,i.Data.BeginEventStart - startAbsSongTime) + offsetAmount;
                i.Data.BeginEventInterval.End = i.Data.BeginEventStart + dur;
                i.End = Math.Min(endAbsSongTime - startAbsSongTime, i.End - startAbsSongTime) + offsetAmount;
                dur = i.Data.FinishEventEnd - i.Data.FinishEventStart;
                i.Data.FinishEventInterval.Start = Math.Max(0, Math.Min(endAbsSongTime - startAbsSongTime, i.Data.FinishEventStart - startAbsSongTime)) + offsetAmount;
                i.Data.FinishEventInterval.End = i.Data.FinishEventStart + dur;
                returned.Add(i);
            }
            // The output carries this data's key so that consumers can trace it back to its
            // source.
            returned.UniqueKey = this.UniqueKey;
            return new List<EventIntervalList>() { returned };
        }

        private Interval<Toub.Sound.Midi.MidiEvent, double> ShortenMidiEvent(Interval<Toub.Sound.Midi.MidiEvent, double> mInterval, double regionRatio, double zeroOutStart, double newStart)
        {
            // Both the length and the offset from the zero point are scaled by the ratio. For
            // example, with a ratio of 0.5, a zero point of 10 and a new start of 0, an interval
            // from 14 to 18 becomes 2 to 4.
            double cLength = (mInterval.End - mInterval.Start) * regionRatio;
            var cpy = mInterval.Clone();
            cpy.Start = (regionRatio * (cpy.Start - zeroOutStart)) + newStart;
            cpy.End = cpy.Start + cLength;
            
            return cpy;


        }

        private Interval<NoteEvent, double> ShortenNoteEvent(Interval<NoteEvent, double> mInterval, double regionRatio, double zeroOutStart, double newStart)
        {
            double cLength = (mInterval.End - mInterval.Start) * regionRatio;
            var cpy = mInterval.Clone();
            cpy.Start = (regionRatio * (cpy.Start - zeroOutStart)) + newStart;
            cpy.End = cpy.Start + cLength;
            // The inner begin and finish events are scaled the same way, so they stay aligned with
            // the outer interval.
            cpy.Data.BeginEventInterval = ShortenMidiEvent(cpy.Data.BeginEventInterval, regionRatio, zeroOutStart, newStart);
            if (cpy.Data.FinishEventInterval != null) cpy.Data.FinishEventInterval = ShortenMidiEvent(cpy.Data.FinishEventInterval, regionRatio, zeroOutStart, newStart);
            return cpy;

        }

        private bool contains(double value, double start, double end)
        {
            // Both ends are inclusive, so a value exactly on a window edge counts as inside.
            return value >= start && value <= end;
        }


        /// <summary>
        /// Passes the playback position to every paired display, in dictionary order.
        /// </summary>
        public void tickClock(double playbackPosition, double totalTicks)
        {
            foreach (iPairingDisplay ipd in pairedDisplays.Values)
            {
                ipd.tickClock(this, playbackPosition, totalTicks);
            }
        }
        #endregion

    }
}
