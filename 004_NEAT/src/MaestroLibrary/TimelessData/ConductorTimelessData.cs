using System;
using System.Collections.Generic;
using System.Linq;
using PrinoZa.TimelessData;
using CalcEngine;
using NEAT.MasterManagers;
using IntervalTreeLib;
using PrinoZa;
using PrinoZa.Base;
using PrinoZa.IntervalTrees;
using MaestroLibrary.FunctionEvaluation;
using MaestroLibrary.MasterManagers;
using MaestroLibrary.Sequencing;
using MaestroLibrary.Settings;
using NEAT.Enums;
using NEAT.Networks;
using Toub.Sound.Midi;

namespace MaestroLibrary.TimelessData {
    /*
     * This class defines a conductor
     * 
     * Conductors are composed of the following:
     * 1) A function definition that defines a conductre
     * 
     */
    public class ConductorTimelessData : iTimelessData, PrinoZa.iKeyObject, PrinoZa.Interfaces.iPairingData, PrinoZa.Interfaces.iPlaybackHandler, System.Xml.Serialization.IXmlSerializable {
        /// <summary>
        /// Name of the single CalcEngine variable that the function string reads.
        /// </summary>
        private const string xVar = "X";
        private MasterSettingsManager sharedSettings = MasterSettingsManager.SharedSettingsManager;
        #region conductor to file info
        /// <summary>
        /// Shared across instances so that each recorded conductor gets its own numbered file name.
        /// </summary>
        private static int conductorFileCount;
        //the name of the file we write this conductor to, if we do so at all.
        private string conductorFileName = "cDataFile";
        /// <summary>
        /// Always false here, so file recording and per-event logging stay off.
        /// </summary>
        private static bool recordConductorOutput = false;
        #endregion
        /*
         * if we are running in Absolute mode, then we simply have to query the conductor based on the point in time it it. Otherwise, we
         * have to offset the query release time based on some time that was subtracted from it.
        */
        private bool isAbsoluteConductor = true;
        #region Conductor Function definition
        private CalcEngine.CalcEngine fe;
        private InputDefinitionType conductorType;//the type of conductor we are making

        // the function used to define this conductor
        private string functionString;
        private CalcEngine.Expression functionExpression;
        #endregion
        #region Standard iTimelessData Members

        /// <summary>
        /// Spacing between query points and the length of each produced event, in the same units as
        /// the start and end arguments.
        /// </summary>
        private double queryMilliSecondResolution = 100.0;

        /// <summary>
        /// A bias conductor passes a null function, which the constructor replaces with the bias
        /// identifier.
        /// </summary>
        public static ConductorTimelessData BiasConductor(GenotypeNetworkType gnt) {
            return new ConductorTimelessData(gnt, null, InputDefinitionType.Time);
        }
        int uKey,
            semKey;
        GenotypeNetworkType gnType = GenotypeNetworkType.Pitch;
        private PrinoZa.Midi.MidiInfo outputMidiInfo = new PrinoZa.Midi.MidiInfo(-1, -1, -1, null);
        List<int> channels = new List<int>();
        bool isBias = false;
        DataType conType = DataType.Conductor;
        string dataIdentify = "";
        PairingDisplayDictionary pairedDisplays = new PairingDisplayDictionary();

        public ConductorTimelessData() { }

        void initFileForWrite() {
            if (!recordConductorOutput)
                return;
            // Note, this file won't be written to until evaluation is requested. So we won't hae performance hits if a conductor is just created
            // and not used
            // Second, this could cause a harddrive-based destabilization of the program if MANY conductors are created in MANY evolutions, but... that won't happen outside
            // of mask making, which will take care of this precisely
            conductorFileName = conductorFileName + conductorFileCount++.ToString() + ".txt";
            // Creates or overwrites the file with a header line; events are appended to it later.
            System.IO.File.WriteAllLines(conductorFileName, new string[] { "Function: " + functionString + " Type: " + conductorType.ToString() + " " });
        }

