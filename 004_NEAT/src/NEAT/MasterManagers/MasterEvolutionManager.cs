/*
 * Holds every multi-evolution manager in a process-wide registry under integer keys, and forwards
 * work to them by key. Most calls address a multi-evolution by memKey, one of its single
 * evolutions by semKey, and a genotype by its position ix in the current population. A memKey
 * comes from createMultiEvolution, and the other calls take it. The registry also hands out one
 * pastel brush per single-evolution key and caches note data per single evolution for the
 * scrubber. It saves and restores the key counter, brushes, color generator state and all managers
 * through XML.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PrinoZa;
using PrinoZa.Base;
using PrinoZa.Interfaces;
using PrinoZa.Sequencing;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using NEAT.Utilities;
using System.Windows.Media;
using PrinoZa.Playback;
using MaestroLibrary.MasterManagers;
using MaestroLibrary.Sequencing;
using System.Collections;
using System.Collections.Specialized;
using MaestroLibrary.Settings;
using NEAT.Evolution;


namespace NEAT.MasterManagers {
    /// <summary>
    /// Key-incrementing dictionary that writes each assigned key back into the manager's UniqueKey,
    /// so a saved manager carries its own key and ReadXml can re-add it under that same key.
    /// </summary>
    public class MultiEvolutionDictionary : KeyIncrementDictionary<MultiEvolutionManager> {

        public override int Add(MultiEvolutionManager mem) {
            int k = base.Add(mem);
            mem.UniqueKey = k;

            return k;
        }

    }


    /// <summary>
    /// Singleton: the private constructor and static readonly instance mean every caller works with
    /// the one object returned by SharedEvolutionManager.
    /// </summary>
    public sealed class MasterEvolutionManager : IXmlSerializable {
        static readonly MasterEvolutionManager instance = new MasterEvolutionManager();


        /// <summary>
        /// Shared output and playback singletons, used here to stop all sounds and to flash cached
        /// data on genotype outputs.
        /// </summary>
        MasterOutputManager mom = MasterOutputManager.SharedOutputManager;
        MasterPlaybackManager mpm = MasterPlaybackManager.SharedPlaybackManager;

        MultiEvolutionDictionary multiEvolutions = new MultiEvolutionDictionary();

        /// <summary>
        /// Source of evolution brushes; its seed and its two counters are what WriteXml saves for
        /// it.
        /// </summary>
        RandomPastelColorGenerator colorGenerator = new RandomPastelColorGenerator();
        /// <summary>
        /// Brush per single-evolution key, filled by createEvolutionColor and read by
        /// evolutionBrushColor.
        /// </summary>
        Dictionary<int, SolidColorBrush> singleEvolutionBrushColors = new Dictionary<int, SolidColorBrush>();

        // FOR SCRUBBER
        Dictionary<int, List<EventIntervalList>> evlDict = new Dictionary<int, List<EventIntervalList>>();

        MasterEvolutionManager() {
            // Seeds key -1 with black; a later ReadXml replaces the whole dictionary with whatever
            // brushes were saved.
            singleEvolutionBrushColors.Add(-1, new SolidColorBrush(Colors.Black));
        }


        public static MasterEvolutionManager SharedEvolutionManager {
            get {
                return instance;
            }
        }

        /// <summary>
        /// Returns the multi-evolution manager stored under eKey, the same lookup the forwarding
        /// methods below perform.
        /// </summary>
        public MultiEvolutionManager this[int eKey] {
            get {
                return multiEvolutions[eKey];
            }
        }


        #region IXmlSerializable Members

        public XmlSchema GetSchema() {
            return null;
        }

        /// <summary>
        /// Writes, in order, the color generator state, every brush as ARGB byte attributes, then
        /// the dictionary's NextKey as LastKey followed by each multi-evolution manager.
        /// </summary>
        public void WriteXml(XmlWriter writer) {
            writer.WriteStartElement("MasterEvolutionManager");
            // write random generator
            writer.WriteStartElement("RandomPastelGenerator");
            writer.WriteAttributeString("Seed", colorGenerator.RandomSeed.ToString());
            writer.WriteAttributeString("NextCount", colorGenerator.nextCalls.ToString());
            writer.WriteAttributeString("ShiftIx", colorGenerator.shiftIx.ToString());
            writer.WriteEndElement();

            // write evolution brush colors
            writer.WriteStartElement("EvolutionBrushColors");
            foreach (KeyValuePair<int, SolidColorBrush> kvp in singleEvolutionBrushColors) {
                writer.WriteStartElement("EvolutionBrush");
                writer.WriteAttributeString("Key", kvp.Key.ToString());
                writer.WriteAttributeString("R", kvp.Value.Color.R.ToString());
                writer.WriteAttributeString("G", kvp.Value.Color.G.ToString());
                writer.WriteAttributeString("B", kvp.Value.Color.B.ToString());
                writer.WriteAttributeString("A", kvp.Value.Color.A.ToString());
                writer.WriteEndElement();
            }
            writer.WriteEndElement();

            // write multie-volutions
            writer.WriteStartElement("MultiEvolutions");
            writer.WriteAttributeString("LastKey", multiEvolutions.NextKey.ToString());
            foreach (MultiEvolutionManager mem in multiEvolutions.Values) {
                mem.WriteXml(writer);
            }
            writer.WriteEndElement();

            writer.WriteEndElement();
        }

        /// <summary>
        /// Starts from an empty dictionary and rebuilds state from child elements until the
        /// MasterEvolutionManager end element. An EvolutionBrushColors element discards the current
        /// brushes, including the default -1 entry, before the EvolutionBrush elements refill them.
        /// </summary>
        public void ReadXml(XmlReader reader) {
            multiEvolutions = new MultiEvolutionDictionary();

            while (reader.Read()) {
                if (reader.IsStartElement()) {
                    switch (reader.Name) {
                        case "RandomPastelGenerator":
                            colorGenerator = new RandomPastelColorGenerator();
                            reader.MoveToAttribute("NextCount");
                            colorGenerator.nextCalls = reader.ReadContentAsInt();
                            reader.MoveToAttribute("ShiftIx");
                            colorGenerator.shiftIx = reader.ReadContentAsInt();
                            reader.MoveToAttribute("Seed");
                            int seed = reader.ReadContentAsInt();
                            colorGenerator.RandomSeed = seed;
                            break;
                        case "EvolutionBrushColors":
                            singleEvolutionBrushColors = new Dictionary<int, SolidColorBrush>();
                            break;
                        case "EvolutionBrush":
                            reader.MoveToAttribute("Key");
                            int key = reader.ReadContentAsInt();
                            byte r, g, b, a;
                            reader.MoveToAttribute("R");
                            r = Byte.Parse(reader.ReadContentAsString());
                            reader.MoveToAttribute("G");
                            g = Byte.Parse(reader.ReadContentAsString());
                            reader.MoveToAttribute("B");
                            b = Byte.Parse(reader.ReadContentAsString());
                            reader.MoveToAttribute("A");
                            a = Byte.Parse(reader.ReadContentAsString());
                            singleEvolutionBrushColors.Add(key, new SolidColorBrush(Color.FromArgb(a, r, g, b)));
                            break;
                        case "MultiEvolutions":
                            reader.MoveToAttribute("LastKey");
                            // Restores the saved key counter before any manager element is
                            // re-added.
                            multiEvolutions.SetLastKey(reader.ReadContentAsInt());
                            break;
                        case "MultiEvolutionManager":
                            MultiEvolutionManager mem = new MultiEvolutionManager();
                            mem.ReadXml(reader);
                            // Adds the manager under the key read from its own XML instead of
                            // assigning a new one, so keys held elsewhere keep pointing at the
                            // same managers.
                            multiEvolutions.KeySafeAdd(mem.UniqueKey, mem);
                            break;
                    }
                }
                if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "MasterEvolutionManager") {
                    return;
                }
            }
        }


        #endregion

        #region Create Evolution Tracker

        /// <summary>
        /// Reads NextKey before adding and passes it to the new manager's constructor; the returned
        /// value is the memKey callers use with the other methods. A null MidiSettings is replaced
        /// by the defaults.
        /// </summary>
        public int createMultiEvolution(string libraryName = null, double startTick = 0, MidiSettings ms = null) {
            if (ms == null) ms = MidiSettings.defaultMidiSettings();
            int ix = multiEvolutions.NextKey;
            MultiEvolutionManager mem = new MultiEvolutionManager(ix, startTick, ms, libraryName);
            multiEvolutions.Add(mem);
            return ix;
        }

        #endregion

        /// <summary>
        /// Resolves position ix in the current population of single evolution semKey within
        /// multi-evolution memKey to that genotype's UniqueKey; the next method returns its
        /// TimelessOutputKey instead.
        /// </summary>
        public int getGenotypeKeyFromIx(int memKey, int semKey, int ix) {
            return multiEvolutions[memKey][semKey][ix].UniqueKey;
        }
        public int getGenotypeDataKeyFromIx(int memKey, int semKey, int ix) {
            return multiEvolutions[memKey][semKey][ix].TimelessOutputKey;
        }

        #region Forwarding Methods
        public List<int> getSingleEvolutionKeys(int memkey) {
            return multiEvolutions[memkey].allKeys();
        }
        public List<int> getGenotypeKeysInEvolution(int memKey, int semKey) {
            return multiEvolutions[memKey][semKey].CurrentGenotypeKeys;
        }

        public EvolutionKeyTree getEvolutionKeyTree(int memKey) {
            return multiEvolutions[memKey].EvolutionKeyIntervals;
        }
        public int FirstSingleEvolutionKey(int memKey) {
            return multiEvolutions[memKey].FirstEvolutionKey;
        }

        public void registerGenotypeListCallbacks(int memKey, NotifyCollectionChangedEventHandler colChange) {
            multiEvolutions[memKey].registerGenotypeListCallbacks(colChange);
        }

        public void registerEvolutionSplitCallback(int memKey, EvolutionSplitHandler evoSplitHandler) {
            multiEvolutions[memKey].registerEvolutionSplitCallback(evoSplitHandler);
        }

        public void registerEvolutionRestartCallback(int memKey, int semKey, EvolutionRestartHandler evr) {
            multiEvolutions[memKey].registerEvolutionRestartCallback(semKey, evr);
        }

        public void setGenotypeFitness(int memKey, int semKey, int ix, double fitness) {
            multiEvolutions[memKey].setGenotypeFitness(semKey, ix, fitness);
        }
        public void randomFitnessForMulti(int memKey) {
            multiEvolutions[memKey].setRandomGenotypeFitness(40);
        }

        /// <summary>
        /// Picks one random index in [0, Count) of the current population, for example 0 to 9 for
        /// ten genotypes, and gives that genotype fitness 40; a new Random is created on each call.
        /// </summary>
        public void randomFitnessForSingle(int memKey, int semKey) {
            Random r = new Random();
            multiEvolutions[memKey][semKey].setGenotypeFitness(r.Next(multiEvolutions[memKey][semKey].CurrentPopulation.Count), 40);
        }

        /// <summary>
        /// Makes the same call as restartMultiGeneration: both restart every evolution in the
        /// multi-evolution and return its result.
        /// </summary>
        public bool initStartMultiGeneration(int memKey) {
            return multiEvolutions[memKey].restartAllEvolution();
        }

        public bool restartMultiGeneration(int memKey) {
            return multiEvolutions[memKey].restartAllEvolution();
        }
        public bool startSingleGeneration(int memKey, int semKey) {
            return multiEvolutions[memKey].startEvolution(semKey, -1);
        }

        public void nextMultiGeneration(int memKey) {
            multiEvolutions[memKey].nextGeneration();
        }

        public void nextSingleGeneration(int memKey, int semKey) {
            multiEvolutions[memKey].nextGeneration(semKey);
        }


        /// <summary>
        /// Splits the multi-evolution between start and end, passing null as the third argument,
        /// and returns whatever createEvolutionSplit gives back.
        /// </summary>
        public int splitMultiEvolution(int memKey, double start, double end) {
            return this[memKey].createEvolutionSplit(start, end, null);
        }




        #endregion

        #region Evolution Color Methods

        /// <summary>
        /// Adds a brush only for a key that has none, so repeated calls keep the first color and
        /// draw nothing more from the generator.
        /// </summary>
        public void createEvolutionColor(int semKey) {
            if (!singleEvolutionBrushColors.ContainsKey(semKey))
                singleEvolutionBrushColors.Add(semKey, this.colorGenerator.GetNextBrush());
        }

        /// <summary>
        /// The dictionary indexer throws KeyNotFoundException for a key never given a brush, that
        /// is, any key other than -1 that was not passed to createEvolutionColor.
        /// </summary>
        public SolidColorBrush evolutionBrushColor(int semKey) {
            return singleEvolutionBrushColors[semKey];
        }
        #endregion

        /// <summary>
        /// This will flash the cached data for member saved in new song
        /// </summary>
        internal void flashCachedData(List<KeyValuePair<int,int>> multiSemUpdate) {
            // Each pair is (multi-evolution key, single-evolution key); all sounds are stopped
            // before that pair's genotype outputs flash their cached data.
            foreach (var item in multiSemUpdate) {
                mpm.stopAllSounds();
                IList<int> genotypeKeys = multiEvolutions[item.Key][item.Value].CurrentGenotypeKeys;
                foreach (var genotypeKey in genotypeKeys) {
                    mom.OutputFromGenotypeKey(genotypeKey).flashCachedData();
                }
            }

        }


        public IList<int> AllMultiEvolutionKeys {
            get {
                return multiEvolutions.Keys.ToList();
            }
        }


        /// <summary>
        /// Sums the total object time of the sensor data behind each single-evolution key in the
        /// key tree; intervals whose data last 30 and 45 give 75.
        /// </summary>
        internal double TotalMultiSongLength(int memKey) {
            double length = 0;
            foreach (var evKey in getEvolutionKeyTree(memKey).Intervals) {
                length += MaestroManager.SharedDataManager.sensorsForEvolution(evKey.Data).TotalObjectTime;
            }
            return length;
        }

        internal double TotalSingleEvolutionLength(int semKey) {
            return MaestroManager.SharedDataManager.sensorsForEvolution(semKey).TotalObjectTime;
        }

        #region Event Data (for Scrubber)
        /// <summary>
        /// Keeps one list per single-evolution key and rebuilds it only when the library object is
        /// out of sync. Otherwise the cached list is returned, which is still empty if it was never
        /// built.
        /// </summary>
        public List<EventIntervalList> GetSensoryData(int semKey) {
            
            if (!evlDict.ContainsKey(semKey))
                evlDict.Add(semKey, new List<EventIntervalList>());

            LibraryObject libObj = MaestroManager.SharedDataManager.sensorsForEvolution(semKey);
            if (libObj.InSync) {
                return evlDict[semKey];
            } else {
                // Clears the old list in place before replacing it, so any caller still holding
                // that list sees it empty.
                evlDict[semKey].Clear();
                // Pitch notes come first and rhythm notes are appended after them, both
                // spanning 0 to the full object time.
                evlDict[semKey] = libObj.NotesToDisplay(GenotypeNetworkType.Pitch, 0, libObj.TotalObjectTime, new LibraryFilter());
                evlDict[semKey].AddRange(libObj.NotesToDisplay(GenotypeNetworkType.Rhythm, 0, libObj.TotalObjectTime, new LibraryFilter()));
                // Marks the data in sync, so later calls return this cached list until InSync
                // becomes false again.
                libObj.InSync = true;
                return evlDict[semKey];
            }
        }
        #endregion

        #region bind settings for color blend
        /// <summary>
        /// Forwards the settings binding to every multi-evolution manager in the dictionary.
        /// </summary>
        public void bindEvolutionSettings() {
            foreach (var item in multiEvolutions) {
                item.Value.bindEvolutionSettings();
            }

        }
        #endregion



    }
}
