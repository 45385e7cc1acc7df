/*
 * Holds the note events that one genotype generates for one output, either pitch or percussion,
 * and generates them only on demand. Each query (timelessIntervalOutputs,
 * zeroedTimelessIntervalOutputs, timelessDataAtPoint) first calls fillInMissingData. That method
 * activates the genotype only over tick ranges not yet recorded in haveGeneratedPieces, adds the
 * notes to generatedEvents, and then merges touching pieces and repeated notes. Results are
 * clipped to the query window by ShortenEventsBeyondStartEnd, which clones each note's data before
 * anything is shifted. Paired displays are told to redraw when the cache is flushed, and they
 * receive every playback tick. XML stores keys and the genotype key, and reading flushes the cache
 * before restoring them.
 */
using System.Xml.Serialization;
using System.Xml;
using System.Xml.Schema;
using System.Collections.Generic;
using NEAT.Genetics;
using PrinoZa.IntervalTrees;
using MaestroLibrary.TimelessData;
using PrinoZa.Base;
using PrinoZa.Interfaces;
using PrinoZa.Midi;
using NEAT.Enums;
using MaestroLibrary.FunctionEvaluation;
using MaestroLibrary.Settings;
using MaestroLibrary.MidiImport;
using System;
using MaestroLibrary.MasterManagers;
using NEAT.MasterManagers;
using Toub.Sound.Midi;
using IntervalTreeLib;
using System.Linq;
using PrinoZa;

namespace MaestroLibrary.TimelessData
{
    ///<summary>

    /// This is the place of all outputs 

    ///</summary>
    public class OutputTimelessData : PrinoZa.TimelessData.iTimelessData, PrinoZa.iKeyObject, PrinoZa.Interfaces.iPairingData, PrinoZa.Interfaces.iPlaybackHandler, IXmlSerializable
    {
        /// <summary>
        /// Cache of generated notes keyed by tick interval. Merging and flushing replace the whole
        /// tree rather than editing it.
        /// </summary>
        private TimelessIntervalTree generatedEvents = new TimelessIntervalTree();
        /// <summary>
        /// Tick ranges over which the genotype has already been activated. missingIntervals asks
        /// this tree for its gaps, so fillInMissingData activates only uncovered ranges.
        /// </summary>
        private DoubleIntervalTree haveGeneratedPieces = new DoubleIntervalTree();

        private int uKey;
        Genotype gn;
        OutputType oType;
        int seKey;
        int meKey;
        private MidiInfo outputMidiInfo = new MidiInfo(0,0,0,null);
        private List<int> channels = new List<int> { 0 };

        private string dataIdentify = "";
        
        private PairingDisplayDictionary pairedDisplays = new PairingDisplayDictionary();
        /// <summary>
        /// Each instance takes the counter's current value into myCount and then increments the
        /// counter, so instances are numbered in construction order.
        /// </summary>
        private static int staticCounter = 0;
        private int myCount = staticCounter++;

        /// <summary>
        /// Leaves gn null and the keys at zero until ReadXml fills them in.
        /// </summary>
        public OutputTimelessData()
        {
        }

        /// <summary>
        /// An initStart of -1, the default, skips pre-generation. Any other value fills the cache
        /// from initStart to initEnd, with memKey giving the total multi-song length and semKey
        /// used as the activation key.
        /// </summary>
        public OutputTimelessData(Genotype gt, OutputType ot, int memKey, int semKey, double initStart = -1, double initEnd = -1)
        {
            this.gn = gt;
            this.oType = ot;
            this.seKey = semKey;
            this.meKey = memKey;
            // For a genotype with key 42 this gives "Gtkey:42".
            dataIdentify = String.Format("Gtkey:{0}", gt.UniqueKey);
            double totalDuration = MasterEvolutionManager.SharedEvolutionManager.TotalMultiSongLength(memKey);
            
            if (initStart != -1)
                timelessIntervalOutputs(seKey, totalDuration, initStart, initEnd);


        }


        #region IXmlSerializable Members

        public XmlSchema GetSchema()
        {
            return null;
        }