        /// <summary>
        /// Parses the function immediately, so an invalid expression throws here.
        /// </summary>
        public ConductorTimelessData(GenotypeNetworkType gnt, string function, InputDefinitionType conductorType) {
            dataIdentify = function;
            this.conductorType = conductorType;
            this.gnType = gnt;
            //if null, then its a bias; just make something that's 0'd out from the start.
            if (function == null) {
                function = MaestroGlobals.BiasIdentifier;
                dataIdentify = MaestroGlobals.BiasIdentifier;
                isBias = true;
                conType = DataType.Bias;
            }
            initFunctionEngine(function);
            initFileForWrite();
        }

        private void initFunctionEngine(String function) {
            fe = new CalcEngine.CalcEngine();
            // X is registered before parsing so the expression can refer to it.
            fe.Variables.Add(xVar, 0);
            functionExpression = fe.Parse(function);
            functionString = function;
        }

        public string ConductorFunction {
            get { return functionString; }
        }

    
        #region IXmlSerializable Members

        public System.Xml.Schema.XmlSchema GetSchema() {
            return null;
        }

        public void WriteXml(System.Xml.XmlWriter writer) {
            writer.WriteStartElement("ConductorTimelessData");//<-User defined object
            writer.WriteAttributeString("GNType", gnType.ToString());
            writer.WriteAttributeString("UniqueKey", UniqueKey.ToString());
            writer.WriteAttributeString("FunctionString", functionString);
            writer.WriteAttributeString("ConductorType", conductorType.ToString());
            writer.WriteAttributeString("DataType", DataType.ToString());
            writer.WriteAttributeString("DataIdentifier", dataIdentify);
            writer.WriteEndElement();
        }

        public void ReadXml(System.Xml.XmlReader reader) {
            reader.MoveToAttribute("GNType");
            // Attributes are read by name, so their order in the element does not matter;
            // Enum.Parse throws on unknown names.
            this.gnType = (GenotypeNetworkType)Enum.Parse(typeof(GenotypeNetworkType), reader.ReadContentAsString());
            reader.MoveToAttribute("UniqueKey");
            this.uKey = reader.ReadContentAsInt();
            reader.MoveToAttribute("FunctionString");
            this.functionString = reader.ReadContentAsString();
            reader.MoveToAttribute("ConductorType");
            this.conductorType = (InputDefinitionType)Enum.Parse(typeof(InputDefinitionType), reader.ReadContentAsString());
            reader.MoveToAttribute("DataIdentifier");
            this.dataIdentify = reader.ReadContentAsString();
            reader.MoveToAttribute("DataType");
            this.conType = (DataType)Enum.Parse(typeof(DataType), reader.ReadContentAsString());
            this.isBias = functionString == MaestroGlobals.BiasIdentifier;
            // Rebuilds the engine from the loaded text.
            initFunctionEngine(functionString);
            initFileForWrite();
            // Redraws any displays that are already paired.
            flashCachedData();
        }

        #endregion



        #endregion

        #region Standard iTimlessData Implementation

        public bool IsBias { get { return isBias; } }

        public int UniqueKey {
            get { return uKey; }
            set { uKey = value; }
        }
        public GenotypeNetworkType NetworkType {
            get { return gnType; }
        }
        public PrinoZa.Midi.MidiInfo ChannelInformation {
            get { return outputMidiInfo; }
        }
        public List<int> UsedChannels {
            get { return channels; }
        }
        public double TotalTickLength {
            get { return 0.0; }
        }
        public DataType DataType {
            get { return conType; }
        }

        public string DataIdentifier {
            get { return dataIdentify; }
        }
        public void depair(PrinoZa.Interfaces.iPairingDisplay ipd) {
            pairedDisplays.Remove(ipd.UniqueKey);
        }

        public int pair(PrinoZa.Interfaces.iPairingDisplay ipd) {
            int key = pairedDisplays.Add(ipd);
            // The display keeps the key so that depair can later remove it.
            ipd.UniqueKey = key;
            return key;
        }

        public void flashCachedData() {
            redrawData();
        }

        public void redrawData() {
            foreach (var ipd in pairedDisplays.Values) {
                ipd.redrawRequested(this, 0);
            }
        }

        public void tickClock(double playbackPosition, double totalTicks) {
            foreach (var ipd in pairedDisplays.Values) {
                ipd.tickClock(this, playbackPosition, totalTicks);
            }
        }

