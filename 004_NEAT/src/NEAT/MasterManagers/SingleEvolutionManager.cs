/*
 * Runs one NEAT evolution and keeps a history of its population, one entry per generation number.
 * doStartEvolution must run first: it starts the sequence's library data, builds the genetic
 * algorithm through initGA, seeds the population and stores generation zero; nextGeneration then
 * evaluates, breeds and stores each later generation. Every stored population is also registered
 * with the shared output manager, and the freeze flags and mutation rate are kept in step with the
 * evolution settings through WPF two-way bindings. The state can be written to XML and read back,
 * with genotypes written by key and resolved again through the output manager.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

using NEAT.Evolution;
using PrinoZa;
using MidiLibrary;
using MaestroLibrary.Sequencing;
using MaestroLibrary.FunctionEvaluation;
using PrinoZa.Base;
using PrinoZa.MasterManagers;
using PrinoZa.TimelessData;
using MaestroLibrary.Settings;
using NEAT.Networks;
using MidiLibrary.MusicalInfo;
using MaestroLibrary.TimelessData;
using NEAT.Genetics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using MaestroLibrary.MasterManagers;

namespace NEAT.MasterManagers
{
    /// <summary>
    /// Receives the restarted evolution's key, which is semKey.
    /// </summary>
    public delegate void EvolutionRestartHandler(int semKey);

    /// <summary>
    /// Manages a single NEAT evolution. The evolution takes its sensor data from the library object of the sequence
    /// started for it. After each generation, this manager pushes the genotypes of the population to the output manager
    /// and keeps the population in its generation history.
    /// </summary>
    public class SingleEvolutionManager : DependencyObject, iKeyObject, IXmlSerializable
    {
        /// <summary>
        /// Until bindToEvolutionSettings binds it, this reads -1.0; changes go through
        /// mutationRatePropertyChangedCallback.
        /// </summary>
        public static readonly DependencyProperty MutationRateProperty =
            DependencyProperty.Register("MutationRate", typeof(double), typeof(SingleEvolutionManager), new UIPropertyMetadata(-1.0, mutationRatePropertyChangedCallback));

        public static readonly DependencyProperty FreezePitchProperty =
            DependencyProperty.Register("FreezePitch", typeof(bool), typeof(SingleEvolutionManager), new UIPropertyMetadata(false));

        public static readonly DependencyProperty FreezeRhythmProperty =
            DependencyProperty.Register("FreezeRhythm", typeof(bool), typeof(SingleEvolutionManager), new UIPropertyMetadata(false));

        /// <summary>
        /// Like CurrentPopulation, this throws when no history entry exists for currentGenIx.
        /// </summary>
        public List<int> CurrentGenotypeKeys => CurrentPopulation.GenotypeKeyList;

        /// <summary>
        /// These three are taken from the singletons when the object is built and kept as
        /// references.
        /// </summary>
        private MaestroManager sharedDataManager = MaestroManager.SharedDataManager;
        private MasterOutputManager sharedOutputManager = MasterOutputManager.SharedOutputManager;
        private MasterSettingsManager sharedSettingsManager = MasterSettingsManager.SharedSettingsManager;
        /// <summary>
        /// Raised at the end of a successful doStartEvolution.
        /// </summary>
        public EvolutionRestartHandler OnEvolutionRestart;
        /// <summary>
        /// When true, the next nextGeneration runs the initial evaluation instead of speciation;
        /// initGA sets it back to true.
        /// </summary>
        private bool firstGen = true;

        /// <summary>
        /// Key of this evolution; the output, settings and data managers all look up this
        /// evolution's entries by it.
        /// </summary>
        int semKey;

        private MutationConstants _mutationConstantsProp;

        private int pitchInstrumentCount = 1, rhythmInstrumentCount = 1;

        /// <summary>
        /// Generation whose population CurrentPopulation, the indexer and setGenotypeFitness use.
        /// </summary>
        private int currentGenIx = 0;
        /// <summary>
        /// Maps generation number to the population stored for it; filled by addGenomesToHistory
        /// and by ReadXml.
        /// </summary>
        private Dictionary<int, GenotypeList> geneticHistory = new Dictionary<int, GenotypeList>();
        /// <summary>
        /// Key of the owning multi-evolution, passed to the output manager and to
        /// TotalMultiSongLength.
        /// </summary>
        private int memKey;

        /// <summary>
        /// Key of the library object returned by startEvolution; initGA reads the input counts
        /// through it.
        /// </summary>
        private int evoInOuts;

        public SingleEvolutionManager()
        { }

        /// <summary>
        /// Registers a colour, output storage and playback settings under evolutionUniqueKey, so
        /// later lookups by semKey find them; the genetic algorithm is not created until
        /// doStartEvolution.
        /// </summary>
        public SingleEvolutionManager(int memKey, int evolutionUniqueKey)
        {
            //Create a color for this evolution
            MasterEvolutionManager.SharedEvolutionManager.createEvolutionColor(evolutionUniqueKey);
            
            //Initialize mutation constants
            if (_mutationConstantsProp == null)
                _mutationConstantsProp = new MutationConstants(.1,
                                                               .1,
                                                               .1,
                                                               .1,
                                                               .1,
                                                               .1,
                                                               .8);

            // These two keys must be set before the shared managers are asked for anything
            // belonging to this evolution.
            this.memKey = memKey;
            this.semKey = evolutionUniqueKey;

            //Initialize each evolution with a dataoutput manager
            MasterOutputManager.SharedOutputManager.intializeEvolutionOutput(semKey);

            //Initialize each evolution with a settings manager
            MasterSettingsManager.SharedSettingsManager.createPlaybackSettings(semKey);
        }

        public XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// Writes attributes first, then the algorithm, the mutation constants and the history, the
        /// order ReadXml walks through; the history holds genotype keys only, not genotype
        /// contents.
        /// </summary>
        public void WriteXml(XmlWriter writer)
        {
            writer.WriteStartElement("SingleEvolutionManager");

            writer.WriteAttributeString("SingleEvolutionKey", semKey.ToString());
            writer.WriteAttributeString("MultiEvolutionKey", memKey.ToString());
            writer.WriteAttributeString("FirstGen", firstGen.ToString());
            writer.WriteAttributeString("FreezeRhythm", FreezeRhythm.ToString());
            writer.WriteAttributeString("FreezePitch", FreezePitch.ToString());
            writer.WriteAttributeString("CurrentGeneration", currentGenIx.ToString());
            // geneticAlgorithm must exist here, so writing before doStartEvolution or ReadXml
            // throws.
            geneticAlgorithm.WriteXml(writer);
            _mutationConstantsProp.WriteXml(writer);

            writer.WriteStartElement("GeneticHistory");
            foreach (KeyValuePair<int, GenotypeList> kvp in geneticHistory)
            {
                writer.WriteStartElement("GenotypeListInfo");
                writer.WriteAttributeString("Generation", kvp.Key.ToString());
                writer.WriteAttributeString("GenotypeListUniqueKey", kvp.Value.UniqueKey.ToString());

                foreach (Genotype geno in kvp.Value)
                {
                    writer.WriteStartElement("GenotypeKey");
                    writer.WriteAttributeString("UniqueKey", geno.UniqueKey.ToString());
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
            }
            writer.WriteEndElement();

            writer.WriteEndElement();
        }

        /// <summary>
        /// Expects the reader to be on the SingleEvolutionManager element; each GenotypeKey is
        /// resolved through the output manager, so those genotypes must already be loaded there.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            reader.MoveToAttribute("SingleEvolutionKey");
            semKey = reader.ReadContentAsInt();

            reader.MoveToAttribute("MultiEvolutionKey");
            memKey = reader.ReadContentAsInt();

            reader.MoveToAttribute("FirstGen");
            firstGen = bool.Parse(reader.ReadContentAsString());

            reader.MoveToAttribute("FreezeRhythm");
            FreezeRhythm = bool.Parse(reader.ReadContentAsString());

            reader.MoveToAttribute("FreezePitch");
            FreezePitch = bool.Parse(reader.ReadContentAsString());

            reader.MoveToAttribute("CurrentGeneration");
            currentGenIx = reader.ReadContentAsInt();

            // Fresh objects are made before the child elements are read, so the switch below can
            // fill them in whatever order the elements appear.
            geneticAlgorithm = new GeneticAlgorithm();
            _mutationConstantsProp = new MutationConstants();
            geneticHistory = new Dictionary<int, GenotypeList>();

            GenotypeList currentPop = null;
            MasterOutputManager output = MasterOutputManager.SharedOutputManager;

            // Reads until the matching end element, so nodes after it are left for the caller.
            while (reader.Read())
            {
                if (reader.IsStartElement())
                {
                    switch (reader.Name)
                    {
                        case "GeneticAlgorithm":
                            geneticAlgorithm.ReadXml(reader);
                            // The pre-birth check belongs to this manager, so it is attached again
                            // after the algorithm is read.
                            geneticAlgorithm.PreBirthFunction = preBirthReviewGenotype;
                            break;
                        case "MutationConstants":
                            _mutationConstantsProp.ReadXml(reader);
                            // Passes the loaded constants to the algorithm read earlier in the
                            // stream.
                            geneticAlgorithm.setNewMutationConstants(_mutationConstantsProp);
                            break;
                        case "GeneticHistory":
                            break;
                        case "GenotypeListInfo":
                            reader.MoveToAttribute("Generation");
                            int generation = reader.ReadContentAsInt();
                            reader.MoveToAttribute("GenotypeListUniqueKey");
                            int pdKey = reader.ReadContentAsInt();
                            // Later GenotypeKey elements append to this list until the next
                            // GenotypeListInfo starts a new one.
                            currentPop = new GenotypeList(pdKey, null);
                            geneticHistory.Add(generation, currentPop);
                            break;
                        case "GenotypeKey":
                            reader.MoveToAttribute("UniqueKey");
                            int genotypeKey = reader.ReadContentAsInt();
                            // A GenotypeKey before any GenotypeListInfo leaves currentPop null and
                            // throws.
                            currentPop.Add(output.GenotypeFromKey(genotypeKey));
                            break;
                    }
                }
                if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "SingleEvolutionManager")
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Setting this changes which entries the shared managers return for this evolution;
        /// nothing is registered again under the new key.
        /// </summary>
        public int UniqueKey
        {
            get { return semKey; }
            set { semKey = value; }
        }

        /// <summary>
        /// The library object key saved by doStartEvolution; it is 0 until then.
        /// </summary>
        public int EvolutionInOut => evoInOuts;

        /// <summary>
        /// Number of generations that have executed in this NEAT instance
        /// </summary>
        public int GenerationCount => geneticAlgorithm.GenerationNumber;

        /// <summary>
        /// Set the genotype fitness of genotype at index sIx
        /// </summary>
        /// <param name="sIx"></param>
        /// <param name="fitness"></param>
        public void setGenotypeFitness(int sIx, double fitness) => CurrentPopulation[sIx].Fitness = fitness; 

        /// <summary>
        /// Does nothing before the algorithm exists; the handler is attached to the algorithm's
        /// current population only.
        /// </summary>
        public void registerGenotypeListCallbacks(NotifyCollectionChangedEventHandler colChange)
        {
            if (geneticAlgorithm != null)
                geneticAlgorithm.CurrentPopulation.CollectionChanged += colChange;
        }

        /// <summary>
        /// Only removes a handler if the same delegate was registered on the same population.
        /// </summary>
        public void deregisterGenotypeListCallbacks(NotifyCollectionChangedEventHandler colChange)
        {
            if (geneticAlgorithm != null)
                geneticAlgorithm.CurrentPopulation.CollectionChanged -= colChange;
        }

        /// <summary>
        /// Handlers run on every successful doStartEvolution.
        /// </summary>
        public void registerEvolutionRestartCallback(EvolutionRestartHandler eRestart) => OnEvolutionRestart += eRestart;

        /// <summary>
        /// Executes the next generation of the genetic algorithm and pushes sensor data to the output manager
        /// </summary>
        public bool nextGeneration()
        {
            // The first call after initGA runs the initial evaluation; every later call speciates
            // the population that already carries its ratings.
            if (firstGen)
            {
                geneticAlgorithm.RunInitialEvaluation();
                firstGen = false;
            }
            else
            {
                geneticAlgorithm.SpeciatePopulation();
            }
            // Sends the debug data before breeding, using the sensor data the data manager gives
            // for this evolution.
            pipeSensorData(MaestroManager.SharedDataManager.sensorsForEvolution(semKey), semKey);

            geneticAlgorithm.SpawnNextGeneration();

            geneticAlgorithm.incrementGenerationCount();

            addGenomesToHistory();

            // Moves forward at least one step and never stays behind the algorithm; for example
            // currentGenIx 3 and GenerationNumber 4 give 4, the key just stored.
            currentGenIx = Math.Max(currentGenIx +1, geneticAlgorithm.GenerationNumber);

            return true;
        }

        /// <summary>
        /// Steps back one generation, stopping at 0.
        /// </summary>
        private bool goBackward()
        {
            currentGenIx = Math.Max(0, currentGenIx -1);
            return false;
        }
        
        /// <summary>
        /// Steps forward one generation, capped at the key of the last history entry.
        /// </summary>
        private bool goForward()
        {

            currentGenIx = Math.Min(currentGenIx + 1, geneticHistory.Last().Key);
            return false;
        }

        /// <summary>
        /// Throws when no population is stored under currentGenIx, which is the case before
        /// doStartEvolution.
        /// </summary>
        public GenotypeList CurrentPopulation
        {
            get
            {
                if (!geneticHistory.ContainsKey(currentGenIx))
                    throw new Exception("You're accessing evolution population without having started evolution! Don't forget to call doStartEvolution()");

                return geneticHistory[currentGenIx];
            }
        }

        public InnovationManager EvolutionInnovationManager => geneticAlgorithm.innovationManager;

        /// <summary>
        /// Same lookup as CurrentPopulation but without its clearer message; a bad index throws
        /// from the list.
        /// </summary>
        public Genotype this[int ix]
        {
            get => geneticHistory[currentGenIx][ix];
        }

        /// <summary>
        /// Throws KeyNotFoundException for a generation that is not stored.
        /// </summary>
        public GenotypeList PopulationFromGeneration(int genCount) => geneticHistory[genCount];

        public Dictionary<int, GenotypeList> AllGenerationHistory => geneticHistory;

        /// <summary>
        /// The history holds the algorithm's own genotypes, so the ratings given through
        /// CurrentPopulation are the fitness the next generation is bred from.
        /// </summary>
        public void addGenomesToHistory()
        {
            // Keyed by the algorithm's current generation number; Dictionary.Add throws if that
            // number is already stored, which is why doStartEvolution clears the history first.
            geneticHistory.Add(geneticAlgorithm.GenerationNumber, geneticAlgorithm.CurrentPopulation.Clone(memKey, semKey, false));

            // Each live genotype is handed to the output manager and then reset to a fitness of 0
            // for the next round of ratings.
            foreach (Genotype geno in geneticAlgorithm.CurrentPopulation)
            {
                sharedOutputManager.AddGenotype(memKey, semKey, geno);

                geno.Fitness = 0;
            }
            // Runs after all genotypes of this generation are added, so the purge sees the full
            // current set.
            sharedOutputManager.purgeInactiveGenotypes(semKey);
        }

        /// <summary>
        /// Sends the library inputs and the sensor data at the query points to the debug manager, when it is available
        /// </summary>
        /// <param name="sensorData"></param>
        /// <param name="semKey"></param>
        private void pipeSensorData(LibraryObject sensorData, int semKey)
        {
            // Collect the library inputs as JSON
            var allTimelessData = MasterDataManager.SharedDataManager.getDataFromKeys(sensorData.AllKeysInLibraryObject);

            // Maps each library data key to its MIDI event list or conductor function; other data
            // types are left out.
            var timelessJson = new Newtonsoft.Json.Linq.JObject();
            // The JSON is built even when no debug manager is available, though only the branch
            // below sends it.
            foreach (iTimelessData tdata in allTimelessData)
            {
                if (tdata is MidiTimelessData)
                {
                    timelessJson.Add(tdata.UniqueKey.ToString(), Newtonsoft.Json.Linq.JToken.FromObject((tdata as MidiTimelessData).allMidiEventList));
                }
                else if (tdata is ConductorTimelessData)
                    timelessJson.Add(tdata.UniqueKey.ToString(), Newtonsoft.Json.Linq.JToken.FromObject((tdata as ConductorTimelessData).ConductorFunction));
            }

            // Get the notes at the query points
            if (MasterDebugManager.SharedDebug.IsAvailable)
            {
                // Query points run from tick 0 to the object's total time, using its master tempo
                // map.
                List<double> queryPoints = GenotypeActivator.GetNotesFromSong(0, sensorData.TotalObjectTime, sensorData.MasterTempoMap, 2.0, true);
                
                var libraryData = sensorData.NotesAtPoints(queryPoints, caching: true);
                var activatorData = new List<Dictionary<int, double>>();
                MasterDataManager MDM = MasterDataManager.SharedDataManager;

                PlaybackSettings MP = MasterSettingsManager.SharedSettingsManager.playSettingsForEvolution(semKey);
                // Takes the first entry of the key chosen by the output track's KeyConstraint and
                // finds its index in MusicalKeys.Notes.
                int trackKey = MusicalKeys.Notes.IndexOf(MusicalKeys.Keys[MP.outTrackSettings.KeyConstraint][0]);

                // Builds one dictionary per query point, mapping each library key to the value
                // GenotypeActivator.NoteData gives for that point, the data's network type and the
                // track key.
                for (int i = 0; i < libraryData.Count; i++)
                {
                    var libraryPoint = libraryData[i];
                    Dictionary<int, double> activatorPoint = new Dictionary<int, double>();
                    foreach (var kvp in libraryPoint)
                    {
                        var dataMember = MDM.getDataFromKey(kvp.Key);

                        activatorPoint.Add(kvp.Key, GenotypeActivator.NoteData(
                            queryPoints[i],
                            dataMember.NetworkType,
                            MP,
                            trackKey,
                            kvp.Value));

                    }
                    activatorData.Add(activatorPoint);
                }

                // Sends the query points, the library inputs and the per-point sensor values under
                // three separate names.
                MasterDebugManager.SharedDebug.PipeInformation("queryPoints", Newtonsoft.Json.Linq.JArray.FromObject(queryPoints));
                MasterDebugManager.SharedDebug.PipeInformation("libraryInputs", timelessJson);
                MasterDebugManager.SharedDebug.PipeInformation("pointSensorData", Newtonsoft.Json.Linq.JArray.FromObject(activatorData));
            }
        }

        /// <summary>
        /// Returns false, with a message box, when the library has no pitch or no rhythm inputs or
        /// when initGA throws; on success the population is reset and generation zero is stored and
        /// made current.
        /// </summary>
        public bool doStartEvolution(GenotypeList seedGenotypes = null, InnovationManager evoInnovationManager = null)
        {
            // Starts the sequence for this evolution; the returned object's key is saved in
            // evoInOuts, which initGA reads, so this must come before initGA.
            LibraryObject data = sharedDataManager.startEvolution(semKey);
            //iniitialize the song, cache latest caching, and get library data from sequence
            evoInOuts = data.UniqueKey;

            pipeSensorData(data, semKey);

            //gets the instrument data for the evolution
            String instrumentStr = sharedOutputManager.instrumentForEvolution(semKey);

            // Both counts must be at least 1; a zero count on either side stops the start before
            // the algorithm is built.
            if (data.PitchInputCount < 1 ||
                data.RhythmInputCount < 1)
            {
                System.Windows.Forms.MessageBox.Show("You did not specify any inputs.",
                                "Warning",
                                System.Windows.Forms.MessageBoxButtons.OK,
                                System.Windows.Forms.MessageBoxIcon.Asterisk);
                return false;
            }

            // Any exception from building the algorithm is shown as a settings problem and leaves
            // the previous algorithm, if any, in place.
            try
            {
                initGA();
            }
            catch (Exception )
            {
                System.Windows.Forms.MessageBox.Show("There was a problem initializing this population. Check your settings!",
                                "Error",
                                System.Windows.Forms.MessageBoxButtons.OK,
                                System.Windows.Forms.MessageBoxIcon.Asterisk);
                return false;
            }

            // Seeds may be null; the new population is built by the algorithm from them and the
            // given innovation manager.
            geneticAlgorithm.ResetPopulationAndMutateAdd(seedGenotypes, evoInnovationManager);
            // The old history is dropped so addGenomesToHistory can add the new generation without
            // a duplicate key.
            geneticHistory.Clear();
            addGenomesToHistory();
            // Points the view at the generation just stored.
            currentGenIx = geneticAlgorithm.GenerationNumber;

            // Handlers get this evolution's key.
            if (OnEvolutionRestart != null) OnEvolutionRestart(this.UniqueKey);

            return true;
        }

        GeneticAlgorithm geneticAlgorithm;
        /// <summary>
        /// Reads the input counts from the library collection saved in evoInOuts and the instrument
        /// counts from the evolution settings, then builds a new algorithm; when one already exists
        /// it is passed to the new one's constructor.
        /// </summary>
        protected void initGA()
        {
            //reset genotype counter
            Genotype.resetGenoCounter();

            //pull relevant library header data
            uint pitchInputCount = (uint)MaestroManager.SharedDataManager.getLibraryCollection(evoInOuts).PitchInputCount;
            uint rhythmInputCount = (uint)MaestroManager.SharedDataManager.getLibraryCollection(evoInOuts).RhythmInputCount;

            EvolutionSettings playCon = MasterSettingsManager.SharedSettingsManager.settingsForEvolution(semKey);

            if (geneticAlgorithm==null)
                geneticAlgorithm = new GeneticAlgorithm(
                         memKey,
                         semKey,
                         genotypeListChangeHandler,
                         pitchInputCount,
                         (uint)playCon.PitchInstrumentCount,
                         rhythmInputCount,
                         (uint)playCon.RhythmInstrumentCount,
                         10u, 1u,  //count and bias nodes
                         _mutationConstantsProp
                         );
            else
                geneticAlgorithm = new GeneticAlgorithm(
                         memKey,
                         semKey,
                         genotypeListChangeHandler,
                         pitchInputCount,
                         (uint)playCon.PitchInstrumentCount,
                         rhythmInputCount,
                         (uint)playCon.RhythmInstrumentCount,
                         10u, 1u,  //count and bias nodes
                         geneticAlgorithm,
                         _mutationConstantsProp
                         );

            // Speciation and the sine activation are turned off for every algorithm built here.
            geneticAlgorithm.UseSpeciation = false;
            geneticAlgorithm.UseSineActivationFunction = false;
            geneticAlgorithm.PreBirthFunction = preBirthReviewGenotype;
            geneticAlgorithm.PitchInputCount = pitchInputCount;
            geneticAlgorithm.RhythmInputCount = rhythmInputCount;

            // Must come after the new algorithm exists, since its hold flags are bound to this
            // object's freeze properties.
            bindToEvolutionSettings();
            geneticAlgorithm.configUsed = evoInOuts;

            // Makes the next nextGeneration call run the initial evaluation for the new algorithm.
            firstGen = true;
        }

        public double MutationRate
        {
            get { return (double)GetValue(MutationRateProperty); }
            set { SetValue(MutationRateProperty, value); }
        }

        /// <summary>
        /// Runs only when the value changes and only for a SingleEvolutionManager.
        /// </summary>
        private static void mutationRatePropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            SingleEvolutionManager cm = d as SingleEvolutionManager;

            if (cm != null)
            {
                cm.updateMutationLogic((double)e.NewValue);
            }
        }

        /// <summary>
        /// Bound two-way both to the evolution settings and to the algorithm's hold-pitch flag.
        /// </summary>
        public bool FreezePitch
        {
            get { return (bool)GetValue(FreezePitchProperty); }
            set { SetValue(FreezePitchProperty, value); }
        }

        public bool FreezeRhythm
        {
            get { return (bool)GetValue(FreezeRhythmProperty); }
            set { SetValue(FreezeRhythmProperty, value); }
        }

        /// <summary>
        /// Before the algorithm exists the new rate is neither stored in the constants nor passed
        /// on.
        /// </summary>
        private void updateMutationLogic(double mutRate)
        {
            if (geneticAlgorithm != null)
            {
                _mutationConstantsProp.setNewMutationRate(mutRate);
                geneticAlgorithm.setNewMutationConstants(_mutationConstantsProp);
            }
        }

        /// <summary>
        /// Chains settings HoldPitchEvolution to FreezePitch to the algorithm's HoldPitchEvolution,
        /// does the same for rhythm, and binds MutationRate to the settings' MutationRate, all
        /// two-way.
        /// </summary>
        public void bindToEvolutionSettings()
        {
            //bind FreezePitchEvolution
            Binding boundProp;

            // The bindings use the settings object the manager returns at this call; calling again
            // rebinds to the current one.
            EvolutionSettings evoSettings = MasterSettingsManager.SharedSettingsManager.settingsForEvolution(semKey);

            boundProp = new Binding();
            boundProp.Source = evoSettings;
            boundProp.Path = new PropertyPath("HoldPitchEvolution");
            boundProp.Mode = BindingMode.TwoWay;

            // Any earlier binding on the property is cleared before the new one is set.
            if (BindingOperations.IsDataBound(this, SingleEvolutionManager.FreezePitchProperty))
                BindingOperations.ClearBinding(this, SingleEvolutionManager.FreezePitchProperty);
            BindingOperations.SetBinding(this, SingleEvolutionManager.FreezePitchProperty, boundProp);

            boundProp = new Binding();
            boundProp.Source = this;
            boundProp.Path = new PropertyPath("FreezePitch");
            boundProp.Mode = BindingMode.TwoWay;

            // The algorithm side reads this object's FreezePitch, so a change made in the settings
            // reaches the algorithm through this manager.
            if (BindingOperations.IsDataBound(geneticAlgorithm, GeneticAlgorithm.HoldPitchEvolutionProperty))
                BindingOperations.ClearBinding(geneticAlgorithm, GeneticAlgorithm.HoldPitchEvolutionProperty);
            BindingOperations.SetBinding(geneticAlgorithm, GeneticAlgorithm.HoldPitchEvolutionProperty, boundProp);

            boundProp = new Binding();
            boundProp.Source = evoSettings;
            boundProp.Path = new PropertyPath("HoldRhythmEvolution");
            boundProp.Mode = BindingMode.TwoWay;

            if (BindingOperations.IsDataBound(this, SingleEvolutionManager.FreezeRhythmProperty))
                BindingOperations.ClearBinding(this, SingleEvolutionManager.FreezeRhythmProperty);
            BindingOperations.SetBinding(this, SingleEvolutionManager.FreezeRhythmProperty, boundProp);

            boundProp = new Binding();
            boundProp.Source = this;
            boundProp.Path = new PropertyPath("FreezeRhythm");
            boundProp.Mode = BindingMode.TwoWay;

            if (BindingOperations.IsDataBound(geneticAlgorithm, GeneticAlgorithm.HoldRhythmEvolutionProperty))
                BindingOperations.ClearBinding(geneticAlgorithm, GeneticAlgorithm.HoldRhythmEvolutionProperty);
            BindingOperations.SetBinding(geneticAlgorithm, GeneticAlgorithm.HoldRhythmEvolutionProperty, boundProp);

            // Binding the mutation rate last means any value change from the settings goes through
            // updateMutationLogic to an algorithm that already exists.
            boundProp = new Binding();
            boundProp.Source = evoSettings;
            boundProp.Path = new PropertyPath("MutationRate");
            boundProp.Mode = BindingMode.TwoWay;

            if (BindingOperations.IsDataBound(this, SingleEvolutionManager.MutationRateProperty))
                BindingOperations.ClearBinding(this, SingleEvolutionManager.MutationRateProperty);
            BindingOperations.SetBinding(this, SingleEvolutionManager.MutationRateProperty, boundProp);
        }

        /// <summary>
        /// Passed to the algorithm constructor; it does nothing.
        /// </summary>
        private void genotypeListChangeHandler(object sender, NotifyCollectionChangedEventArgs e)
        {
        }

        /// <summary>
        /// Returns true only if recurrence passes the settings, at least one activated note has
        /// volume above 0, and no non-empty interval list has an average pitch jump below
        /// MinimumPitchVariance.
        /// </summary>
        private bool preBirthReviewGenotype(Genotype genotype, double startTick, double endTick, List<EventIntervalList> evalList, bool caching, out double rating)
        {
            EvolutionSettings evoSettings = sharedSettingsManager.settingsForEvolution(semKey);

            // Stays at double.MinValue when the genotype is rejected for recurrence or when no
            // activated list has intervals.
            rating = double.MinValue;
            if (genotype == null)
                throw new ArgumentNullException("genotype");

            //kill entire genotype if we're not allowing recurrence but the genotype has recurrent connection
            if (!evoSettings.AllowRecurrence)
            {
                // Any one recurrent network rejects the whole genotype.
                foreach (GenotypeNetwork gn in genotype.GenotypeNetworks)
                {
                    Network tempNetwork = new Network(gn);
                    if (tempNetwork.IsRecurrent)
                        return false;
                }
            }

            GenotypeActivator activator = new GenotypeActivator();
            double multiSongLen = MasterEvolutionManager.SharedEvolutionManager.TotalMultiSongLength(this.memKey);
            // Activates the genotype over the given tick range, using the total song length of the
            // owning multi-evolution.
            var trialActivations = activator.Activate(genotype, semKey, multiSongLen, startTick, endTick, evalList, caching);

            // Set when any interval in any list has a volume above 0.
            bool anyNotes = false;

            foreach (EventIntervalList eil in trialActivations)
            {
                if (eil.Intervals.Count > 0)
                {
                    double avgPitchJump = 0;
                    int avgPitchCount = 0;

                    // The average covers jumps between neighbouring intervals; for notes 60, 64
                    // and 62 the jumps are 4 and 2, so the average is 3.
                    IntervalTreeLib.Interval<NoteEvent, double> lastInterval = null;
                    foreach (var x in eil.Intervals)
                    {
                        // Check if note was above note volume range
                        if (x.Data.Volume > 0)
                        {
                            anyNotes = true;
                        }

                        if (lastInterval != null)
                        {
                            avgPitchJump += Math.Abs(x.Data.Note - lastInterval.Data.Note);
                            avgPitchCount++;
                        }

                        lastInterval = x;
                    }

                    // A list with one interval has no jumps and keeps an average of 0.
                    if (avgPitchCount > 0)
                        avgPitchJump = avgPitchJump / avgPitchCount;

                    // Each non-empty list overwrites the rating; with a minimum of 2 and an
                    // average of 5 it is .8 * (5 - 2) / 2 = 1.2, and any average at or below the
                    // minimum gives 0.
                    rating = .8 * Math.Max(0, (avgPitchJump - evoSettings.MinimumPitchVariance) / evoSettings.MinimumPitchVariance);

                    // Returns on the first list below the minimum, so later lists are not checked.
                    if ( avgPitchJump < evoSettings.MinimumPitchVariance )
                    {
                        return false;
                    }
                }
            }

            // Reached only if every non-empty list met the minimum.
            if (anyNotes)
                return true;

            return false;
        }

        #region TimelessData

        /// <summary>
        /// One key per genotype of the current population, in population order.
        /// </summary>
        public List<int> TimelessDataOutputKeys
        {
            get 
            {
                if (CurrentPopulation == null)
                    return null;
                return CurrentPopulation.Select(x => x.TimelessOutputKey).ToList();
            }
        }

        /// <summary>
        /// The null check never returns -1 because CurrentPopulation throws instead of returning
        /// null.
        /// </summary>
        public int FirstTimelessDataOutput
        {
            get
            {
                if (CurrentPopulation == null)
                    return -1;
                // First() throws when the current population is empty.
                return CurrentPopulation.First().TimelessOutputKey;
            }
        }
        #endregion
    }
}