        public void WriteXml(XmlWriter writer)
        {
            // The element wraps itself. Only keys and identifiers are written, and the
            // generated-event trees are not.
            writer.WriteStartElement("OutputTimelessData");

            writer.WriteAttributeString("OutputType", this.oType.ToString());
            writer.WriteAttributeString("UniqueKey", this.UniqueKey.ToString());
            writer.WriteAttributeString("SingleEvolutionKey", this.seKey.ToString());
            writer.WriteAttributeString("MultiEvolutionKey", this.meKey.ToString());
            writer.WriteAttributeString("DataType", this.DataType.ToString());
            writer.WriteAttributeString("DataIdentifier", this.dataIdentify);

            // The genotype is stored only by its key, which ReadXml resolves back to an object.
            writer.WriteStartElement("Genotype");
            writer.WriteAttributeString("GenotypeKey", this.gn.UniqueKey.ToString());
            writer.WriteEndElement();
            writer.WriteEndElement();

        }

        public void ReadXml(XmlReader reader)
        {
            // Clears both caches first, so no notes from before the read survive it.
            flashCachedData();

            // Attributes are read in a fixed sequence. The DataType attribute is not read back
            // because that property is fixed. Enum.Parse throws if the text is not an OutputType
            // name.
            reader.MoveToAttribute("OutputType");
            this.oType = (OutputType)Enum.Parse(typeof(OutputType), reader.ReadContentAsString());
            reader.MoveToAttribute("UniqueKey");
            this.uKey = reader.ReadContentAsInt();
            reader.MoveToAttribute("SingleEvolutionKey");
            this.seKey = reader.ReadContentAsInt();
            reader.MoveToAttribute("MultiEvolutionKey");
            this.meKey = reader.ReadContentAsInt();
            reader.MoveToAttribute("DataIdentifier");
            this.dataIdentify = reader.ReadContentAsString();


            // Walks the nodes that follow the attributes and dispatches child elements by name.
            // GeneratedEvents and HaveGeneratedPieces are read into fresh trees if present. The
            // loop stops at this element's end tag, or when the reader runs out.
            while (reader.Read())
            {
                if (reader.IsStartElement())
                {
                    switch (reader.Name)
                    {
                        case "GeneratedEvents":
                            this.generatedEvents = new TimelessIntervalTree();
                            this.generatedEvents.ReadXml(reader);
                            break;
                        case "HaveGeneratedPieces":
                            this.haveGeneratedPieces = new DoubleIntervalTree();
                            this.haveGeneratedPieces.ReadXml(reader);
                            break;
                        case "Genotype":
                            reader.MoveToAttribute("GenotypeKey");
                            // The genotype is resolved through the shared output manager, so that
                            // manager must already know this key when the XML is read.
                            this.gn = MasterOutputManager.SharedOutputManager.GenotypeFromKey(reader.ReadContentAsInt());
                            break;
                        default:
                            break;
                    }
                }
                if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "OutputTimelessData")
                {
                    return;

                }
            }
        }

        #endregion


        #region iNEATDatum
       
        public int SingleEvolutionKey
        {
            get { return seKey; }
        }

        public int MultiEvolutionKey
        {
            get { return meKey; }
        }

        public Genotype Genotype
        {
            get { return gn; }
        }

        public MidiInfo ChannelInformation
        {
            get { return outputMidiInfo; }
        }

        public List<int> UsedChannels
        {
            get { return channels; }
        }

        /// <summary>
        /// The setter lets ReadXml and owners assign the key. The same value tags this output's
        /// network nodes and output lists.
        /// </summary>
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

        #endregion


        #region iTimelessData

        /// <summary>
        /// Percussion maps to Rhythm, while Pitch and any other value map to Pitch.
        /// </summary>
        public GenotypeNetworkType NetworkType
        {
            get
            {
                switch (oType)
                {
                    case OutputType.Pitch:
                        return GenotypeNetworkType.Pitch;
                    case OutputType.Percussion:
                        return GenotypeNetworkType.Rhythm;
                    default:
                        return GenotypeNetworkType.Pitch;
                }
            }
        }

        /// <summary>
        /// Looked up again through the sensors for seKey on every access, not cached.
        /// </summary>
        public double TotalTickLength
        {
            get
            {
                MaestroLibrary.Sequencing.LibraryObject spawSen = MaestroManager.SharedDataManager.sensorsForEvolution(seKey);
                return spawSen.TotalObjectTime;
            }
        }

        public DataType DataType
        {
            get
            {
                return DataType.Genetic;
            }
        }

        public string DataIdentifier
        {
            get
            {
                return dataIdentify;
            }
        }

        #endregion

        #region iPairingData