        /*
         * This short function evaluates the conductor for a given interval and returns the results. It's used for the old East/West
         * interfaces style, which returned doubles directly.
         */
        public double[] timelessDoubleOutputs(int semKey, double totalTickCount, double start, double end, int resolution) {
            // _double result ranges from 0 to conductorData.waveFunction_integral(sampleIdx, totalTicks) roughly
            PlaybackSettings ps = sharedSettings.playSettingsForEvolution(semKey);
            MidiSettings ms = ps.midiSettings;
            // Rescales from the global tick base to the song's ticks per beat; for example, 960 /
            // 480 gives 2.
            double tpbRatio = ms.TicksPerBeat / MasterSettingsManager.TPB;
            double totalConductorTicks = totalTickCount * tpbRatio;
            // Step per sample; rval has exactly resolution entries, and resolution 0 gives an
            // empty array.
            double totalsampleSize = (end - start) / totalTickCount / resolution;
            // Starts and advances as a fraction of the song.
            double currentPoint = start / totalTickCount;
            double[] rval = new double[resolution];
            for (int i = 0; i < resolution; i++) {
                // Tick values are cast to decimal so the modulo in determineSongInput works on
                // them.
                rval[i] = determineSongInput((decimal)(currentPoint * totalConductorTicks), (int)ms.TicksPerBeat, (int)(ms.BeatsPerMeasure * ms.TicksPerBeat), totalConductorTicks);
                currentPoint += totalsampleSize;
            }
            return rval;
        }
        public EventIntervalList timelessIntervalOutputs(int semKey, double totalTickCount, double start, double end) {
            PlaybackSettings ps = sharedSettings.playSettingsForEvolution(semKey);
            MidiSettings ms = ps.midiSettings;
            double tpbRatio = ms.TicksPerBeat / MasterSettingsManager.TPB;
            // This is the length of the conductor in SEQUENCER terms, as it should be done.
            double totalConductorTicks = totalTickCount * tpbRatio;
            // how much the conductor moves with each progression in time.
            double conductorSampleSize = 1 / totalConductorTicks;
            // the beginning of the current sample
            double currentSampleStart = Math.Floor(start) / totalTickCount;
            double currentTick = currentSampleStart;
            // the last sample point, in conductor terms.
            double endPoint = Math.Ceiling(end) / totalTickCount;
            EventIntervalList retEList = new EventIntervalList();
            // An empty list is returned when start and end round to the same point.
            while (currentTick < endPoint) {
                retEList.Add(
                    new Interval<NoteEvent, double>
                        (
                            currentTick * totalConductorTicks,
                           (currentTick + conductorSampleSize) * totalConductorTicks,
                            new NoteEvent(determineSongInput((decimal)(currentTick * totalConductorTicks), (int)ms.TicksPerBeat, (int)(ms.BeatsPerMeasure * ms.TicksPerBeat), totalConductorTicks), 0)
                        )
                );
                currentTick += conductorSampleSize;
            }
            return retEList;
        }

