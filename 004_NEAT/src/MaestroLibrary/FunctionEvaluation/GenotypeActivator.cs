/*
 * Drives a genotype's pitch and rhythm networks across sampled time points of a song and turns
 * their outputs into note intervals. GetNotesFromTotalSong lays evenly spaced points over the
 * tempo map, carrying leftover fractions across tempo changes, and GetNotesFromSong trims them to
 * a time range and caches the result in a static dictionary. Activate reads sensor data at each
 * point and sets sensor levels through NoteData. It then runs the networks, skipping runs whose
 * inputs were already seen in the same call, and passes the outputs to interpretPitchOutputs,
 * which either extends the previous interval or emits a new one. denormalizeAndTreatSilence later
 * scales normalized intervals onto a partial-tick grid and replaces or drops silence notes. Static
 * counters and the query-point cache are shared by every instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NEAT.Genetics;
using MaestroLibrary.Sequencing;
using MidiLibrary.MusicalInfo;
using MidiLibrary.Helpers;
using MaestroLibrary.TimelessData;
using MaestroLibrary.Settings;
using MaestroLibrary.MasterManagers;
using NEAT.Enums;
using IntervalTreeLib;
using PrinoZa.TimelessData;
using PrinoZa.IntervalTrees;
using PrinoZa;
using NEAT.Networks;
using MaestroLibrary.MidiImport;
using PrinoZa.MasterManagers;
using PrinoZa.Sequencing;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MaestroLibrary.FunctionEvaluation
{
    //its job is to interpret the inputs and outputs of a genotype 
    public class GenotypeActivator
    {
        static bool singlePipe = false;
        /// <summary>
        /// Static switch read as GenotypeActivator.trackingRoot at the end of Activate, where a
        /// local JObject of the same name hides it; when true, the collected tracking JSON is piped
        /// to the debug manager.
        /// </summary>
        static bool trackingRoot = false;
        /// <summary>
        /// Incremented once per Activate call, before the early return, so calls that produce
        /// nothing still count.
        /// </summary>
        public static int totalActivationCount = 0;
        /// <summary>
        /// Added to only inside Activate's timing branch, from that call's measured milliseconds.
        /// </summary>
        public static double totalActivationTime = 0;
        /// <summary>
        /// Query-point lists keyed by the string built in GetNotesFromSong; entries are added only
        /// when caching is on and are shared by all instances.
        /// </summary>
        static Dictionary<string, List<double>> cachedNotesForSong = new Dictionary<string, List<double>>();
        /// <summary>
        /// Modulus and scale base for modSensorInput: folded pitches fall in 0..noteRange-1 and are
        /// divided by noteRange-1.
        /// </summary>
        public static int noteRange = 24;
        public static double avgActivationTime()
        {
            // Uses 1 as divisor when no activation has happened, so the average is 0 instead of a
            // division by zero.
            return totalActivationTime / (totalActivationCount == 0 ? 1 : totalActivationCount); 
        }
        /// <summary>
        /// Plays the sampled song points into the pitch and rhythm networks and turns each tick's
        /// outputs into note intervals. Returns an empty list when fewer than two query points fall in
        /// the range; otherwise it returns a single list holding all generated intervals. The evalList
        /// argument is not read.
        /// </summary>
        public List<EventIntervalList> Activate(Genotype gn, int semKey, double totalTickCount, double startTime, double endTime, List<EventIntervalList> evalList = null, bool caching = true)
        {
            // When the shared debug manager is available, JSON for the genotype, the notes read
            // and every point's sensors and output is gathered into trackingRoot.
            bool debugTracking = MasterDebugManager.SharedDebug.IsAvailable;
            JObject trackingRoot = new JObject();
            if (debugTracking)
            {
                trackingRoot.Add("id", JToken.FromObject(gn.GenotypeID));
                trackingRoot.Add("step", JToken.FromObject("Activation"));
                // Ignoring reference loops lets Json.NET serialize the genotype object graph
                // instead of throwing on a self-reference.
                trackingRoot.Add("genotype", JObject.FromObject(gn, new JsonSerializer() { ReferenceLoopHandling = ReferenceLoopHandling.Ignore}));
            }

            DateTime tempTime = DateTime.Now;
            bool timing = false;

            totalActivationCount++;
            // Settings and the sensor library are both looked up by semKey, so one call works
            // entirely within one evolution's configuration.
            PlaybackSettings ps = MasterSettingsManager.SharedSettingsManager.playSettingsForEvolution(semKey);
            MidiSettings ms = ps.midiSettings;
            LibraryObject lo = MaestroLibrary.MasterManagers.MaestroManager.SharedDataManager.sensorsForEvolution(semKey);
             List<EventIntervalList> evls = new List<EventIntervalList>();
            EventIntervalList ev = new EventIntervalList();

            /* database management */
            Network pitchNetwork = new NEAT.Networks.Network(gn.PitchNetwork);
            Network rhythmNetwork = new NEAT.Networks.Network(gn.RhythmNetwork);

            double tempTimev2 = (DateTime.Now - tempTime).TotalMilliseconds;
            if (timing)
            {
                Console.WriteLine("Create Network Time: " + tempTimev2);
                tempTime = DateTime.Now;
            }
            /* database management */

            double songLength = lo.TotalObjectTime;

            // tonicIx is the position in MusicalKeys.Notes of the first entry of the configured
            // key's scale; NoteData uses it for tonic-relative pitch input.
            int tonicIx = MusicalKeys.Notes.IndexOf(MusicalKeys.Keys[ps.outTrackSettings.KeyConstraint][0]);

            NetworkNode[] sensors = pitchNetwork.GetSensorList().Union(rhythmNetwork.GetSensorList()).ToArray();
            NetworkNode[] outputs = pitchNetwork.GetOutputList().Union(rhythmNetwork.GetOutputList()).ToArray();
            // Outputs are keyed by PitchNodePurpose; interpretPitchOutputs later reads the Note,
            // OnOff and NewNote entries from this map or from its cached copies.
            Dictionary<PitchNodePurpose, NetworkNode> outDict = dictionaryFromOutputList(outputs);

            double multiplyValue = ms.TicksPerBeat/MasterSettingsManager.TPB;
            double tickAmount = (Math.Ceiling(endTime - startTime) * multiplyValue);
            int tickCount = (int)Math.Round(tickAmount); 
            
            int theoryStart = (int)Math.Floor(startTime); //this is when the song actually starts
            int theoryEnd = (int)Math.Round(startTime + (tickAmount)); 

            
            double segmentStart = Math.Floor(startTime);
            double segmentEnd = Math.Ceiling(endTime);

            // When logActivation is true, per-sensor MIDI notes, sensor levels and every output
            // level are written out for this genotype.
            bool logActivation = WriteToFile.setSingleGenome(gn, gn.GenotypeID.ToString());
            Interval<NoteEvent, double> lastInterval = null;
            MaestroLibrary.MasterManagers.MaestroManager mm = MaestroLibrary.MasterManagers.MaestroManager.SharedDataManager;
            MasterDataManager mdm = MasterDataManager.SharedDataManager;
            int pCalls = 0;
            int rCalls = 0;
            if (timing)
            {
                tempTimev2 = (DateTime.Now - tempTime).TotalMilliseconds;
                Console.WriteLine("Pre Query Time: " + tempTimev2);
                tempTime = DateTime.Now;
            }

            // Points come from the tempo map, spaced by the MIDI settings' ticks per beat and kept
            // only if they lie within [startTime, endTime] inclusive.
            List<double> queryPoints = GetNotesFromSong(startTime, endTime, lo.MasterTempoMap, ps.midiSettings.TicksPerBeat, caching);
            if (debugTracking)
                MasterDebugManager.SharedDebug.PipeInformation("queryPoints", JArray.FromObject(queryPoints));

            // The window setup reads queryPoints[1] whenever startTime is not before the first
            // point, so at least two points are required; otherwise an empty outer list, with no
            // EventIntervalList inside, is returned.
            if (queryPoints.Count < 2)
                return new List<EventIntervalList>();
            JObject notesTracking = new JObject();
            // Entry i of timelessDataList holds the sensor data for queryPoints[i]; the loop
            // relies on this index alignment.
            List<PointSensorData> timelessDataList = lo.NotesAtPoints(queryPoints, null, caching, notesTracking);
            if (debugTracking)
                trackingRoot.Add("notes", notesTracking);
            Random rnd = new Random();
            // Per-call caches from a sensor-input key to cloned output nodes, so a point whose
            // inputs match an earlier point reuses those outputs without activating the network
            // again.
            Dictionary<string, Dictionary<PitchNodePurpose, NetworkNode>> pitchCacheList = new Dictionary<string, Dictionary<PitchNodePurpose, NetworkNode>>();
            Dictionary<string, Dictionary<PitchNodePurpose, NetworkNode>> rhythmCacheList = new Dictionary<string, Dictionary<PitchNodePurpose, NetworkNode>>();
            // Shared map from a per-point uuid to that point's pitch step string; one entry is
            // added for every query point.
            Dictionary<string, string> UUIDtoInformation = PrinoZa.MasterManagers.MasterDataManager.SharedDataManager.UUIDtoInformation;
            int queryPointsArrayIx = 0;
            int queryNameIx = 5;
            int activations = 0;
            // Example: startTime 0 and points [0,120,240] give window 0–120 at point 0, 120–240 at
            // point 120 and 240–endTime at point 240. If startTime were 10 with points [60,120],
            // the first window would be 10–60 and would then advance to 60–120 at point 60.
            double nextIn = startTime < queryPoints[0] ? startTime : queryPoints[queryPointsArrayIx++];
            double nextOut = queryPoints[queryPointsArrayIx];
            int pitchSensorCount = 0;
            int rhythmSensorCount = 0;

            if (timing)
            {
                tempTimev2 = (DateTime.Now - tempTime).TotalMilliseconds;
                Console.WriteLine("Get Note Time: " + tempTimev2);
                tempTime = DateTime.Now;
            }
            JArray ticksTracking = new JArray();
            for (int i = 0; i < queryPoints.Count; i++)
            {
                JObject tickTrack = new JObject();
                double querypoint = queryPoints[i];
                // Advances the window by one point once the query reaches its end. When the index
                // reaches the list end, the window closes at endTime. The window length (nextOut -
                // nextIn) becomes the note length passed to interpretPitchOutputs.
                if (querypoint >= nextOut)
                {
                    nextIn = queryPoints[queryPointsArrayIx++];
                    nextOut = queryPointsArrayIx == queryPoints.Count ? endTime : queryPoints[queryPointsArrayIx];
                }



                // Both networks are flushed before this point's inputs are written, so each point
                // is activated from freshly set sensor levels.
                pitchNetwork.Flush();
                rhythmNetwork.Flush();              
                PointSensorData tbd = timelessDataList[i];
                if (debugTracking)
                    tickTrack.Add("queryData", JObject.FromObject(tbd));
                WriteToFile.writeToFile(querypoint.ToString() + " ", false, false);

                JObject tickTracking = new JObject();
                JObject pitchTickArray = new JObject();
                JObject rhythmTickArray = new JObject();
                string pitchStep = "";
                string rhythmStep = "";
                string pitchKey = "";
                string rhythmKey = "";
                
                for (int j = 0; j < sensors.Length; j++)
                {
                    // The sensor's TimelessID selects both its data in tbd and the data source
                    // whose NetworkType decides whether it feeds the pitch or the rhythm key.
                    int kv = sensors[j].BaseNodeGene.TimelessID;
                    iTimelessData evalFromIx = mdm.getDataFromKey(kv);
                    JObject sensorTracking = new JObject();
                    if (tbd.ContainsKey(kv))
                    {
                        // A sensor with data at this point gets a value shaped by NoteData. In
                        // caching mode the value, rounded to 5 decimals, is also appended to the
                        // pitch or rhythm step string, which is the plain concatenation of values
                        // in sensor order. The cache key also records each value with its node id.
                        sensors[j].OutputLevel = NoteData(querypoint, evalFromIx.NetworkType, ps, tonicIx, tbd[kv]);
                        if (debugTracking)
                        {
                            sensorTracking.Add("note", JObject.FromObject(tbd[kv]));
                            sensorTracking.Add("sensor", sensors[j].OutputLevel);
                        }
                        if (caching)
                        {
                            if (evalFromIx.NetworkType == GenotypeNetworkType.Pitch)
                            {
                                pitchStep += Math.Round(sensors[j].OutputLevel, 5);
                                pitchKey += sensors[j].NodeID + ":" + Math.Round(sensors[j].OutputLevel, 5) + ";";
                                pitchSensorCount++;
                            }
                            else
                            {
                                rhythmSensorCount++;
                                rhythmStep += Math.Round(sensors[j].OutputLevel, 5);
                                rhythmKey += sensors[j].NodeID + ":" + Math.Round(sensors[j].OutputLevel, 5) + ";";

                            }
                        }
                    }
                    else
                    {
                        // A sensor with no note here takes the MIDI default for this point, or 0
                        // for other data types. It adds nothing to the step string, but its node
                        // id and value still go into the cache key.
                        sensors[j].OutputLevel = evalFromIx is MidiTimelessData ? ((MidiTimelessData)evalFromIx).defaultArrayValue(semKey, ps, querypoint) : 0;
                        if (caching)
                        {
                            if (evalFromIx.NetworkType == GenotypeNetworkType.Pitch)
                                pitchKey += sensors[j].NodeID + "s:" + Math.Round(sensors[j].OutputLevel, 5) + ";";
                            else
                                rhythmKey += sensors[j].NodeID + "s:" + Math.Round(sensors[j].OutputLevel, 5) + ";";
                        }
                        if (debugTracking)
                        {
                            sensorTracking.Add("note", JToken.FromObject("silence"));
                            sensorTracking.Add("sensor", sensors[j].OutputLevel);
                        }
                    }
                    // Debug entries are filed under pitch or rhythm by the data source's network
                    // type, keyed by the sensor's node id.
                    if (evalFromIx.NetworkType == GenotypeNetworkType.Pitch)
                        pitchTickArray.Add(sensors[j].NodeID.ToString(), sensorTracking);
                    else
                        rhythmTickArray.Add(sensors[j].NodeID.ToString(), sensorTracking);
                    if (logActivation && tbd.ContainsKey(kv))
                    {
                        // The stored note is scaled back to the 0–127 MIDI range and truncated, so
                        // 0.5 is logged as 63.
                        WriteToFile.writeToFile("mn " + ((int)(tbd[kv].Data.Note * 127)).ToString(), true, false);
                        WriteToFile.writeToFile(" s " + sensors[j].OutputLevel.ToString(), true, false);
                    }
                }

                if (debugTracking)
                {
                    tickTracking.Add("pitch", pitchTickArray);
                    tickTracking.Add("rhythm", rhythmTickArray);
                    tickTrack.Add("sensorData", tickTracking);
                }

                // With caching, a network runs only when its key is new for this call, and
                // cacheClone snapshots its outputs. The pitch cache keeps only the Note output and
                // the rhythm cache keeps all the others, so the two can be merged without key
                // clashes.
                if (caching)
                {
                    if (!pitchCacheList.ContainsKey(pitchKey))
                    {
                        pCalls++;
                        pitchNetwork.ActivateOperations();
                        pitchCacheList.Add(pitchKey, cacheClone(outDict, GenotypeNetworkType.Pitch));
                    }

                    if (!rhythmCacheList.ContainsKey(rhythmKey))
                    {
                        rCalls++;
                        rhythmNetwork.ActivateOperations();
                        rhythmCacheList.Add(rhythmKey, cacheClone(outDict, GenotypeNetworkType.Rhythm));
                    }
                }
                else
                {
                    // Without caching both networks run at every point, and the live output nodes
                    // in outDict are read directly.
                    pCalls++;
                    rCalls++;
                    pitchNetwork.ActivateOperations();
                    rhythmNetwork.ActivateOperations();
                }

                // The end is captured before interpretPitchOutputs may push lastInterval.End
                // forward; comparing it afterwards shows whether this point extended the last
                // interval.
                double lastIntervalEnd = lastInterval == null ? -1 : lastInterval.End;


                // mergeCaches throws if both caches hold the same purpose; cacheClone's
                // Note/non-Note split keeps them disjoint.
                Dictionary<PitchNodePurpose, NetworkNode> testDict = caching ? mergeCaches(pitchCacheList[pitchKey], rhythmCacheList[rhythmKey]) : outDict;

                bool modifed = false;
                // The current window length becomes both the new note's length and the amount an
                // extended note grows by.
                Interval<NoteEvent, double> theInterval = interpretPitchOutputs(semKey, ref lastInterval, ps, testDict, querypoint, nextOut-nextIn, out modifed);
                // A fresh uuid per point is attached to the interval it extended or created; when
                // the point produced neither, the uuid is recorded only in UUIDtoInformation.
                string uuid = Guid.NewGuid().ToString();
                if (modifed)
                {
                    if (lastInterval.uuids == null)
                        lastInterval.uuids = new List<string>();
                    lastInterval.uuids.Add(uuid);
                }
                else if (theInterval != null)
                {
                    if (theInterval.uuids == null)
                        theInterval.uuids = new List<string>();
                    theInterval.uuids.Add(uuid);
                }
                string information = pitchStep;
                UUIDtoInformation.Add(uuid, information);

                if (debugTracking)
                {
                    if (theInterval != null)
                        tickTrack.Add("output", JObject.FromObject(theInterval));
                    else
                        tickTrack.Add("output", JToken.FromObject("null"));
                }

                if (logActivation)
                {
                    WriteToFile.writeToFile("Outs ", false, false);
                    foreach (var output in testDict.Keys)
                    {
                        WriteToFile.writeToFile(output.ToString(), true, false);
                        WriteToFile.writeToFile(testDict[output].OutputLevel.ToString(), true, false);
                    }
                    WriteToFile.writeToFile("");

                }
                ++activations;

                /* output management */
                if (theInterval != null)
                {

                    ev.Add(theInterval);
                    lastInterval = theInterval;
                }
                else if (lastInterval != null && lastIntervalEnd == lastInterval.End)
                {
                    lastInterval = null;
                }
                if (debugTracking)
                {
                    ticksTracking.Add(tickTrack);
                }
            }
            if (debugTracking)
            {
                trackingRoot.Add("ticks", ticksTracking);
            }
            if (timing)
            {
                tempTimev2 = (DateTime.Now - tempTime).TotalMilliseconds;

                totalActivationTime += tempTimev2;
                Console.WriteLine((caching ? "Cached act time: " : "NOT Cached act time: ") + tempTimev2 + " pCalls: " + pCalls + " rCalls: " + rCalls 
                    + " all queries: " + queryPoints.Count);
            }
            #region manageJSONDebugging
            if (debugTracking)
            {
                if (GenotypeActivator.trackingRoot)
                    MasterDebugManager.SharedDebug.PipeInformation("tracking", trackingRoot);
            }
            #endregion
            // All intervals for the range go into the single list ev, returned as the only
            // element.
            evls.Add(ev);
            return evls;
        }

        /// <summary>
        /// Copies pitch entries and then rhythm entries into a new dictionary; Dictionary.Add
        /// throws if a purpose appears in both.
        /// </summary>
        private Dictionary<PitchNodePurpose, NetworkNode> mergeCaches(Dictionary<PitchNodePurpose, NetworkNode> pitchCache, Dictionary<PitchNodePurpose, NetworkNode> rhythmCache)
        {
            Dictionary<PitchNodePurpose, NetworkNode> dict = new Dictionary<PitchNodePurpose, NetworkNode>();
            foreach (var pair in pitchCache)
            {
                dict.Add(pair.Key, pair.Value);
            }
            foreach (var pair in rhythmCache)
            {
                dict.Add(pair.Key, pair.Value);
            }
            return dict;

        }

        /// <summary>
        /// Maps an interval to a sensor value. Bias and conductor data pass the raw note through.
        /// Pitch data is folded by modSensorInput and rescaled from [0,1] to [-1,1]. Rhythm data
        /// gives the fraction of the interval still left at the query point: 1 at its start,
        /// falling toward 0 at its end. A zero-length interval divides by zero.
        /// </summary>
        public static double NoteData(double queryPoint, GenotypeNetworkType genotypeNetworkType, PlaybackSettings ps, int tonicIx, Interval<NoteEvent, double> interval)
        {
            if (interval.Data.DataType == DataType.Bias || interval.Data.DataType == DataType.Conductor)
                return interval.Data.Note;
            else if(genotypeNetworkType == GenotypeNetworkType.Pitch)
            {
                double sensor = modSensorInput(ps.outTrackSettings.TonicRelativeInput, interval.Data.Note, tonicIx);
                return ((sensor * 2) - 1);
            }
            else
            {
                // Example for rhythm: interval 100–200 queried at 150 gives 1 - 50/100 = 0.5. For
                // pitch, modSensorInput returns a value in [0,1], so a result of 0.25 becomes
                // -0.5.
                return 1 - ((queryPoint - interval.Start) / (interval.End - interval.Start));
            }
        }
        #region timeless data
        /// <summary>
        /// For each list, picks the latest-starting non-silence interval covering the point,
        /// keyed by the list's UniqueKey. A duplicate UniqueKey would throw.
        /// </summary>
        private Dictionary<int, Interval<NoteEvent, double>> QueryDataPoint(double queryPoint, List<EventIntervalList> evlList)
        {
            Dictionary<int, Interval<NoteEvent, double>> dict = new Dictionary<int, Interval<NoteEvent, double>>();
            foreach (EventIntervalList elist in evlList)
            {

                IEnumerable<Interval<NoteEvent, double>> e = elist.GetIntervals(queryPoint, StubMode.All).Where(x => x.Data.NoteType != NoteType.Silence);
                if (e.Count() > 0)
                {
                    dict.Add(elist.UniqueKey, e.OrderByDescending(x => x.Start).First()); //ordering by descending start is a hueristic for choosing pitches, but left/right choice should be evolvable
                }

            }
            return dict;
        }
        #endregion
        /// <summary>
        /// Builds points over the whole tempo map, starting with 0. Each tempo interval contributes
        /// points spaced by exactDivisionSize, and the unfilled fraction of the last step is
        /// carried into the next interval so spacing continues across tempo changes.
        /// </summary>
        public static List<double> GetNotesFromTotalSong(TempoIntervalTree tempoIntervalTree, double networkTicksBerBeat = 1)
        {
            // A larger networkTicksBerBeat shrinks the step: with 2, points come twice as often as
            // with the default 1.
            double networkDivisor = 1.0 / networkTicksBerBeat;
            double remainderTicks = 0.0;
            double lastPoint = 0;
            double firstPoint = 0;
            List<double> intervalPoints = new List<double>();
            intervalPoints.Add(0);
            foreach (Interval<double, double> interval in tempoIntervalTree.Intervals)
            {
                double exactDivisionSize = Math.Round((interval.Data * tempoIntervalTree.MidiDivision * networkDivisor), 3);

                // Example: size 100 over 0–250 with no carry gives divisions 2.5, so points 100
                // and 200 are added and carry is 0.5. Over a following 250–450 at size 100,
                // divisions is 2 + 0.5, the first point is 250 + (1 - 0.5) * 100 = 300, then 400
                // follows, and carry is 0.5 again.
                double divisions = ((interval.End - interval.Start) / exactDivisionSize) + remainderTicks;

                lastPoint = (1.0 - remainderTicks) * exactDivisionSize;
                // Only the starting point of each tempo interval is rounded to 5 decimals; later
                // points add the unrounded step to it.
                double queryPoint = Math.Round(interval.Start + lastPoint, 5);
                firstPoint = queryPoint;
                for (int i = 0; i < Math.Floor(divisions); i++)
                {
                    firstPoint = queryPoint;
                    intervalPoints.Add(queryPoint);
                    queryPoint += exactDivisionSize;


                }
                remainderTicks = divisions - (Math.Floor(divisions));
                lastPoint = (1 - remainderTicks)*exactDivisionSize;

            }
            return intervalPoints;
        }

        /// <summary>
        /// Gets the note at a set interval.
        /// </summary>
        public static List<double> GetNotesFromSong(double startTime, double endTime, TempoIntervalTree tempoIntervalTree, double networkTicksBerBeat = 1, bool caching = true)
        {

            // The key joins the rounded start and end, the ticks per beat and the tree's hash code
            // without separators; a cache hit returns the stored list instance itself.
            string tempoKey = Math.Round(startTime, 5) + "" + Math.Round(endTime, 5) + networkTicksBerBeat + tempoIntervalTree.GetHashCode();
            if (caching && cachedNotesForSong.ContainsKey(tempoKey))
                return cachedNotesForSong[tempoKey];
            // Both bounds are inclusive, so points equal to startTime or endTime are kept.
            List<double> res = GetNotesFromTotalSong(tempoIntervalTree, networkTicksBerBeat).Where(x => x <= endTime && x >= startTime).ToList<double>();
            if (caching)
                cachedNotesForSong.Add(tempoKey, res);
            return res;
        }

        /// <summary>
        /// Widens the range outward to whole points. Start is the last point at or before
        /// startTime, and end is the first point at or after endTime, or the final point if none
        /// reaches it. Example: points 0,100,200,300 with range 150–250 give 100,200,300. Last with
        /// a predicate throws if no point is at or before startTime.
        /// </summary>
        public static List<double> GetNotesFromSongWithExtraTicks(double startTime, double endTime, TempoIntervalTree tempoIntervalTree, double networkTicksBerBeat = 1)
        {
            List<double> bst = GetNotesFromTotalSong(tempoIntervalTree, networkTicksBerBeat);
            double start = bst.Last(x => x <= startTime);
            double end = bst.Count(x => x >= endTime) > 0 ? bst.First(x => x >= endTime) : bst.Last();
            return bst.Where(x => x >= start && x <= end).ToList<double>();
        }


        #region sensor input manipulation

        /// <summary>
        /// Scales a [0,1] value to 0–127, truncates it, optionally subtracts the tonic, then wraps
        /// and normalizes. Example with noteRange 24: 0.5 becomes 63, minus tonic 2 gives 61, 61
        /// mod 24 is 13, and 13/23 is about 0.565. The result always lies in [0,1].
        /// </summary>
        public static double modSensorInput(bool tonicRelative, double sIn, int tonicIx)
        {
            sIn = 127 * sIn;
            int sensorTopitch = (int)sIn;

            if (tonicRelative)
                sensorTopitch -= tonicIx;
            sensorTopitch = modNegSafe(sensorTopitch, noteRange);
            sIn = sensorTopitch * 1.0 / (noteRange - 1);
            return sIn;
        }

        /// <summary>
        /// Keys each output node by its gene's PitchNodePurpose; two outputs with the same purpose
        /// make Add throw.
        /// </summary>
        private Dictionary<PitchNodePurpose, NetworkNode> dictionaryFromOutputList(NetworkNode[] outputList)
        {
            Dictionary<PitchNodePurpose, NetworkNode> dict = new Dictionary<PitchNodePurpose, NetworkNode>(outputList.Length);
            for (int i = 0; i < outputList.Length; i++)
                dict.Add(outputList[i].BaseNodeGene.PitchNodePurpose, outputList[i]);
            return dict;
        }

        /// <summary>
        /// New NetworkNode objects copy type, id, activation type and output level, so cached
        /// outputs keep their values when the live nodes are overwritten by later activations.
        /// </summary>
        private Dictionary<PitchNodePurpose, NetworkNode> cacheClone(Dictionary<PitchNodePurpose, NetworkNode> outputDict, GenotypeNetworkType netType)
        {
            Dictionary<PitchNodePurpose, NetworkNode> newDict = new Dictionary<PitchNodePurpose, NetworkNode>();
            foreach (var kv in outputDict)
            {
                if ((netType == GenotypeNetworkType.Pitch && kv.Key == PitchNodePurpose.Note) || netType == GenotypeNetworkType.Rhythm && kv.Key != PitchNodePurpose.Note)
                {
                    newDict.Add(kv.Key, new NetworkNode(kv.Value.Type, kv.Value.NodeID));
                    newDict[kv.Key].ActivationType = kv.Value.ActivationType;
                    newDict[kv.Key].OutputLevel = kv.Value.OutputLevel;
                }
            }
            return newDict;
        }

        /// <summary>
        /// This method will interpret which pitch genes should be used, calculate which pitch the pitch gene refers to, 
        /// evaluate if the pitch is new, and any notes that have already been created readjust their end time accordingly 
        /// - otherwise it adds it.
        /// This returns an interval
        /// </summary>
        /// <param name="lastInterval">The last interval that was added.</param>
        /// <returns></returns>
        private Interval<NoteEvent, double> interpretPitchOutputs(int semKey, ref Interval<NoteEvent, double> lastInterval, PlaybackSettings ps, Dictionary<PitchNodePurpose, NetworkNode> outputDict, double start, double tickAmount, out bool lastModified)
        {
            OutputTrackSettings ots = ps.outTrackSettings;
            string keyConst = ots.KeyConstraint;
            string[] key = MusicalKeys.Keys[keyConst];
            // The Note output is binned to an index in the key, and that index is turned back into
            // a note name.
            int value = ps.binSettings.indexForDouble(outputDict[PitchNodePurpose.Note].OutputLevel); //2 binary ops are done in this step - although one could have been avoided i think (generatePitch).
            string noteString = ps.binSettings.noteForIndex(keyConst, value); //the note letter derrived from the current network output key.
            int tonicNoteIndex = ots.TonicIndex; //this is the same value generatePitch would produce for ([scale.Length / 2] + tonicIsh)
            // modValue is the note's semitone distance above the tonic, wrapped into 0–11 even
            // when the name lies below it.
            int modValue = modNegSafe(MusicalKeys.Notes.IndexOf(noteString) - tonicNoteIndex, 12); //modulo for octave rotation.                        
            // Integer division of the bin index by the scale length gives the octave. Example: a
            // 7-note scale, bin 9 and modValue 2 give (2 + 1 * 12) / 127 = 14/127.
            double note = (modValue + (value / MusicalKeys.Keys[keyConst].Length) * 12) / 127.0;
            double volume = outputDict[PitchNodePurpose.OnOff].OutputLevel;
            // volume2 is the OnOff level measured above VolumeThreshold, relative to the room left
            // up to 1. It is positive only when the level exceeds the threshold: threshold 0.5 and
            // level 0.75 give 0.5. The unscaled level is what the NoteEvent stores.
            double volume2 = (outputDict[PitchNodePurpose.OnOff].OutputLevel - ots.VolumeThreshold) / (1 - ots.VolumeThreshold);
            double timeEval = outputDict[PitchNodePurpose.NewNote].OutputLevel;
            bool newNote = timeEval >= ots.NewNoteThreshold;
            bool rhythmOverride = ots.RhythmOverridePitch;
            // Same pitch as the last note: it is extended unless NewNote fires, in which case a
            // fresh note starts if it is loud enough.
            if (lastInterval != null && lastInterval.Data.Note == note)
            {
                if (!newNote)
                {

                    //Go back to old note, and push up the time.
                    lastInterval.End = lastInterval.End + tickAmount;
                    lastModified = true;
                    return null;
                }
                else
                {
                    lastModified = false;
                    if (volume2 > 0)
                        return new Interval<NoteEvent, double>(start, start + tickAmount, new NoteEvent(note, volume, newNote) { NoteType = NoteType.Voice, DataType = DataType.Genetic });
                    return null;
                }
            }
            else 
            {
                // Different pitch: with RhythmOverridePitch set and no NewNote signal, the last
                // note is still extended, so rhythm outranks the pitch change.
                if (lastInterval != null && rhythmOverride == true && newNote == false)
                {
                    //Go back to old note, and push up the time.
                    lastInterval.End = lastInterval.End + tickAmount;
                    lastModified = true;
                    return null;
                }
                else 
                {
                    // Returning null with lastModified false means this point is silent, which
                    // lets Activate break the note chain.
                    lastModified = false;
                    if (volume2 > 0)
                        return new Interval<NoteEvent, double>(start, start + tickAmount, new NoteEvent(note, volume, newNote) { NoteType = NoteType.Voice, DataType = DataType.Genetic });
                    return null;
                }
            }
        }

        /// <summary>
        /// Wraps into [0, modValue) also for negatives: -3 with 12 gives (-3 + 12) % 12 = 9. A
        /// modValue of 0 throws DivideByZeroException.
        /// </summary>
        public static int modNegSafe(int i, int modValue)
        {
            return ((i % modValue) + modValue) % modValue;
        }

        /// <param name="multiplyAmount">the amount to multiply the lengths by, in order to go from [0.0-1.0] to [0-X], X being the divisor at a questionable unit.</param>
        /// <param name="normalizedList">A list of non overlaping intervala lists with values in the range of [0.0-1.0]</param>
        /// <returns></returns>
        public static List<Interval<NoteEvent, double>> denormalizeAndTreatSilence(double multiplyAmount,
           List<Interval<NoteEvent, double>> normalizedList, GenotypeNetworkType gnt, int semKey)
        {

            PlaybackSettings ps = MasterSettingsManager.SharedSettingsManager.playSettingsForEvolution(semKey);
            PitchSilenceTreatment stType = ps.baseTrackSettings.SilenceType;
            RhythmSilenceTreatment rstType = ps.baseTrackSettings.RhythmSilenceType;
            string inst = MasterOutputManager.SharedOutputManager.instrumentForEvolution(semKey);
            int instMinRange = MaestroLibrary.MidiImport.GeneratorConfiguration.NoteRanges[inst][0];
            // Integer division rounds the instrument's lowest note down to a multiple of 12, so 40
            // becomes 36.
            instMinRange = (instMinRange / 12) * 12;
            double multi2 = MasterSettingsManager.TPB / ps.midiSettings.TicksPerBeat;
            // Example: a range start of 36 and tonic index 2 give 38/127 as the note used for
            // pitch silence treated as tonic, or as last note when no earlier note exists.
            double silenceAverage = (instMinRange + ps.outTrackSettings.TonicIndex) / 127.0;
            double silenceNote = MidiConstants.SilenceNoteValue / 127.0;
            /* start denormalization*/
            List<Interval<NoteEvent, double>> intervalList = new List<Interval<NoteEvent, double>>();
            Interval<NoteEvent, double> tempInterval;
            Interval<NoteEvent, double> lastInterval = null;
            bool noSpike;
            foreach (Interval<NoteEvent, double> interval in normalizedList)
            {
                noSpike = false;

                // Both ends are scaled by multiplyAmount and snapped to the nearest multiple of
                // multi2 with closestPartialTick.
                tempInterval = new Interval<NoteEvent, double>(closestPartialTick(interval.Start * multiplyAmount, multi2),
                    closestPartialTick(interval.End * multiplyAmount, multi2), interval.Data);
                // Intervals snapped to zero length are dropped before they can become
                // lastInterval.
                if (tempInterval.Start == tempInterval.End)
                    continue; //we can not account for instance where quantitification puts note on the same partialTick as another note.
                // Silence is matched by exact equality with the normalized silence constant; a
                // matched interval gets volume -1 and is then handled by the pitch or rhythm
                // setting.
                if (tempInterval.Data.Note == silenceNote)
                {
                    tempInterval.Data.Volume = -1;
                    if (gnt == GenotypeNetworkType.Pitch)
                    {
                        switch (stType)
                        {
                            case PitchSilenceTreatment.asZero:
                                tempInterval.Data.Note = 0;
                                break;
                            case PitchSilenceTreatment.asLastNote:
                                if (lastInterval == null)
                                    tempInterval.Data.Note = silenceAverage;
                                else
                                {
                                    // Uses the previous kept interval's note after its own
                                    // treatment, so a run of silences all take the same earlier
                                    // pitch.
                                    tempInterval.Data.Note = lastInterval.Data.Note;
                                }
                                break;
                            case PitchSilenceTreatment.asTonic:
                                tempInterval.Data.Note = silenceAverage;
                                break;
                        }
                    }
                    else
                    {
                        switch (rstType)
                        {
                            case RhythmSilenceTreatment.noSpike:
                                // noSpike drops the interval from the output, but it still becomes
                                // lastInterval for the next silence check.
                                noSpike = true;
                                break;
                            case RhythmSilenceTreatment.spikedRest:
                                break;
                        }
                    }
                }



                lastInterval = tempInterval;
                if (!noSpike)
                    intervalList.Add(tempInterval);
            }
            /* end denormalization */
            return intervalList;
        }

        /// <summary>
        /// Rounds to the nearest multiple of partialTickInterval, with ties going up: 7 with step 5
        /// gives 5, and 7.5 gives 10.
        /// </summary>
        public static double closestPartialTick(double tickValue, double partialTickInterval)
        {
            double floor = Math.Floor(tickValue / partialTickInterval) * partialTickInterval;
            double ceil = Math.Ceiling(tickValue / partialTickInterval) * partialTickInterval;

            return (Math.Abs(tickValue - floor) < Math.Abs(tickValue - ceil)) ? floor : ceil;
        }
        #endregion
    }
}