        /// <summary>
        /// Removes the display by the key that pair wrote into it.
        /// </summary>
        public void depair(PrinoZa.Interfaces.iPairingDisplay ipd)
        {
            pairedDisplays.Remove(ipd.UniqueKey);
            
        }

        /// <summary>
        /// The dictionary's Add returns the slot, which is stored in the display's UniqueKey so
        /// depair can find it later.
        /// </summary>
        public int pair(PrinoZa.Interfaces.iPairingDisplay ipd)
        {
            int ind = pairedDisplays.Add(ipd);
            ipd.UniqueKey = ind;
            return ind;
 
        }

        #endregion

        #region iFunctionResult

        /// <summary>
        /// After this, the next query regenerates every range from the genotype. Paired displays
        /// are asked to redraw the emptied data.
        /// </summary>
        public void flashCachedData()
        {
            this.haveGeneratedPieces = new DoubleIntervalTree();
            this.generatedEvents = new TimelessIntervalTree();
            redrawData();
        }

        #endregion


        public void redrawData()
        {
            foreach (PrinoZa.Interfaces.iPairingDisplay ipd in pairedDisplays.Values)
            {
                ipd.redrawRequested(this, 0);
            }
        }

        public void tickClock(double playbackPosition, double totalTicks)
        {
            foreach (PrinoZa.Interfaces.iPairingDisplay ipd in pairedDisplays.Values)
            {
                ipd.tickClock(this, playbackPosition, totalTicks);
            }
        }

        /// <summary>
        /// For example, a cached note at 90–130 queried with window 100–200 comes back as 100–130.
        /// The cache itself is shared whatever semKey is passed.
        /// </summary>
        public EventIntervalList timelessIntervalOutputs(int semKey, double totalTickCount, double start, double end)
        {
            this.fillInMissingData(semKey, totalTickCount, start, end);
            return ShortenEventsBeyondStartEnd(new EventIntervalList(generatedEvents.GetIntervals(start, end)), start, end);
        }

        /// <summary>
        /// Produces one playable list. Notes are shifted into the instrument's octave and key, and
        /// times are rebased so the window starts at offsetAmount. Each note gets NoteOn and
        /// NoteOff events, and a program change is prepended at tick 0.
        /// </summary>
        public List<EventIntervalList> zeroedTimelessIntervalOutputs(double offsetAmount, double start, double end, TempoIntervalTree crushedTempo)
        {


            TempoIntervalTree masterTempo = MaestroLibrary.MasterManagers.MaestroManager.SharedDataManager.sensorsForEvolution(seKey).MasterTempoMap;
            
            PlaybackSettings pbs = MasterSettingsManager.SharedSettingsManager.playSettingsForEvolution(seKey);
            
            // Ticks at which the network produces notes, taken from the master tempo map and ticks
            // per beat. Both helpers below need this list to be non-empty.
            List<double> notesInTotal = GenotypeActivator.GetNotesFromTotalSong(masterTempo, pbs.midiSettings.TicksPerBeat);


            // Generation is widened to network ticks, although the query still uses the raw start
            // and end. With ticks 0, 480 and 960, a start of 500 snaps to 480 and an end of 700
            // snaps to 960.
            fillInMissingData(seKey,TotalTickLength, nearestNetworkTick(start,notesInTotal), nextNetworkTick(end,notesInTotal));
            EventIntervalList eventsForOutput = ShortenEventsBeyondStartEnd(new EventIntervalList(generatedEvents.GetIntervals(start, end)), start, end);

            eventsForOutput.UniqueKey = UniqueKey;

            String instString = MasterOutputManager.SharedOutputManager.instrumentForEvolution(this.seKey);
            OutputTrackSettings otes = pbs.outTrackSettings;
            double instMinRange = GeneratorConfiguration.NoteRanges[instString][0];
            // The instrument's lowest note is rounded to a whole octave and the tonic is added.
            // For example, a minimum of 40 gives 40/12 ≈ 3.33, which rounds to 3, so the shift is
            // 36 plus a tonic of 2, giving 38. Notes are stored scaled to 0–1, so the shift is
            // added as shiftAmount/127.
            int shiftAmount = ((int)Math.Round(instMinRange / 12.0)) * 12 + otes.TonicIndex;
            foreach (Interval<NoteEvent, double> interval in eventsForOutput.Intervals)
            {


                // Tempo intervals that cover the note's start. If none cover it and the start lies
                // past the last tempo interval's start, that last interval's tempo is used. The
                // lookup at bks[0] needs at least one entry.
                List<double> bks = masterTempo.Get(interval.Start,StubMode.IncludeAll);

                if (bks.Count == 0)
                {
                    //Pre-wrapping correction
                    double maxIntervalStart = masterTempo.Intervals.Max(x => x.Start);


                    if (interval.Start > maxIntervalStart)
                    {
                        bks = new List<double>();
                        bks.Add(masterTempo.Intervals.First(x => x.Start == maxIntervalStart).Data);
                    }
                }

                double curTempoAtTime = bks[0];
                //// Note transposed octave is added
                interval.Data.Note = interval.Data.Note + ((double)shiftAmount / 127.0d);
                // With start 960 and offset 0, a note at 1000–1100 becomes 40–140.
                interval.Start = interval.Start - start + offsetAmount;
                interval.End = interval.End - start + offsetAmount;

                // Pitch and velocity are scaled back to 0–127 with Math.Round. A value of 0.5
                // gives 63.5, which rounds to 64. The NoteOff sits on a one-tick interval starting
                // at the note's end.
                interval.Data.BeginEventInterval = new Interval<MidiEvent, double>(interval.Start, interval.End, new NoteOn(0, 0, (byte)Math.Round(interval.Data.Note * 127), (byte)Math.Round(interval.Data.Volume * 127)));
                interval.Data.FinishEventInterval = new Interval<MidiEvent, double>(interval.End, interval.End + 1, new NoteOff(0, 0, (byte)Math.Round(interval.Data.Note * 127), (byte)Math.Round(interval.Data.Volume * 127)));

            }

            



            // Sets the instrument program at tick 0. It is marked NonVoice so it is not treated as
            // a note.
            eventsForOutput.AddInterval(new Interval<NoteEvent, double>(0, 0, new NoteEvent() { BeginEventInterval = new Interval<MidiEvent, double>(0, 0, new ProgramChange(0, 0, GeneratorConfiguration.ProgramIndexFromInstrument(instString))), NoteType = NoteType.NonVoice, DataType = DataType.Genetic }));

            List<EventIntervalList> ret = new List<EventIntervalList>() { eventsForOutput };
          

            return ret;
        }