        public Interval<NoteEvent, double> timelessDataAtPoint(double componentStart, double queryPoint) {
            LibraryObject sharedSongElement = MaestroManager.SharedDataManager.sensorsForEvolution(semKey);
            MidiSettings ms = MasterSettingsManager.SharedSettingsManager.playSettingsForEvolution(semKey).midiSettings;
            TempoIntervalTree songTempo = sharedSongElement.MasterTempoMap;
            double songTime = sharedSongElement.TotalObjectTime;
            // In absolute mode the component start is ignored.
            double queryValue = isAbsoluteConductor ? queryPoint : queryPoint - componentStart;
            switch (conductorType) {
                case InputDefinitionType.Time:
                    // Time input is the query position as a fraction of the song's total time.
                    return EvaluateAndMakeEvent(queryPoint / songTime, queryValue);
                case InputDefinitionType.Beat:
                    {
                        // rounds it out so that we don't have weird fuzz at the ends of notes.
                        List<double> songPoints = GenotypeActivator.GetNotesFromSongWithExtraTicks(queryPoint, queryPoint + 1, songTempo, 1);
                        if (songPoints.Count < 2) {
                            Console.WriteLine("Unusual: Less than two beats in conductor");
                            return null;
                        }
                        double floor = songPoints[0];
                        double ceiling = songPoints[1];
                        // Zero-length spans return null to avoid dividing by zero.
                        if (ceiling == floor)
                            return null;
                        // Position inside the current beat, 0 at the floor and 1 at the ceiling.
                        return EvaluateAndMakeEvent((queryValue - floor) / (ceiling - floor), queryValue);
                    }
                case InputDefinitionType.Measure:
                    {
                        // rounds it out so that we don't have weird fuzz at the ends of notes.
                        List<double> songPoints = GenotypeActivator.GetNotesFromSongWithExtraTicks(queryPoint, queryPoint + 1,
                            songTempo, 1.0 / ms.BeatsPerMeasure);
                        if (songPoints.Count < 2) {
                            Console.WriteLine("Unusual: Less than two beats in conductor");
                            return null;
                        }
                        double floor = songPoints[0];
                        double ceiling = songPoints[1];
                        if (ceiling == floor)
                            return null;
                        return EvaluateAndMakeEvent((queryValue - floor) / (ceiling - floor), queryValue);
                    }
                default: throw new Exception("Should never make it here, we haven't defined this kind of conductor. And it's old code");
            }
        }
        /* 
         * Returns a zeded  down event list, ready for a timeless to timeful conversion. These values are used in abosolute neats, and thus are ONLY valid
         * when the component is enabled. When it's disabled, the returned values are strange; all based on the speed at which those values were evaluated. This is
         * all corrected when the Network assembles everything, and is tested properly there. 
         * returned a list of zeroed component event lists, as well.
         */
        public List<EventIntervalList> zeroedTimelessIntervalOutputs(double offsetAmount, double start, double end, TempoIntervalTree crushedTempo) {
            PlaybackSettings ps = sharedSettings.playSettingsForEvolution(semKey);
            MidiSettings ms = ps.midiSettings;
            LibraryObject io = MaestroManager.SharedDataManager.sensorsForEvolution(semKey);
            // Number of events; for example, 1000 units at a resolution of 100 gives 10. If the
            // range is shorter than the resolution, the count is 0 and timeScaleStep becomes
            // infinite or NaN.
            int iterationCount = (int)Math.Floor((end - start) / queryMilliSecondResolution);
            double totalConductorTicks = io.TotalObjectTime;
            double timeScaleStep = (end - start) / iterationCount;
            // if we are running absolute, we ignore offsets.
            double currentQueryPoint = isAbsoluteConductor ? start : 0;
            switch (conductorType) {
                case InputDefinitionType.Time: {
                        EventIntervalList retEList = new EventIntervalList();
                        retEList.UniqueKey = UniqueKey;
                        for (int i = 0; i < iterationCount; i++) {
                            retEList.AddInterval(EvaluateAndMakeEvent(currentQueryPoint / totalConductorTicks, currentQueryPoint));
                            currentQueryPoint += timeScaleStep;
                        }
                        return new List<EventIntervalList>() { retEList };
                    }
                case InputDefinitionType.Beat: {

                        List<double> songPoints = GenotypeActivator.GetNotesFromSongWithExtraTicks(start, end, crushedTempo, 1);
                        if (songPoints.Count < 2) {
                            Console.WriteLine("Unusual: Less than two beats in conductor");
                            return null;
                        }
                        int spIndex = 1;
                        double floor = songPoints[0];
                        double ceiling = songPoints[1];
                        if (ceiling == floor)
                            return null;

                        EventIntervalList retEList = new EventIntervalList();
                        retEList.UniqueKey = UniqueKey;
                        for (int i = 0; i < iterationCount; i++) {
                            retEList.AddInterval(EvaluateAndMakeEvent((currentQueryPoint - floor) / (ceiling - floor), currentQueryPoint));
                            currentQueryPoint += timeScaleStep;
                            // Stops once past the last boundary, so fewer than iterationCount
                            // events may be produced.
                            if (currentQueryPoint > songPoints.Last())
                                break;
                            // Moves to the next boundary pair; songPoints[spIndex + 1] must exist,
                            // and it does because the check above stops past the last boundary.
                            if (currentQueryPoint > ceiling) {
                                floor = songPoints[spIndex];
                                ceiling = songPoints[spIndex + 1];
                                spIndex++;
                            }

                        }
                        return new List<EventIntervalList>() { retEList };
                    }
                case InputDefinitionType.Measure: {
                        // Uses songpoints and GetNotesFromSongWithExtraTicks to get beats. Use the beatsper measurement to multiply out the correct measure ticks.
                        List<double> songPoints = GenotypeActivator.GetNotesFromSongWithExtraTicks(start, end,
                            crushedTempo, 1.0 / ms.BeatsPerMeasure);

                        if (songPoints.Count < 2) {
                            Console.WriteLine("Unusual: Less than two beats in conductor");
                            return null;
                        }
                        double floor = songPoints[0];
                        double ceiling = songPoints[1];
                        int spIndex = 1;
                        if (ceiling == floor)
                            return null;

                        EventIntervalList retEList = new EventIntervalList();
                        retEList.UniqueKey = UniqueKey;
                        for (int i = 0; i < iterationCount; i++) {
                            retEList.AddInterval(EvaluateAndMakeEvent((currentQueryPoint - floor) / (ceiling - floor), currentQueryPoint));
                            currentQueryPoint += timeScaleStep;
                            if (currentQueryPoint > songPoints.Last())
                                break;
                            if (currentQueryPoint > ceiling) {
                                floor = songPoints[spIndex];
                                ceiling = songPoints[spIndex + 1];
                                spIndex++;
                            }
                        }
                        return new List<EventIntervalList>() { retEList };
                    }
                default: throw new Exception("Should never make it here, we haven't defined this kind of conductor. And it's old code");
            }
        }

