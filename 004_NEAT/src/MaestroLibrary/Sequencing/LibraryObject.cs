/*
 * Groups timeline data into partial objects, one per data type and identifier, and keeps them in
 * sync with any paired displays. InsertData files a key under the right partial object, binds
 * genetic data to its genotype's fitness and ID, and then redraws every paired display. Note
 * queries gather intervals from each partial object, trimming the tempo map to the requested range
 * and scaling voice velocities by LibraryVolume. Pairing counts displays so the shared manager
 * hears about the first pair and the last depair. Reading from XML rebuilds the genotype bindings
 * from the loaded keys.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Data;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

using PrinoZa;
using PrinoZa.Base;
using PrinoZa.IntervalTrees;
using PrinoZa.Interfaces;
using PrinoZa.MasterManagers;
using PrinoZa.TimelessData;
using PrinoZa.Sequencing;

using MaestroLibrary.MasterManagers;
using MaestroLibrary.TimelessData;

using NEAT.Genetics;
using NEAT.MasterManagers;

using Toub.Sound.Midi;

namespace MaestroLibrary.Sequencing
{
    public class LibraryObject : BaseLibraryObject, IXmlSerializable, iPairingData, iPlaybackHandler
    {
        /// <summary>
        /// Bound two-way to the genotype's Fitness in createGenotypeBinding, so a value set here is
        /// pushed back to that genotype while the binding is in place.
        /// </summary>
        public static readonly DependencyProperty GenotypeFitnessProperty =
            DependencyProperty.Register("GenotypeFitness", typeof(double), typeof(LibraryObject), new UIPropertyMetadata(0.0));
        public double GenotypeFitness
        {
            get { return (double)GetValue(GenotypeFitnessProperty); }
            set { SetValue(GenotypeFitnessProperty, value); }
        }

        /// <summary>
        /// Keeps its registered default until createGenotypeBinding binds it to a genotype's
        /// GenotypeID.
        /// </summary>
        public static readonly DependencyProperty GenomeIDProperty =
            DependencyProperty.Register("GenomeID", typeof(int), typeof(LibraryObject), new UIPropertyMetadata(8888));

        public int GenomeID
        {
            get { return (int)GetValue(GenomeIDProperty); }
            set { SetValue(GenomeIDProperty, value); }
        }

        /// <summary>
        /// Genotype from the most recent createGenotypeBinding call; while null, GenotypeKey
        /// reports -1.
        /// </summary>
        Genotype gt;


        string masterMidiSource = null;
        /// <summary>
        /// Cleared by every InsertData; nothing in this class sets it back to true.
        /// </summary>
        bool inSync = false;

        /// <summary>
        /// Displays keyed by the value pair returns; the count decides when the manager is told
        /// about pairing and depairing.
        /// </summary>
        protected PairingDisplayDictionary pairedDisplays = new PairingDisplayDictionary();

        public bool InSync
        {
            get { return inSync; }
            set { inSync = value; }
        }

        public string MasterMidiTrack
        {
            get { return masterMidiSource; }
            // Calls switchMasterTrack without a tempo tree, which leaves tMap null for either a
            // null or a non-null name, and then redraws.
            set { masterMidiSource = value;
                switchMasterTrack(value);
            }
        }

        public LibraryObject()
            : base()
        {

        }
        private LibraryObject(LPartialObject plo)
            : base(plo)
        {
        }

        private LibraryObject(List<LPartialObject> ploList)
            : base(ploList)
        {
        }

        /// <summary>
        /// Constructor for an IntList that represents a sequence in a Timeline
        /// </summary>
        public LibraryObject(IntList intList, double startTime, double endTime)
            : base(intList, startTime, endTime)
        {
        }

        /// <summary>
        /// Constructor from a GeneticKey, probably sourced from a Genotype.
        /// </summary>
        public LibraryObject(int geneticKey) : this()
        {
            // Missing keys and data that is not OutputTimelessData both leave the object empty;
            // otherwise the key spans 0 to its single evolution's total length.
            OutputTimelessData otd = MasterDataManager.SharedDataManager.getDataFromKey(geneticKey) as OutputTimelessData;

            if (otd == null) return;

            double length = MasterEvolutionManager.SharedEvolutionManager.TotalSingleEvolutionLength(otd.SingleEvolutionKey);

            InsertData(new IntList() { otd.UniqueKey }, 0, length);
        }

        #region KeyManipulations

        /// <summary>
        /// Removes by the UniqueKey that pair wrote onto the display, and tells the manager once
        /// the last display is gone.
        /// </summary>
        public void depair(iPairingDisplay ipd)
        {
            pairedDisplays.Remove(ipd.UniqueKey);

            if (pairedDisplays.Count == 0)
                MaestroManager.SharedDataManager.libraryDepaired(this);
        }

        /// <summary>
        /// Tells the manager before the first display is added, then stores the new key on the
        /// display so depair can find it later.
        /// </summary>
        public int pair(iPairingDisplay ipd)
        {
            if (pairedDisplays.Count == 0)
                MaestroManager.SharedDataManager.libraryPaired(this);

            int _ikey = pairedDisplays.Add(ipd);
            ipd.UniqueKey = _ikey;
            return _ikey;
        }

        public void flashCachedData()
        {
            redrawData();
        }

        public void redrawData()
        {
            redrawData(0.0);
        }

        /// <summary>
        /// Each paired display gets its own redraw request carrying the same rewind value.
        /// </summary>
        public override void redrawData(double rewindValue = 0.0)
        {
            foreach (iPairingDisplay ipd in pairedDisplays.Values)
            {
                ipd.redrawRequested(this, rewindValue);
            }
        }

        /// <summary>
        /// Forwards the playback clock to every paired display and does nothing else with it.
        /// </summary>
        public void tickClock(double playbackPosition, double totalTicks)
        {
            foreach (iPairingDisplay ipd in pairedDisplays.Values)
            {
                ipd.tickClock(this, playbackPosition, totalTicks);
            }
        }

        /// <summary>
        /// Stretches every partial object's components to cover 0 through TotalObjectTime before a
        /// query reads them.
        /// </summary>
        private void ensureTimeCorrect()
        {
            libraryDataList.ForEach(x => x.setComponentLengths(0, TotalObjectTime));
        }

        protected override List<EventIntervalList> internalQueryNotes(GenotypeNetworkType pitchOrRhythm, double startTick, double endTick, LibraryFilter fLookup)
        {
            ensureTimeCorrect();

            List<EventIntervalList> eilList = new List<EventIntervalList>(libraryDataList.Count);

            foreach (LPartialObject _lpo in libraryDataList)
            {
                // When a master tempo map exists, each partial object gets a copy of it shortened
                // to startTick through endTick; otherwise it gets null.
                eilList.AddRange(_lpo.NotesToDisplay(pitchOrRhythm, startTick, endTick, fLookup, (this.MasterTempoMap == null ? null : this.MasterTempoMap.ShortenedTempoTree(startTick, endTick, 0))));
            }

            // Volume 1.0 skips all scaling work.
            if (LibraryVolume != 1.0)
            {
                PropertyInfo velInfo = typeof(NoteOn).GetProperty("Velocity");

                // Velocity is read and written through reflection, only on Voice notes, clamped to
                // 0 through 127, then truncated to a byte; for example, 100 at volume 1.5 gives
                // 150, which is clamped to 127, and 101 at volume 0.5 gives 50.5, which becomes
                // 50.
                eilList.ForEach(x => x.Intervals.Where(y => y.Data.NoteType == NoteType.Voice).ToList().ForEach(m => velInfo.SetValue(m.Data.BeginEventInterval.Data, (byte)Math.Max(0, Math.Min(127, ((byte)velInfo.GetValue(m.Data.BeginEventInterval.Data, null)) * LibraryVolume)), null)));
            }

            return eilList;
        }

        /// <summary>
        /// Exactly clones itself, for the purposes of duplicating on the main timeline canvas.
        /// </summary>
        public LibraryObject Clone(double desiredStartTick = -1, double desiredEndTick = -1)
        {
            // Each partial object is cloned with the requested tick range, where -1 is the default
            // for both ends.
            List<LPartialObject> _newPlo = new List<LPartialObject>();

            foreach (LPartialObject _plo in libraryDataList)
                _newPlo.Add(_plo.Clone(desiredStartTick, desiredEndTick));

            // Fitness is copied as a plain value, playing and loaded flags start false, and the
            // clone begins with its own empty set of paired displays.
            return new LibraryObject(_newPlo) { tMap = this.tMap, GenotypeFitness = this.GenotypeFitness, IsPlaying = false, IsLoaded = false, LibraryVolume = this.LibraryVolume };
        }

        public void cloneAndMergeLibrary(LibraryObject lObjecto, double desiredStartTick = -1, double desiredEndTick = -1)
        {
            // Copies each partial object of lObjecto into this one through Add, leaving lObjecto
            // unchanged.
            foreach (LPartialObject _plo in lObjecto.Objects)
                this.Add(_plo.Clone(desiredStartTick, desiredEndTick));
        }

        public void shiftComponents(double deltaX)
        {
            foreach (LPartialObject _plo in libraryDataList)
                _plo.shiftComponents(deltaX);
        }



        #endregion

        #region Counting

        /// <summary>
        /// Each of these properties re-queries the data manager for every key in the object on each
        /// access, then filters by network type.
        /// </summary>
        public TimelessDataList PitchInputs
        {
            get
            {
                return new TimelessDataList(MasterDataManager.SharedDataManager.getDataFromKeys(this.AllKeysInLibraryObject).Where(x => x.NetworkType == GenotypeNetworkType.Pitch).ToList());
            }
        }
        public TimelessDataList RhythmInputs
        {
            get
            {
                return new TimelessDataList(MasterDataManager.SharedDataManager.getDataFromKeys(this.AllKeysInLibraryObject).Where(x => x.NetworkType == GenotypeNetworkType.Rhythm).ToList());
            }
        }

        public IntList PitchKeys
        {
            get
            {
                return new IntList(MasterDataManager.SharedDataManager.getDataFromKeys(this.AllKeysInLibraryObject).Where(x => x.NetworkType == GenotypeNetworkType.Pitch).Select(x => x.UniqueKey).ToList());
            }
        }

        public IntList RhythmKeys
        {
            get
            {
                return new IntList(MasterDataManager.SharedDataManager.getDataFromKeys(this.AllKeysInLibraryObject).Where(x => x.NetworkType == GenotypeNetworkType.Rhythm).Select(x => x.UniqueKey).ToList());
            }
        }

        public int PitchInputCount
        {
            get
            {
                return MasterDataManager.SharedDataManager.getDataFromKeys(this.AllKeysInLibraryObject).Where(x => x.NetworkType == GenotypeNetworkType.Pitch).Count();
            }
        }

        public int RhythmInputCount
        {
            get
            {
                return MasterDataManager.SharedDataManager.getDataFromKeys(this.AllKeysInLibraryObject).Where(x => x.NetworkType == GenotypeNetworkType.Rhythm).Count();
            }
        }
        #endregion

        public override void InsertData(int key, double start, double end)
        {
            MaestroManager msm = MaestroManager.SharedDataManager;

            iTimelessData _itd = MasterDataManager.SharedDataManager.getDataFromKey(key);

            string identifier = "";

            // Identifier examples: Bias gives "Bias", and genetic data with MultiEvolutionKey 2
            // and SingleEvolutionKey 5 gives "MKey:2 EKey:5"; any other data type leaves the
            // identifier empty.
            switch (_itd.DataType)
            {
                case DataType.Bias:
                    identifier = "Bias";
                    break;
                case DataType.Conductor:
                    identifier = MaestroGlobals.ConductorIdentifier;
                    break;
                case DataType.Genetic:
                    identifier = string.Format("MKey:{0} EKey:{1}", (_itd as OutputTimelessData).MultiEvolutionKey,
                        (_itd as OutputTimelessData).SingleEvolutionKey);

                    // Binds this object to the genotype before the key is stored, so fitness and
                    // ID follow the newest genetic insert.
                    createGenotypeBinding((_itd as OutputTimelessData).Genotype);
                    break;
                case DataType.Midi:
                    identifier = (_itd as MidiTimelessData).SourceFile;
                    break;
            }

            // Keys that share a data type and identifier land in the same partial object.
            LPartialObject _lpo = GetOrCreateObjectWithInfo(_itd.DataType, identifier);

            _lpo.Add(key, start, end);
            // Marks the object out of sync and redraws every paired display after each single
            // insert.
            InSync = false;
            redrawData();

        }

        public int GenotypeKey
        {
            get
            {
                if (gt == null) return -1;
                else return gt.UniqueKey;
            }
        }

        /// <summary>
        /// SetBinding replaces the earlier Fitness binding, so the latest genotype wins, while
        /// GenomeID stays bound to the first genotype it was bound to.
        /// </summary>
        private void createGenotypeBinding(Genotype genotype)
        {
            Binding _bind = new Binding();
            _bind.Source = genotype;

            _bind.Path = new PropertyPath("Fitness");
            _bind.Mode = BindingMode.TwoWay;
            BindingOperations.SetBinding(this, GenotypeFitnessProperty, _bind);

            gt = genotype;

            if (!BindingOperations.IsDataBound(this, GenomeIDProperty))
            {
                _bind = new Binding();
                _bind.Source = genotype;
                _bind.Path = new PropertyPath("GenotypeID");
                BindingOperations.SetBinding(this, GenomeIDProperty, _bind);
            }
        }

        /// <summary>
        /// Main entry point for an LPartialObject.
        /// </summary>
        /// <param name="ddt">The DataType corresponding with the LPartialObject's underlying associated data</param>
        /// <param name="identifier">The identifier of the LPartialObject's underlying associated data</param>
        private LPartialObject GetOrCreateObjectWithInfo(DataType ddt, string identifier)
        {
            // A match needs both the identifier and the data type; a new partial object is
            // registered through Add before it is returned.
            if (!libraryDataList.Any(x => x.DataTypeIdentifier == identifier && x.ComponentDataType == ddt))
            {
                LPartialObject _lpo = new LPartialObject();
                _lpo.ComponentDataType = ddt;
                _lpo.DataTypeIdentifier = identifier;
                Add(_lpo);

                return _lpo;
            }
            else
            {
                return libraryDataList.First(x => x.DataTypeIdentifier == identifier && x.ComponentDataType == ddt);
            }
        }
        #region Special construction methods
        public LComponent getOrCreateMidiComponent(string midiSource, double start, double end)
        {
            LPartialObject _lpo = GetOrCreateObjectWithInfo(DataType.Midi, midiSource);
            return _lpo.GetOrCreateComponent(start, end);
        }

        public LComponent getOrCreateConductorComponent()
        {
            LPartialObject _lpo = GetOrCreateObjectWithInfo(DataType.Conductor, MaestroGlobals.ConductorIdentifier);
            // Conductor components are requested with -1 for both start and end.
            return _lpo.GetOrCreateComponent(-1, -1);
        }

        #endregion

        #region Serialization
        public override void ReadXml(XmlReader reader)
        {
            base.ReadXml(reader);

            // Every genetic key found after loading is bound in turn, so the last one processed
            // decides gt and the Fitness source.
            foreach (int _ikey in base.AllKeysInLibraryObject)
            {
                iTimelessData _itd;
                if ((_itd = MasterDataManager.SharedDataManager.getDataFromKey(_ikey)) is OutputTimelessData)
                {
                    createGenotypeBinding((_itd as OutputTimelessData).Genotype);
                }
            }
        }
        #endregion

        #region Midi stuff
        public void switchMasterTrack(string midiSource, TempoIntervalTree tint = null)
        {
            // A null source clears tMap; otherwise tMap takes the given tree, which may itself be
            // null.
            if (midiSource == null)
            {
                tMap = null;
            }
            else
            {

                tMap = tint;

            }
            redrawData();
        }

        public void MakeAllMidiKeys()
        {
            MaestroManager msm = MaestroManager.SharedDataManager;

            // ToList copies the MIDI identifiers before RemoveAll, so they survive the removal.
            IEnumerable<string> _midiIDS = libraryDataList.Where(x => x.ComponentDataType == DataType.Midi).Select(x => x.DataTypeIdentifier).ToList();
            libraryDataList.RemoveAll(x => x.ComponentDataType == DataType.Midi);
            foreach (string ids in _midiIDS)
            {
                // Clones of each source's decomposed partial objects go straight into
                // libraryDataList, not through Add.
                foreach (var lpo in msm.getMidiTrackData(ids).DecomposedMidi.FullMidiLibraryObject.Objects)
                {
                    libraryDataList.Add(lpo.Clone());
                }
            }
        }
        #endregion

        #region Filter Management
        public LibraryFilter CreateMidiFilter(List<string> midiList)
        {
            LibraryFilter lf = LibraryFilter.DefaultFilter.Clone();

            // Matches partial objects only by identifier, whatever their data type, and adds the
            // type and identifier of every key they hold to a copy of the default filter.
            foreach (var ilist in libraryDataList.Where(x => midiList.Contains(x.DataTypeIdentifier)).Select(x => x.AllKeys))
                foreach (var itd in MasterDataManager.SharedDataManager.getDataFromKeys(ilist))
                    lf.SafeAdd(itd.DataType, itd.DataIdentifier);

            return lf;
        }
        #endregion



    }
}