        /// <summary>
        /// An end at or past the last tick is returned unchanged. Otherwise the result is the first
        /// tick in list order that is strictly greater than end.
        /// </summary>
        private double nextNetworkTick(double end, List<double> notes)
        {
            if (end >= notes.Last()) return end;
            return notes.First(x => x > end);
        }

        /// <summary>
        /// Picks the tick with the smallest absolute distance. OrderBy is stable, so on a tie the
        /// tick earlier in the list wins. With ticks 0 and 480, a start of 240 gives 0.
        /// </summary>
        private double nearestNetworkTick(double start, List<double> notes)
        {           
            return notes.OrderBy(x => Math.Abs(start - x)).First();
            
        }

        /// <summary>
        /// Generates 100 ticks ahead of queryPoint, then takes the latest-starting note that covers
        /// the point. The result is a shifted copy, not the cached interval.
        /// </summary>
        public Interval<NoteEvent, double> timelessDataAtPoint(double offsetAmount, double queryPoint)
        {
            this.fillInMissingData(seKey,TotalTickLength, queryPoint, queryPoint + 100);
            List<Interval<NoteEvent, double>> bks = generatedEvents.GetIntervals(queryPoint, StubMode.IncludeAll);


            String instString = MasterOutputManager.SharedOutputManager.instrumentForEvolution(this.seKey);
            OutputTrackSettings otes = MasterSettingsManager.SharedSettingsManager.playSettingsForEvolution(seKey).outTrackSettings;
            double instMinRange = GeneratorConfiguration.NoteRanges[instString][0];
            int shiftAmount = ((int)Math.Round(instMinRange / 12.0)) * 12 + otes.TonicIndex;

            // Returns null when no note covers the point.
            if (bks.Count == 0) return null;

            Interval<NoteEvent,double> stored = bks.OrderByDescending(x => x.Start).First();
            // The key shift goes on a copy, so the stored note is not shifted again by each query.
            Interval<NoteEvent,double> retInterval = new Interval<NoteEvent, double>(stored.Start, stored.End, stored.Data.Clone());
            retInterval.Data.Note = retInterval.Data.Note + ((double)shiftAmount / 127.0d);
            return retInterval;
        }

