/*
 * Splits a timeline into intervals, each run by its own SingleEvolutionManager. An
 * EvolutionKeyTree maps time spans to evolution keys, and a SingleEvolutionDictionary maps those
 * keys to their managers; the two are kept in step. createEvolutionSplit is the path that adds a
 * manager: it takes the next free key, builds the sensor list through the shared data manager,
 * splits the tree, seeds the new evolution from an overlapping one and fires the split event. Most
 * other methods send a call to every manager or forward it to one by key. The whole structure,
 * including the next free key, is written to XML and read back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IntervalTreeLib;
using System.Xml.Serialization;
using System.Xml;
using System.Xml.Schema;
using System.Collections.Specialized;

using NEAT.Utilities;
using NEAT.Evolution;

using PrinoZa;
using PrinoZa.Playback;

using MaestroLibrary.Settings;
using MaestroLibrary.MasterManagers;
using MaestroLibrary.Sequencing;

namespace NEAT.MasterManagers {
    /// <summary>
    /// Signature of the handlers for the split event raised at the end of createEvolutionSplit.
    /// </summary>
    public delegate void EvolutionSplitHandler(object sender, EvolutionSplitArgs e);

    public class MultiEvolutionManager : iKeyObject, IXmlSerializable {

        // these are for setting input and output neurons;
        MaestroManager sharedDataManager = MaestroManager.SharedDataManager;

        // need to always be observing the eog settings from the settings manager.
        MasterSettingsManager sharedSettingsManager = MasterSettingsManager.SharedSettingsManager;
        /// <summary>
        /// Used here only to stop all playback before a restart.
        /// </summary>
        private MasterPlaybackManager mpm = MasterPlaybackManager.SharedPlaybackManager;

        // parameter for the interval evolution thing.
        private EvolutionKeyTree splitEvolutionTree = new EvolutionKeyTree();// a datastructure
        /// <summary>
        /// Maps each evolution key to its manager. Its NextKey supplies the key of each new split
        /// and is saved to XML, so it survives a reload.
        /// </summary>
        private SingleEvolutionDictionary singleEvolutions = new SingleEvolutionDictionary();// keep the whole shebang.
        /// <summary>
        /// Multicast delegate: each handler passed to registerEvolutionSplitCallback is combined
        /// in, and all of them run on every split.
        /// </summary>
        private EvolutionSplitHandler evoSplit;
        
        #region Constructors

        /// <summary>
        /// Used for Serialization only
        /// </summary>
        public MultiEvolutionManager() {

        }

        public MultiEvolutionManager(int uKey, double startTime, MidiSettings midiSettings, string libraryName) {

            // Set before initializeEvolution, because createEvolutionSplit passes memKey to the
            // new SingleEvolutionManager.
            memKey = uKey;
            
            // the first key created should be 0.
            double endTime = startTime + (midiSettings.TicksPerBeat *
              (double)midiSettings.NumberOfMeasures * (double)midiSettings.BeatsPerMeasure);

            // Without a library, the span is ticks per beat times measures times beats per
            // measure; for example, 480 ticks, 4 measures and 4 beats give start + 7680. A named
            // library replaces this span with its TotalObjectTime.
            if (libraryName != null) {
                LibraryObject libCol = sharedDataManager.getLibraryCollection(libraryName);
                endTime = startTime + libCol.TotalObjectTime;
            }
            
            initializeEvolution(startTime, endTime, libraryName);
            
        }

        #endregion

        public int initializeEvolution(double startTime, double endTime, string libraryName = null) {

            // Allows only the first split to be made this way; later intervals are added through
            // createEvolutionSplit directly.
            if (singleEvolutions.Count > 0)
                throw new Exception("Initializing when single evolution already exists");

            // create a single evolution manager here with a unique key
            return createEvolutionSplit(startTime, endTime, libraryName);


        }

        #region IXmlSerializable Members

        public XmlSchema GetSchema() {
            return null;
        }

        public void WriteXml(XmlWriter writer) {

            writer.WriteStartElement("MultiEvolutionManager");
            // Layout: the manager element holds the split tree, then a SingleEvolutionManagers
            // element whose LastKey attribute stores NextKey, with each manager's own element
            // nested inside it.
            writer.WriteAttributeString("MultiEvolutionKey", this.memKey.ToString());
            writer.WriteStartElement("SplitEvolutionTree");
            this.splitEvolutionTree.WriteXml(writer);
            writer.WriteEndElement();

            writer.WriteStartElement("SingleEvolutionManagers");
            writer.WriteAttributeString("LastKey", this.singleEvolutions.NextKey.ToString());
            foreach (SingleEvolutionManager sem in singleEvolutions.Values) {
                sem.WriteXml(writer);
            }
            writer.WriteEndElement();

            writer.WriteEndElement();
            
        }

        public void ReadXml(XmlReader reader) {

            reader.MoveToAttribute("MultiEvolutionKey");
            this.memKey = reader.ReadContentAsInt();
            this.splitEvolutionTree = new EvolutionKeyTree();
            // Reads forward until the closing MultiEvolutionManager tag. The dictionary is rebuilt
            // when SingleEvolutionManagers is met, so each SingleEvolutionManager element has to
            // come after it, as WriteXml nests them inside it.
            while (reader.Read()) {
                if (reader.IsStartElement()) {

                    switch (reader.Name) {
                        case "SplitEvolutionTree":
                            splitEvolutionTree.ReadXml(reader);
                            break;

                        case "SingleEvolutionManagers":
                            singleEvolutions = new SingleEvolutionDictionary();
                            reader.MoveToAttribute("LastKey");
                            singleEvolutions.SetLastKey(reader.ReadContentAsInt());
                            break;

                        case "SingleEvolutionManager":
                            SingleEvolutionManager sem = new SingleEvolutionManager();
                            sem.ReadXml(reader);
                            // Keyed by the key each manager read for itself, so the keys match
                            // those stored in the saved tree.
                            singleEvolutions.KeySafeAdd(sem.UniqueKey, sem);
                            break;

                        default:
                            break;
                    }
                }

                if (reader.NodeType == XmlNodeType.EndElement &&
                    reader.Name == "MultiEvolutionManager") {
                    break;
                }
            }

        }

        #endregion

        #region Evolution Modifier Methods

        public bool restartAllEvolution() {

            // Sound is stopped first, so nothing keeps playing while the populations are
            // restarted.
            this.mpm.stopAllSounds();


            foreach (SingleEvolutionManager sem in singleEvolutions.Values) {
                // Returns false at the first manager that fails to start; the managers after it
                // are left as they were.
                if (!sem.doStartEvolution(null, null)) return false;
            }

            return true;

        }

        public void nextGeneration() {
            foreach (SingleEvolutionManager sem in this.singleEvolutions.Values) {
                sem.nextGeneration();
            }
        }

        #region multiple evolution managers

        public bool startEvolution(int semKey, int otherEvolutionKey = -1) {
            // -1 means a fresh start; any other key seeds this evolution from that evolution's
            // current population and innovation manager.
            if (otherEvolutionKey == -1)
                return singleEvolutions[semKey].doStartEvolution(null, null);
            
            else {
                var otherPopulation = this.singleEvolutions[otherEvolutionKey].CurrentPopulation;
                InnovationManager otherInnovation = this.singleEvolutions[otherEvolutionKey].EvolutionInnovationManager;       
                return singleEvolutions[semKey].doStartEvolution(otherPopulation, otherInnovation);
            }
        }
        public void nextGeneration(int semKey) {
            singleEvolutions[semKey].nextGeneration();
        }

        public List<int> allKeys() {
            // The range from 0 to the tree's MaxInterval gives every key stored in the tree.
            return allKeys(0, splitEvolutionTree.MaxInterval);
        }

        public List<int> allKeys(double start, double end) {

            List<int> keys = splitEvolutionTree.Get(start, end);

            return keys;

        }


        /// <summary>
        /// Important for data binding.
        /// </summary>
        /// <param name="colChange">A NotifyCollectionChanged handler</param>
        public void registerGenotypeListCallbacks(
            NotifyCollectionChangedEventHandler colChange) {

            foreach (SingleEvolutionManager sem in singleEvolutions.Values) {
                sem.registerGenotypeListCallbacks(colChange);
            }

        }

       
        /// <summary>
        /// Because the EvolutionManager is needed for CompleteEventControl's Evolving Objects, 
        /// </summary>
        /// <param name="semKey"></param>
        /// <param name="erh"></param>
        public void registerEvolutionRestartCallback(int semKey, EvolutionRestartHandler erh) {
            singleEvolutions[semKey].registerEvolutionRestartCallback(erh);
        }

        public void registerEvolutionSplitCallback(EvolutionSplitHandler evoSplit) {
            // Uses += so that earlier handlers stay registered.
            this.evoSplit += evoSplit;
        }

        #endregion

        #endregion

        #region MultiEvolutionManager Properties

        public EvolutionKeyTree EvolutionKeyIntervals {
            get { return this.splitEvolutionTree; }
        }

        #endregion

        #region Evolution Key Methods

        public int createEvolutionSplit(double start, double end, string libraryName = null) {

            int newSEMKey = this.singleEvolutions.NextKey;        

            SingleEvolutionManager sem = new SingleEvolutionManager(this.memKey, newSEMKey);
            this.singleEvolutions.Add(sem);


            PlaybackSettings nodeSettings = sharedSettingsManager.playSettingsForEvolution(newSEMKey);

            // Stays -1 unless a named library is found; it is replaced below if an existing
            // evolution overlaps the span.
            int libKey = -1;
            if (libraryName != null) {

                LibraryObject lib = MaestroManager.SharedDataManager.getLibraryCollection(libraryName);
                if (lib != null) libKey = lib.UniqueKey;
            }
            // Queried before the split, so the result lists evolutions that already cover part of
            // [start, end]. The first of them becomes the seed, and its EvolutionInOut replaces
            // libKey.
            var intervals = splitEvolutionTree.Get(start, end);
            int otherEvolutionKey = -1; 
            if( intervals.Count > 0 ){
                 otherEvolutionKey = intervals[0];
                libKey = this[otherEvolutionKey].EvolutionInOut;            
            }

            this.sharedDataManager.createSensorList(newSEMKey, libKey, start, end);

            splitEvolutionTree.split(newSEMKey, start, end); 

            // Runs only when another evolution already exists, so the first manager, created
            // through initializeEvolution, is not started here. If nothing overlapped,
            // otherEvolutionKey is still -1 and the start is fresh.
            if (singleEvolutions.Count > 1)
                this.startEvolution(newSEMKey, otherEvolutionKey);

            // Handlers receive the already updated tree, the new key and true.
            if (evoSplit != null)
                evoSplit(this, new EvolutionSplitArgs(this.splitEvolutionTree, newSEMKey, true));

            return newSEMKey;

        }



        #region GenotypeList and Genotype Methods

        public void setGenotypeFitness(int semKey, int ix, double fitness) {
            this.singleEvolutions[semKey].setGenotypeFitness(ix, fitness);
        }

        public void setRandomGenotypeFitness(double fitness) {

            Random r = new Random();
            foreach (SingleEvolutionManager sem in singleEvolutions.Values) {
                // Picks one random genotype index in [0, Count) for each manager and sets the
                // fitness of that genotype only.
                sem.setGenotypeFitness(r.Next(sem.CurrentPopulation.Count),
                    fitness);

            }

        }

        #endregion

        #endregion

        public void bindEvolutionSettings() {
            foreach (SingleEvolutionManager sem in singleEvolutions.Values) {
                sem.bindToEvolutionSettings();   
            }
        }

        public int FirstEvolutionKey {
            // Uses the first key of allKeys; if the tree holds no keys, indexing the empty list
            // throws.
            get { return this.allKeys()[0]; }
        }

        public int UniqueKey {
            get { return memKey; }
            set { memKey = value; }
        }

        public SingleEvolutionManager this[int eKey] {
            get {
                return singleEvolutions[eKey];
            }
        }

        private int memKey;

    }
}