        double determineSongInput(decimal tick, int ticksPerBeat, int ticksPerMeasure, double songLen) {
            // Ticks elapsed since the last beat or measure boundary; the fractional part is
            // truncated.
            long beatTicks = (long)(tick % ticksPerBeat);
            long measureTicks = (long)(tick % ticksPerMeasure);
            double fVal = 0;
            switch (conductorType) {
                case InputDefinitionType.Time:
                    fVal = (double)tick / songLen;
                    // Each mode yields a 0 to 1 fraction scaled by MaxConnectionWeight, which is
                    // divided out before EvaluateFunction scales it.
                    fVal *= NetworkConstants.MaxConnectionWeight;

                    break;
                case InputDefinitionType.Beat:
                    fVal = (double)beatTicks / ticksPerBeat;
                    fVal *= NetworkConstants.MaxConnectionWeight;

                    break;
                case InputDefinitionType.Measure:

                    fVal = (double)measureTicks / ticksPerMeasure;
                    fVal *= NetworkConstants.MaxConnectionWeight;

                    break;
            }
            return EvaluateFunction(fVal / NetworkConstants.MaxConnectionWeight);
        }


        double EvaluateFunction(double x) {
            // X receives the input multiplied by MaxConnectionWeight; for example, 0.5 with weight
            // 3 gives 1.5.
            fe.Variables[xVar] = x * NetworkConstants.MaxConnectionWeight;
            // Assumes the expression evaluates to a value castable to double.
            return (double)functionExpression.Evaluate();
        }

        Interval<NoteEvent, double> EvaluateAndMakeEvent(double x, double eventStartPoint) {
            double evaled = EvaluateFunction(x);
            var rEvent = new NoteEvent() {
                DataType = this.DataType,
                Note = evaled,
                BeginEventInterval = new Interval<MidiEvent, double>(eventStartPoint, eventStartPoint + queryMilliSecondResolution, (MidiEvent)null),
                NoteType = PrinoZa.NoteType.Voice
            };
            if (recordConductorOutput) {
                using (System.IO.StreamWriter file = new System.IO.StreamWriter(conductorFileName, true)) {
                    file.WriteLine("x: " + x + " event time:" + eventStartPoint + "-to-" + rEvent.FinishEventEnd + " eval: " + evaled);
                }
            }
            // Every event has the fixed length queryMilliSecondResolution, regardless of how far
            // apart events are spaced.
            return new Interval<NoteEvent, double>(eventStartPoint, eventStartPoint + queryMilliSecondResolution, rEvent);
        }
        #endregion
    }
}