        #region Private Methods

        /// <summary>
        /// Visits notes in start order and clips each to [start, end]. A note inside the window is
        /// kept as is. One starting before the window has its start moved to start and its end
        /// capped at end. One running past the window has its end cut to end. Every copy gets
        /// cloned data and its own uuids list.
        /// </summary>
        private EventIntervalList ShortenEventsBeyondStartEnd(EventIntervalList eventsForOutput, double start, double end)
        {
            EventIntervalList retEventsForOutput = new EventIntervalList();
            

            foreach (var interval in eventsForOutput.Intervals.OrderBy(x => x.Start))
            {
                Interval<NoteEvent, double> intervalToInsert;
                if (interval.Start >= start && interval.End <= end)
                {
                    intervalToInsert = new Interval<NoteEvent, double>(interval.Start, interval.End, interval.Data.Clone());
                    if (interval.uuids != null)
                        intervalToInsert.uuids = new List<string>(interval.uuids);

                    retEventsForOutput.Add(intervalToInsert);
                    continue;
                }
                else if (interval.Start < start)
                {
                    // For example, a note at 50–300 with window 100–200 becomes 100–200.
                    intervalToInsert = new Interval<NoteEvent, double>(start, Math.Min(interval.End, end), interval.Data.Clone());

                    if (interval.uuids != null)
                        intervalToInsert.uuids = new List<string>(interval.uuids);

                    retEventsForOutput.Add(intervalToInsert);
                    continue;
                }
                else if (interval.End > end)
                {
                    intervalToInsert = new Interval<NoteEvent, double>(interval.Start, end, interval.Data.Clone());

                    if (interval.uuids != null)
                        intervalToInsert.uuids = new List<string>(interval.uuids);

                    retEventsForOutput.Add(intervalToInsert);
                    continue;

                }
                
            }

            return retEventsForOutput;

        }
        

        /// <summary>
        /// Bounds are rounded up, so 99.2–150.7 looks for gaps in 100–151. A gap whose activation
        /// returns null or nothing is not recorded, so the next query tries it again.
        /// </summary>
        private void fillInMissingData(int semKey,double totalTickCount, double start, double end) {

            List<DoubleInterval> lackingIntervals = missingIntervals(Math.Ceiling(start), Math.Ceiling(end));

          
            GenotypeActivator ga = new GenotypeActivator();
            bool haveMadeMergeChange = false;
            bool haveMadePieceMergeChange = false;
            foreach(DoubleInterval di in lackingIntervals) {
                List<EventIntervalList> evInts = ga.Activate(gn, semKey, totalTickCount, di.Start, di.End, null, true);
                if (evInts == null || evInts.Count == 0)
                {
                    continue;
                }

                foreach (EventIntervalList eil in evInts)
                {
                    foreach (Interval<NoteEvent, double> ne in eil.Intervals)
                    {
                        haveMadeMergeChange = true;
                        generatedEvents.AddInterval(ne);
                        di.End = Math.Max(di.End, ne.End); // Extend the interval to cover notes that run past it
                    }
                    haveMadePieceMergeChange = true;
                    // The piece is recorded after its end has been extended, so covered ranges
                    // include notes that run past the gap. It is added once per returned event
                    // list.
                    haveGeneratedPieces.AddInterval(di);

                }
                
            }

            // The trees are rebuilt only when something was added, which keeps queries over fully
            // covered ranges cheap.
            if (haveMadeMergeChange)
                generatedEvents = mergeGeneratedEvents(generatedEvents);
            if (haveMadePieceMergeChange)
                haveGeneratedPieces = mergeGeneratedPieces(haveGeneratedPieces);
        }

        /// <summary>
        /// Copies each gap into a new DoubleInterval, so fillInMissingData can extend its End
        /// without touching intervals returned by the tree.
        /// </summary>
        private List<DoubleInterval> missingIntervals(double start, double end)
        {
            List<DoubleInterval> ret = new List<DoubleInterval>();

            foreach (var interval in haveGeneratedPieces.GetMissingIntervals(start, end, 0))
                ret.Add(new DoubleInterval(interval.Start, interval.End, interval.Data));


            return ret;
        }

        /// <summary>
        /// Sorts by start and joins only pieces that touch exactly, so [0,100] and [100,250] become
        /// [0,250]. Overlapping but non-touching pieces stay separate. Clones keep the input tree's
        /// intervals unchanged.
        /// </summary>
        private DoubleIntervalTree mergeGeneratedPieces(DoubleIntervalTree pieces)
        {
            Interval<double, double> lastInterval = null;
            DoubleIntervalTree mergedIntervals = new DoubleIntervalTree();
            foreach (Interval<double,double> interval in pieces.Intervals.OrderBy(x=>x.Start))
	        {
                if (lastInterval == null)
                {
                    Interval<double,double> toAdd = interval.Clone();
                    mergedIntervals.AddInterval(toAdd);
                    lastInterval = toAdd;
                }
                else if (lastInterval.End == interval.Start)
                {
                    // For touching pieces, adding the next piece's length is the same as moving
                    // End to that piece's end.
                    lastInterval.End += (interval.End - interval.Start);
                }
                else
                {
                    Interval<double,double> toAdd = interval.Clone();
                    mergedIntervals.AddInterval(toAdd);
                    lastInterval = toAdd;
                }
             
	        }
            return mergedIntervals;
        }

        /// <summary>
        /// Joins a note with the next one when it ends exactly where that one starts, has the same
        /// pitch, and the later note is not marked Rearticulate. For example, pitch 0.5 at 0–100
        /// and at 100–160 becomes one note at 0–160. The interval objects are reused rather than
        /// cloned, so extending one also changes it in the input tree.
        /// </summary>
        private TimelessIntervalTree mergeGeneratedEvents(TimelessIntervalTree events)
        {
            Interval<NoteEvent,double> lastInterval = null;
            TimelessIntervalTree mergedIntervals = new TimelessIntervalTree();
            foreach (Interval<NoteEvent,double> interval in events.Intervals.OrderBy(x=>x.Start))
	        {
                if (lastInterval == null)
                {
                    mergedIntervals.AddInterval(interval);
                    lastInterval = interval;

                }
                else if (lastInterval.End == interval.Start && lastInterval.Data.Note == interval.Data.Note && !interval.Data.Rearticulate)
                {
                    // For non-percussion networks:
                    // In the event that the notes are the *same* and end where the next note begins, merge the notes
                    // This is not allowed for percussion groups becausee often they will play repeated notes when neurons
                    // on/off thresholds are met
                    lastInterval.End += (interval.End - interval.Start);
                }
                else
                {
                    mergedIntervals.AddInterval(interval);
                    lastInterval = interval;              

                }
             
	        }
            return mergedIntervals;
        }

      

        #endregion


        /// <summary>
        /// A pitch output contributes one Note node tagged with uKey, and a percussion output
        /// contributes none.
        /// </summary>
        List<NodeGene> GetNodesForPitchNetwork()
        {
            switch (oType)
            {
                case OutputType.Percussion:
                    return new List<NodeGene>();
                case OutputType.Pitch:
                    return new List<NodeGene>() { new NodeGene() { PitchNodePurpose = PitchNodePurpose.Note, TimelessID = uKey } };
                default:
                    return new List<NodeGene>();
            }
        }

        /// <summary>
        /// A percussion output contributes one PercVolume node. A pitch output contributes NewNote
        /// and OnOff nodes, both tagged with uKey.
        /// </summary>
        List<NodeGene> GetNodesForRhythmNetwork()
        {
            switch (oType)
            {
                case OutputType.Percussion:
                    return new List<NodeGene>() { new NodeGene() { PitchNodePurpose = PitchNodePurpose.PercVolume, TimelessID = uKey } };
                case OutputType.Pitch:
                    return new List<NodeGene>() { new NodeGene() { PitchNodePurpose = PitchNodePurpose.NewNote, TimelessID = uKey }, new NodeGene() { PitchNodePurpose = PitchNodePurpose.OnOff, TimelessID = uKey } };

                default:
                    return new List<NodeGene>();
            }
        }

        /// <summary>
        /// Any network type other than Rhythm or Pitch gets an empty list.
        /// </summary>
        public List<NodeGene> GetNodesForNetwork(GenotypeNetworkType type)
        {
            switch (type)
            {
                case GenotypeNetworkType.Rhythm:
                    return GetNodesForRhythmNetwork();
                case GenotypeNetworkType.Pitch:
                    return GetNodesForPitchNetwork();
                default:
                    return new List<NodeGene>();
            }
        }
    }
}
