#define DEBUG

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.ComponentModel;
using System.Linq;
using NEAT.Mutators;
using System.Xml.Linq;
using NEAT.Genetics;
using NEAT.Networks;
using PrinoZa;
using MaestroLibrary.Sequencing;
using System.Collections.Specialized;
using NEAT.MasterManagers;
using System.Xml.Serialization;
using System.Xml;
using NEAT.Enums;
using PrinoZa.Sequencing;
using System.Windows;
using System.Diagnostics;
using MaestroLibrary.MasterManagers;


namespace NEAT.Evolution
{
    public class GeneticAlgorithm : DependencyObject, IXmlSerializable
    {

        #region Setup Stuff

        /// <summary>
        /// This generator is shared by every instance and created once. Its seed is the current
        /// millisecond, 0 to 999.
        /// </summary>
        static Random rnd = null;

        static uint innovationNumber = 1;

        public InnovationManager innovationManager = null;

        public GenotypeList population = null;

        public List<Genotype> NoveltyHistory = new List<Genotype>();

        public List<IMutator> mutatorList = new List<IMutator>();

        private List<SpeciesRep> speciesRepList = null;

        /// <summary>
        /// These static factors are shared by all instances, so the instance setters below change
        /// them globally.
        /// </summary>
        public static double edgeWeightDiffFactor = 0.4;

        public static double nodeDiffFactor = 0.1;

        public int configUsed = 0;

        [Browsable(false)]
        private int semKey;

        [Browsable(false)]
        private int memKey;

        /// <summary>
        /// The maximum number of failures to re-create a network again
        /// before just taking one and continuing on
        /// </summary>
        private int maximumPreBirthFailures = 42;

        /// <summary>
        /// A function to be received from the calling user to help evaluate the pre-creations
        /// of network architectures
        /// </summary>
        public PreBirthReviewFunction PreBirthFunction = null;

        /// <summary>
        /// A method set by the calling user to decide the novelty fitness of an individual,
        /// if being applicable.
        /// </summary>
        public GetNoveltyDelegate NoveltyFunction = null;

        private bool useSpeciation = true;

        private int populationSize = 100;

        private double speciesThreshold = 3.0;

        private double truncationSelectionFactor = 0.3;

        public double nodeActivationMutationProb = 0.2;

        private int generationNumber = 0;

        private int idealSpeciesCount = 8;

        private double deltaThreshhold = 0.5;

        private bool useDynamicThreshold = true;

        private double aSexualReproductionProb = 0.25;

        private double weightMutationProb = 0.8;

        private double coldLinkMutationProb = 0.1;

        private double smallSpeciesAddNodeProb = 0.05;

        private double smallSpeciesAddConProb = 0.03;

        private double largeSpeciesAddNodeProb = 0.05;

        private double largeSpeciesAddConProb = 0.03;

        private double linkMutationPower = 0.1;

        private double linkMutationRate = 0.9;

        private uint _pitchInputCount = 1;

        private uint _rhythmInputCount = 1;

        private uint _pitchOutputCount = 1;

        private uint _rhythmOutputCount = 1;

        public void ClearNoveltyHistory()
        {
            NoveltyHistory.Clear();
        }


        #region Browsable properties

        /// <summary>
        /// Gets or sets if this object's properties should be displayed
        /// in the PropertyGrid
        /// </summary>
        [Browsable(false)]
        public AttributeCollection BrowsableAttributes
        {
            get;
            set;
        }


        /// <summary>
        /// Best fitness found in this generation
        /// </summary>
        private double bestFitness = 0.0;


        /// <summary>
        /// Should activation functions for our nodes support the sigmoid function attribute?
        /// </summary>
        private bool useSigmoidsInOutput = true;

        /// <summary>
        /// Should activation functions for our nodes support the sine function attribute?
        /// </summary>
        private bool useSineActivationFunction = true;

        /// <summary>
        /// Should activation functions for our nodes support the Gaussian function attribute?
        /// </summary>
        private bool useGaussianActivationFunction = true;

        /// <summary>
        /// is called anytime the best fitness is updated 
        /// </summary>
        /// <param name="genotype">most recently, the individual with the best fitness</param>
        private void raiseGABestFitnessEvent(Genotype genotype)
        {

        }


        /// <summary>
        /// creates a new population that can be used as a set of "children"
        /// essentially a dress rehersal for the next population in the loop
        /// </summary>
        /// <param name="population">the population defined... used descriptively</param>
        private void raiseGANewPopulationEvent(GenotypeList population)
        {

        }

        /// <summary>
        /// The probability a mutation would be create a node gene where
        /// there was once an edge/link
        /// </summary>
        public double AddNodeMutation
        {
            get;
            set;
        }

        /// <summary>
        /// The probability a mutation will change a node's activation function
        /// </summary>
        public double NodeActivationFunctionMutator
        {
            get;
            set;
        }

        /// <summary>
        /// The probability a mutation would be to create a link/edge where
        /// there was nothing before
        /// </summary>
        public double AddConnectionMutation
        {
            get;
            set;
        }

        /// <summary>
        /// The probability a mutation influences a ConnectGene's Weight
        /// </summary>
        [Browsable(false)]
        public double ConnectionWeightMutator
        {
            get;
            set;
        }

        /// <summary>
        /// Preserved for legacy load functions
        /// </summary>
        public double WeightMutationProbability
        {
            get;
            set;
        }
        /// <summary>
        /// The power applied to connect gene's weight during a mutation
        /// </summary>
        public double WeightMutationPower
        {
            get;
            set;
        }
        /// <summary>
        /// Undocumented ;)
        /// </summary>
        public double ColdLinkMutationProbability
        {
            get;
            set;
        }

        [Browsable(false)]
        public string TESTPROPERTY
        {
            get;
            set;
        }

        /// <summary>
        /// place holder
        /// </summary>
        [Browsable(false)]
        public string SpaceHolderDontChangePropertiesPastHere
        {
            get;
            set;
        }

        /// <summary>
        /// Whether or not to use additive genotype-species fitness for selecting parents
        /// </summary>
        [Browsable(false)]
        public bool UseSpeciation
        {
            get
            {
                return useSpeciation;
            }
            set
            {
                useSpeciation = value;
            }
        }

        public int PopulationSize
        {
            get
            {
                return populationSize;
            }
            set
            {
                populationSize = value;
            }
        }

        /// <summary>
        /// epsilon
        /// </summary>
        [Browsable(false)]
        public double SpeciesThreshold
        {
            get
            {
                return speciesThreshold;
            }
            set
            {
                speciesThreshold = value;
            }
        }

        /// <summary>
        /// percentage from 1.0 to truncate children selection at
        /// </summary>
        [Browsable(false)]
        public double TruncationSelectionFactor
        {
            get
            {
                return truncationSelectionFactor;
            }
            set
            {
                truncationSelectionFactor = value;
            }
        }

        [Browsable(false)]
        public double NodeActivationMutationProb
        {
            get
            {
                return nodeActivationMutationProb;
            }
            set
            {
                nodeActivationMutationProb = value;
            }
        }
        [Browsable(false)]
        public int GenerationNumber
        {
            get
            {
                return generationNumber;
            }
        }

        [Browsable(false)]
        public int IdealSpeciesCount
        {
            get
            {
                return idealSpeciesCount;
            }
            set
            {
                idealSpeciesCount = value;
            }
        }

        [Browsable(false)]
        public double DeltaThreshhold
        {
            get
            {
                return deltaThreshhold;
            }
            set
            {
                deltaThreshhold = value;
            }
        }

        [Browsable(false)]
        public bool UseDynamicThreshold
        {
            get
            {
                return useDynamicThreshold;
            }
            set
            {
                useDynamicThreshold = value;
            }
        }


        public double ASexualReproductionProb
        {
            get
            {
                return aSexualReproductionProb;
            }
            set
            {
                aSexualReproductionProb = value;
            }
        }


        /// <summary>
        /// The probability a mutation influences a ConnectGene's Weight
        /// </summary>
        [Browsable(false)]
        public double WeightMutationProb
        {
            get
            {
                return weightMutationProb;
            }
            set
            {
                weightMutationProb = value;
            }
        }

        /// <summary>
        /// Probability a new connection will have a weight of 0.0
        /// </summary>
        [Browsable(false)]
        public double ColdLinkMutationProb
        {
            get
            {
                return coldLinkMutationProb;
            }
            set
            {
                coldLinkMutationProb = value;
            }
        }


        [Browsable(false)]
        public double SmallSpeciesAddNodeProb
        {
            get
            {
                return smallSpeciesAddNodeProb;
            }
            set
            {
                smallSpeciesAddNodeProb = value;
            }
        }

        public int EvolutionKey
        {
            get { return semKey; }
            set { semKey = value; }
        }

        public int MEvolutionKey
        {
            get { return memKey; }
            set { memKey = value; }
        }

        [Browsable(false)]
        public double SmallSpeciesAddConProb
        {
            get
            {
                return smallSpeciesAddConProb;
            }
            set
            {
                smallSpeciesAddConProb = value;
            }
        }

        [Browsable(false)]
        public double LargeSpeciesAddNodeProb
        {
            get
            {
                return largeSpeciesAddNodeProb;
            }
            set
            {
                largeSpeciesAddNodeProb = value;
            }
        }
        [Browsable(false)]
        public double LargeSpeciesAddConProb
        {
            get
            {
                return largeSpeciesAddConProb;
            }
            set
            {
                largeSpeciesAddConProb = value;
            }
        }
        [Browsable(false)]
        public double LinkMutationPower
        {
            get { return linkMutationPower; }
            set { linkMutationPower = value; }
        }
        [Browsable(false)]
        public double LinkMutationRate
        {
            get { return linkMutationRate; }
            set { linkMutationRate = value; }
        }

        /// <summary>
        /// Percentage at which discrepencies in ConnectGene weightings, if similar found, will be put against the parent's discrepency amount
        /// </summary>
        [Browsable(false)]
        public double EdgeWeightDiffFactor
        {
            get
            {
                return edgeWeightDiffFactor;
            }
            set
            {
                edgeWeightDiffFactor = value;
            }
        }

        /// <summary>
        /// Percentage at which discrepencies in NodeGene node activation function, if similar found, will be put against the parent's discrepency amount
        /// </summary>
        [Browsable(false)]
        public double NodeDiffFactor
        {
            get
            {
                return nodeDiffFactor;
            }
            set
            {
                nodeDiffFactor = value;
            }
        }

        /// <summary>
        /// The number of allowed inputs into a Pitch Scale Object
        /// </summary>
        [Browsable(false)]
        public uint PitchInputCount
        {
            get
            {
                return _pitchInputCount;
            }
            set
            {
                _pitchInputCount = value;
            }
        }

        /// <summary>
        /// The number of allowed inputs into a Rhythmic Scale Object
        /// </summary>
        [Browsable(false)]
        public uint RhythmInputCount
        {
            get
            {
                return _rhythmInputCount;
            }
            set
            {
                _rhythmInputCount = value;
            }
        }

        /// <summary>
        /// The number of allowed outputs to a Pitch Scale Object
        /// </summary>
        [Browsable(false)]
        public uint PitchOutputCount
        {
            get
            {
                return _pitchOutputCount;
            }
            set
            {
                _pitchOutputCount = value;
            }
        }

        /// <summary>
        /// The number of allowed outputs to a Rhythmic Scale Object
        /// </summary>
        [Browsable(false)]
        public uint RhythmOutputCount
        {
            get
            {
                return _rhythmOutputCount;
            }
            set
            {
                _rhythmOutputCount = value;
            }
        }
        #endregion

        [Browsable(false)]
        public int EvolutionIO
        {
            get { return configUsed; }
        }

        #endregion

        /// <summary>
        /// Terminology:
        /// 
        /// a Genotype is the most well maintained/populated DNA object.
        /// This object's structure is populated with NodeGenes and ConnectGenes.
      /// NodeGenes can contain both HiddenNodeGenes and OrderNodeGenes. A HiddenNodeGene
        /// is designed to extend some attributes that relate to network architecture/
        /// genotype creation while, OrderNodeGenes attributes are primariraly design to create
        /// and work with sensory controller of MusicXYZ data.
        /// A Genotype contains a list of GenomeNetworkObjects which contain
        /// NodeGenes of the aforementioned varieties.
        /// 
        /// NodeGenes have an acitivation function that designated
        /// how a genome node will be activated during a "Forward Stepping" session.
        /// 
        /// A number of ScaleObject like the PitchScaleObject and RhythmicScaleObject
        /// can be set for the number of inputs they will have. Futhermore, the numberOfWorkingNotes can be set
          /// as the amount of OrderNodeGenes being used per Genotype
        /// </summary>
        public GeneticAlgorithm()
        {

        }

        public GeneticAlgorithm(int mKey, int eKey, NotifyCollectionChangedEventHandler genotypeChange,
            MutationConstants mutationConstants)
            : this(mKey, eKey)
        {
            if (rnd == null)
                rnd = new Random(DateTime.Now.Millisecond);

            this.AddNodeMutation = mutationConstants.AddNodeMutation;
            this.AddConnectionMutation = mutationConstants.AddConnectionMutation;
            this.ColdLinkMutationProbability = mutationConstants.ColdLinkMutationProb;
            this.ConnectionWeightMutator = mutationConstants.ConnectionWeightMutator;
            this.NodeActivationFunctionMutator = mutationConstants.NodeActivationFunctionMutator;
            this.WeightMutationPower = mutationConstants.WeightMutationPower;
            this.WeightMutationProbability = mutationConstants.WeightMutationProb;

            mutatorList = new List<IMutator>();

            mutatorList.Add(new AddNodeMutator(this.AddNodeMutation, this.NodeActivationFunctionMutator));
            mutatorList.Add(new AddConnectionMutator(this.AddConnectionMutation));
            mutatorList.Add(new ConnectionMutator(this.WeightMutationProbability, WeightMutationPower, ColdLinkMutationProbability));
            mutatorList.Add(new NodeMutator(this.NodeActivationFunctionMutator));

            innovationManager = new InnovationManager();

            population = new GenotypeList(eKey, genotypeChange);
            speciesRepList = new List<SpeciesRep>();
        }

        public void setNewMutationConstants(MutationConstants mutationConstants)
        {
            this.AddNodeMutation = mutationConstants.AddNodeMutation;
            this.AddConnectionMutation = mutationConstants.AddConnectionMutation;
            this.ColdLinkMutationProbability = mutationConstants.ColdLinkMutationProb;
            this.ConnectionWeightMutator = mutationConstants.ConnectionWeightMutator;
            this.NodeActivationFunctionMutator = mutationConstants.NodeActivationFunctionMutator;
            this.WeightMutationPower = mutationConstants.WeightMutationPower;
            this.WeightMutationProbability = mutationConstants.WeightMutationProb;

            ResetMutatorProbabilities();
        }

        public void ResetMutatorProbabilities()
        {
            //Always use the constructor values in case this is a loaded GeneticAlgorithm
            if (mutatorList.Count > 0)
            {
                // First throws if a mutator of this type is absent. This path assumes all four
                // mutator types are present.
                var addNodeMutator = mutatorList.First(x => x is AddNodeMutator) as AddNodeMutator;
                addNodeMutator.MutationRate = this.AddNodeMutation;
                addNodeMutator.ActivationFunctionMutationRate = this.NodeActivationFunctionMutator;

                var addConnectionMutator = mutatorList.First(x => x is AddConnectionMutator) as AddConnectionMutator;
                addConnectionMutator.MutationRate = this.AddConnectionMutation;

                var connectionMutator = mutatorList.First(x => x is ConnectionMutator) as ConnectionMutator;
                connectionMutator.MutationRate = this.WeightMutationProbability;
                connectionMutator.MutationPower = this.WeightMutationPower;
                connectionMutator.ColdLinkMutation = this.ColdLinkMutationProbability;

                var nodeMutator = mutatorList.First(x => x is NodeMutator) as NodeMutator;
                nodeMutator.MutationRate = this.NodeActivationFunctionMutator;
            }
            else
            {
                // An empty list is rebuilt with the same four mutators and order used by the
                // constructors.
                mutatorList = new List<IMutator>();
                mutatorList.Add(new AddNodeMutator(this.AddNodeMutation, this.NodeActivationFunctionMutator));
                mutatorList.Add(new AddConnectionMutator(this.AddConnectionMutation));
                mutatorList.Add(new ConnectionMutator(this.WeightMutationProbability, WeightMutationPower, ColdLinkMutationProbability));
                mutatorList.Add(new NodeMutator(this.NodeActivationFunctionMutator));
            }
        }


        public GeneticAlgorithm(int mKey, int eKey, NotifyCollectionChangedEventHandler genotypeChange,
            uint pitchNumOfInputs, uint pitchNumOfOutputs, uint rhythmNumOfInputs, uint rhythmNumOfOutputs,
            uint sizeOfPopulation, uint idealNumberOfSpecies, MutationConstants mutationConstants)
            : this(mKey, eKey)
        {
            this.PitchInputCount = pitchNumOfInputs;
            this.RhythmInputCount = rhythmNumOfInputs;
            this.PitchOutputCount = pitchNumOfOutputs;
            this.RhythmOutputCount = rhythmNumOfOutputs;
            this.populationSize = (int)sizeOfPopulation;
            this.idealSpeciesCount = (int)idealNumberOfSpecies;

            if (rnd == null)
                rnd = new Random(DateTime.Now.Millisecond);

            this.AddNodeMutation = mutationConstants.AddNodeMutation;
            this.AddConnectionMutation = mutationConstants.AddConnectionMutation;
            this.ColdLinkMutationProbability = mutationConstants.ColdLinkMutationProb;
            this.ConnectionWeightMutator = mutationConstants.ConnectionWeightMutator;
            this.NodeActivationFunctionMutator = mutationConstants.NodeActivationFunctionMutator;
            this.WeightMutationPower = mutationConstants.WeightMutationPower;
            this.WeightMutationProbability = mutationConstants.WeightMutationProb;
            
            mutatorList = new List<IMutator>();

            mutatorList.Add(new AddNodeMutator(this.AddNodeMutation, this.NodeActivationFunctionMutator));
            mutatorList.Add(new AddConnectionMutator(this.AddConnectionMutation));
            mutatorList.Add(new ConnectionMutator(this.WeightMutationProbability, WeightMutationPower, ColdLinkMutationProbability));
            mutatorList.Add(new NodeMutator(this.NodeActivationFunctionMutator));

            innovationManager = new InnovationManager();

            population = new GenotypeList(eKey, genotypeChange);
            speciesRepList = new List<SpeciesRep>();

        }


        public GeneticAlgorithm(int mKey, int eKey, NotifyCollectionChangedEventHandler genotypeChange,
            uint pitchNumOfInputs, uint pitchNumOfOutputs, uint rhythmNumOfInputs, uint rhythmNumOfOutputs,
            uint sizeOfPopulation, uint idealNumberOfSpecies, GeneticAlgorithm oldObject, MutationConstants mutationConstants)
            : this(mKey, eKey)
        {
            
            this.PitchInputCount = pitchNumOfInputs;
            this.RhythmInputCount = rhythmNumOfInputs;
            this.PitchOutputCount = pitchNumOfOutputs;
            this.RhythmOutputCount = rhythmNumOfOutputs;
            this.populationSize = (int)sizeOfPopulation;
            this.idealSpeciesCount = (int)idealNumberOfSpecies;

            if (rnd == null)
                rnd = new Random(DateTime.Now.Millisecond);

            this.AddNodeMutation = mutationConstants.AddNodeMutation;
            this.AddConnectionMutation = mutationConstants.AddConnectionMutation;
            this.ColdLinkMutationProbability = mutationConstants.ColdLinkMutationProb;
            this.ConnectionWeightMutator = mutationConstants.ConnectionWeightMutator;
            this.NodeActivationFunctionMutator = mutationConstants.NodeActivationFunctionMutator;
            this.WeightMutationPower = mutationConstants.WeightMutationPower;
            this.WeightMutationProbability = mutationConstants.WeightMutationProb;

            // old constants
            this.aSexualReproductionProb = oldObject.aSexualReproductionProb;
            // These values are copied after the constructor arguments, so oldObject's input
            // counts, PopulationSize and IdealSpeciesCount overwrite the ones passed in.
            this.ColdLinkMutationProb = oldObject.ColdLinkMutationProb;
            this.DeltaThreshhold = oldObject.DeltaThreshhold;
            this.EdgeWeightDiffFactor = oldObject.EdgeWeightDiffFactor;
  
            this.IdealSpeciesCount = oldObject.IdealSpeciesCount;

            this.PitchInputCount = oldObject.PitchInputCount;
            this.RhythmInputCount = oldObject.RhythmInputCount;

            this.LinkMutationPower = oldObject.LinkMutationPower;
            this.linkMutationRate = oldObject.LinkMutationRate;
        
            this.NodeActivationMutationProb = oldObject.NodeActivationMutationProb;
            this.NodeDiffFactor = oldObject.NodeDiffFactor;

            this.PopulationSize = oldObject.PopulationSize;

            this.SpeciesThreshold = oldObject.SpeciesThreshold;

            this.TruncationSelectionFactor = oldObject.TruncationSelectionFactor;

            this.UseDynamicThreshold = oldObject.UseDynamicThreshold;
            this.UseGaussianActivationFunction = oldObject.UseGaussianActivationFunction;
            this.UseSineActivationFunction = oldObject.UseSineActivationFunction;
            this.UseSpeciation = oldObject.UseSpeciation;

            this.WeightMutationProb = oldObject.WeightMutationProb;

            this.HoldPitchEvolution = oldObject.HoldPitchEvolution;
            this.HoldRhythmEvolution = oldObject.HoldRhythmEvolution;


            mutatorList = new List<IMutator>();

            mutatorList.Add(new AddNodeMutator(this.AddNodeMutation, this.NodeActivationFunctionMutator));
            mutatorList.Add(new AddConnectionMutator(this.AddConnectionMutation));
            mutatorList.Add(new ConnectionMutator(this.WeightMutationProbability, WeightMutationPower, ColdLinkMutationProbability));
            mutatorList.Add(new NodeMutator(this.NodeActivationFunctionMutator));

            innovationManager = new InnovationManager();

            population = new GenotypeList(eKey, genotypeChange);
            speciesRepList = new List<SpeciesRep>();

        }


        private GeneticAlgorithm(int mKey, int eKey)
        {
            this.EvolutionKey = eKey;
            this.memKey = mKey;
        }

        public void MutateConnectionEnableToggle(Genotype genotype)
        {

        }

        /// <summary>
        /// Best fitness found so far
        /// </summary>
        [Browsable(false)]
        public double BestFitness
        {
            get
            {
                return bestFitness;
            }
        }




        /// <summary>
        /// Current collection of genotypes 
        /// </summary>
        [Browsable(false)]
        public GenotypeList CurrentPopulation
        {
            get
            {
                return this.population;
            }
        }



        /// <summary>
        /// Number of species in a given generation
        /// </summary>
        [Browsable(false)]
        public int SpeciesCount
        {
            get
            {
                return this.speciesRepList.Count;
            }
        }



        /// <summary>
        /// Collection size of genotypes.... typeically used between loops
        /// </summary>
        [Browsable(false)]
        public int PopulationArrayLength
        {
            get
            {
                return this.population.Count;
            }
        }



        private bool replistContains(List<SpeciesRep> sRepList, int genoID)
        {
            return sRepList.Count(x => x.Genotype.GenotypeID == genoID) > 0;
        }


        private bool replistContains(List<SpeciesRep> sRepList, Genotype genotype)
        {
            return sRepList.Count(x => x.Genotype == genotype) > 0;
        }



        /// <summary>
        /// used to add species objects with a given genotype
        /// </summary>
        /// <param name="genotype">the genotype used to represent the new ... species</param>
        public void AddSpeciesRep(List<SpeciesRep> sRepList, Genotype genotype)
        {
            dbPrint(genotype.GenotypeID + " has been added to species list.. ");
            SpeciesRep sp = new SpeciesRep(genotype);

            // A duplicate is detected by ID or by reference. The genotype is pointed at the new
            // rep even when that rep is not added to the list.
            if (!replistContains(sRepList, genotype.GenotypeID) && !replistContains(sRepList, genotype))
                sRepList.Add(sp);

            genotype.SpeciesRep = sp;
        }


        public void dbPrint(string str)
        {
            Debug.WriteLine(str);
        }

        /// <summary>
        /// used to intialize the first population of genotypes
        /// </summary>
        /// <param name="initGeno">List of Genotypes used to initaliaze the first population of genotypes if applicable</param>
        public void InitPopulation(GenotypeList initGeno)
        {
            this.bestFitness = double.MinValue;

            dbPrint("Create new population");

            if (initGeno == null)
            {
                //create initPopulation randomly
                createAPopulationAndMutateAdd(true);

            }

            else createAPopulationFromGenoList(initGeno);

            // The order matters here. Species must exist before quotas are computed, and quotas
            // need evaluated fitness.
            speciatePopulation(this.speciesRepList, this.population);
            evaluatePopulation(this.population);
            getNumberOfChildrenPerSpecies(this.speciesRepList, this.population);

            this.generationNumber = 0;

            // This clears the log that logThisGeneration appends to. File.Delete does not throw
            // when the file is missing.
            System.IO.File.Delete("rcomplex.txt");
        }

        /// <summary>
        /// Resets the population but does not discard the evolution manager
        /// </summary>
        private void ResetPopulation()
        {
            this.bestFitness = double.MinValue;

            dbPrint("Create new population");

            //create initPopulation randomly
            createAPopulationAndMutateAdd(true);
        }

        /// <summary>
        /// Get the most recently added node type mutatorList
        /// </summary>
        /// <returns>Returns AddNodeMutator if one is available. If one is not available - a 0.0 probability is returned</returns>
        public AddNodeMutator getAddNodeMutator()
        {
            foreach (var mutator in this.mutatorList)
            {
                if (mutator is AddNodeMutator)
                {
                    return (AddNodeMutator)mutator;
                }
            }

            // The fallback mutator has a rate of 0.0 and is not added to mutatorList.
            return new AddNodeMutator(0.0);
        }


        /// <summary>
        /// /// Resets the population but does not discard the evolution manager
        /// </summary>
        /// initGeno Used to create a seeded population that mayy or may not be linked to a specific innovation manager's current state
        public void ResetPopulationAndMutateAdd(GenotypeList initGeno, InnovationManager im)
        {
            this.bestFitness = double.MinValue;

            dbPrint("Create new population");

            if (initGeno == null)
            {
                //create initPopulation randomly
                createAPopulationAndMutateAdd(true);

            }
            else
            {
                // The caller's innovation manager is cloned so that seeding does not advance the
                // caller's innovation ids.
                this.innovationManager = im.Clone();
                createAPopulationFromGenoList(initGeno);
            }

        }


        public void useSigmoidsForOutput(bool shouldWeUse)
        {
            this.useSigmoidsInOutput = shouldWeUse;
        }




        /// <summary>
        /// Evalutes populations contained in individual species and
        /// adds fitness based on average fitness of the species to their own individual fitness.
        /// Additionally, calculates the number of progenitors per species. 
        /// Only use this method for the initial run. SpawnNextGeneration() being the next iteration
        /// </summary>
        public void RunInitialEvaluation()
        {
            RunInitialEvaluation(this.speciesRepList, this.population);
        }

        /// <summary>
        /// Evalutes populations contained in individual species and
        /// adds fitness based on average fitness of the species to their own individual fitness.
        /// Additionally, calculates the number of progenitors per species. 
        /// Only use this method for the initial run. SpawnNextGeneration() being the next iteration
        /// </summary>
        private void RunInitialEvaluation(List<SpeciesRep> sRepList, GenotypeList genoPop)
        {
            speciatePopulation(sRepList, genoPop);
            evaluatePopulation(genoPop);
            getNumberOfChildrenPerSpecies(sRepList, genoPop);

            this.generationNumber = 0;

            System.IO.File.Delete("rcomplex.txt");
        }

        /// <summary>
        /// Gets the innovation manager.
        /// </summary>
        /// <value>The innovation manager.</value>
        [Browsable(false)]
        public InnovationManager IManager
        {
            get
            {
                return innovationManager;
            }
        }

        private List<EventIntervalList> getEvaluationInputs(double startTime, double endTime)
        {
            // Pitch notes come first and rhythm notes are appended after them in the returned
            // list.
            var sensor = MaestroLibrary.MasterManagers.MaestroManager.SharedDataManager.sensorsForEvolution(this.EvolutionKey);

            List<EventIntervalList> _notesShouldBeInside = 
                sensor.NotesToDisplay(GenotypeNetworkType.Pitch, startTime, endTime, 
                new LibraryFilter());

            _notesShouldBeInside.AddRange(sensor.NotesToDisplay(GenotypeNetworkType.Rhythm, startTime, endTime,
               new LibraryFilter()));

            return _notesShouldBeInside;
        }

       
        private void createAPopulationAndMutateAdd( bool caching)
        {
            this.population.Clear();

            var speciesList = new List<SpeciesRep>();

            // Innovation ids restart at 10000 for every freshly generated population.
            innovationManager.SetInnovationId(10000);


            double totalAvailableLength = MasterEvolutionManager.SharedEvolutionManager.TotalMultiSongLength(memKey);
            double startLength = 0;
            // The screening window covers 10% of the total song length, with a floor of 32. For
            // example, a length of 500 gives 50, and a length of 100 gives 32.
            double duration = Math.Max(32, totalAvailableLength * .1);

            var _notesShouldBeInside = getEvaluationInputs(startLength, duration);


            bool failedPrebirthTooManyTimes = false;
            for (int i = 0; i < this.populationSize; i++)
            {
                bool placed = false;
                int fails = 0;

                Genotype failedGenotype = null;
                double highestPreBirthValue = double.MinValue;

                while (placed == false)
                {
                    Genotype newGenotype = new Genotype(this.memKey, this.semKey);

                    newGenotype.SetupInitialNetwork(newGenotype, this.innovationManager);

                    foreach (var network in newGenotype.GenotypeNetworks)
                    {
                        foreach (var node in network.NodesList)
                        {
                            // When useSigmoidsInOutput is set, output nodes are fixed to Sigmoid.
                            // All other nodes get a random activation type.
                            if (this.useSigmoidsInOutput && node.NodeType == NetworkNodeType.Output)
                            {
                                node.ActivationType = NodeActivationType.Sigmoid;
                            }
                            else
                            {
                                node.ActivationType = this.getRandomActivationType();
                            }
                        }
                    }

                    double theFitness = 0.0f;
                    
                    
                    
                    // Every candidate is screened by PreBirthFunction. Once fails reaches
                    // maximumPreBirthFailures, the first operand short-circuits, so the function
                    // is not called and theFitness stays 0. If PreBirthFunction is null, nothing
                    // passes until the failure limit is reached.
                    if (fails >= this.maximumPreBirthFailures
                        || this.PreBirthFunction != null && this.PreBirthFunction(newGenotype, startLength,
                            duration, _notesShouldBeInside, caching,out theFitness))
                    {
                        // This forces a structural mutation through an AddNodeMutator built with
                        // (100, 100), so a passing candidate is screened again after gaining
                        // structure. Both hold flags are false, so both networks may change.
                        newGenotype.Mutate(innovationManager, new AddNodeMutator(100, 100), new bool[2] { false, false }, true);

                        // The mutated candidate must pass the screen a second time. Inside this
                        // branch the first call has already shown that PreBirthFunction is
                        // non-null, unless the failure limit was the reason for entering.
                        if (fails >= this.maximumPreBirthFailures
                            || this.PreBirthFunction(newGenotype, startLength,
                                    duration, _notesShouldBeInside, caching,out theFitness))
                        {
                            if (theFitness >= highestPreBirthValue)
                            {
                                failedGenotype = newGenotype;
                                highestPreBirthValue = theFitness;
                            }

                            // After the failure limit, this takes the best-scoring candidate seen
                            // so far instead of the current one, so the population always fills.
                            if (fails >= this.maximumPreBirthFailures)
                                newGenotype = failedGenotype;


                            bool hasHiddenNodeInNetworkA = false;
                            bool hasHiddenNodeInNetworkB = false;

                            var networkA = newGenotype.GenotypeNetworks[0];
                            var networkB = newGenotype.GenotypeNetworks[1];

                            var networkAGenerator = new Network(networkA);

                            // A recurrent network discards this candidate and restarts the while
                            // loop. Because continue jumps past fails++, such a pass does not
                            // count toward the failure limit.
                            if (networkAGenerator.IsRecurrent)
                                continue; //loops not allowed in initial creation

                            var networkBGenerator = new Network(networkB);

                            if (networkBGenerator.IsRecurrent)
                                continue; //loops not allowed in initial creation

                            foreach (var node in networkA.NodesList)
                            {
                                if (node.NodeType == NetworkNodeType.Hidden)
                                {
                                    hasHiddenNodeInNetworkA = true;
                                }
                            }

                            foreach (var node in networkB.NodesList)
                            {
                                if (node.NodeType == NetworkNodeType.Hidden)
                                {
                                    hasHiddenNodeInNetworkB = true;
                                }
                            }

                            

                            // Both the pitch and rhythm networks must contain a hidden node to be
                            // accepted. Once the failure limit is reached, this requirement is
                            // waived.
                            if ((!hasHiddenNodeInNetworkA || !hasHiddenNodeInNetworkB) && fails < this.maximumPreBirthFailures)
                            {
                                placed = false;
                            }
                            else
                            {
                                this.population.Add(newGenotype);
                                placed = true;
                            }
                            
                        }
                    }


                    // This tracks the highest-scoring candidate across retries. Ties go to the
                    // later candidate because the comparison is >=.
                    if (theFitness >= highestPreBirthValue)
                    {
                        failedGenotype = newGenotype;
                        highestPreBirthValue = theFitness;
                    }

                    if (fails >= this.maximumPreBirthFailures)
                    {
                        failedPrebirthTooManyTimes = true;
                    }

                    fails++;
                }
            }


            if (failedPrebirthTooManyTimes)
                failedPreBirthInPopulation();

            // The species list is replaced with an empty list here. Speciation afterwards seeds it
            // again from the new population.
            this.speciesRepList = speciesList;
        }

        private void failedPreBirthInPopulation()
        {

        }


        /// <summary>
        /// Used to initialize a population from a population. 
        /// </summary>
        /// <param name="initPop">Genotype list that is used to create the intial population</param>
        private void createAPopulationFromGenoList(GenotypeList initPop)
        {
            var speciesList = new List<SpeciesRep>();
            // Evaluation and speciation run on a clone, so the caller's list is never changed. The
            // clone is copied in afterwards because population is a GenotypeList tied to the
            // change handler.
            var immutablePopulation = initPop.Clone(this.memKey, this.semKey, true);
            RunInitialEvaluation(speciesList, immutablePopulation);

            this.population.Clear();
            foreach (var geno in immutablePopulation)
                this.population.Add(geno);

            this.speciesRepList = speciesList;
        }

        public void NextGeneration()
        {
            NextGeneration(this.speciesRepList, this.population);
        }

        /// <summary>
        /// This method generates the next generation of populations based 
        /// on measured fitness of populations and speciation.
        /// </summary>
        private void NextGeneration(List<SpeciesRep> sRepList, GenotypeList genoPop)
        {
            executeGeneration(sRepList, genoPop);
        }






        public void NextGenerationSteady()
        {
            // Every species needs at least one individual as its representative, so a species list
            // longer than the population is rejected.
            if (this.population.Count < this.speciesRepList.Count)
                throw new ApplicationException("Species list is larger than population list.");

            /** kill off old species prior to evaluation
             * **/
            dbPrint(" Let's kill of some of dead species ");
            List<SpeciesRep> killSpecies = new List<SpeciesRep>();
            // Species whose quota fell to exactly 0 are removed. Re-speciating and recounting
            // quotas happens only when something was removed.
            foreach (var item in this.speciesRepList) if (item.NumberToReproduce == 0.0) killSpecies.Add(item);

            foreach (var item in killSpecies)
            {
                this.speciesRepList.Remove(item);
                dbPrint("Species represented by " + item.Genotype.GenotypeID + " has been killed!");
            }


            /** Evaluate population with additive fitness of species individuals as well as
             *  number of species progeny **/
            if (killSpecies.Count > 0)
            {
                evaluatePopulation(this.population);
                speciatePopulation(this.speciesRepList, this.population);
                getNumberOfChildrenPerSpecies(this.speciesRepList, this.population);
            }

            else
            {
                evaluatePopulation(this.population);
            }


            //delete 1 least fit of the Population
            Genotype lgenotype = null;

            foreach (var item in this.population)
            {
                // Exactly one least-fit individual is removed. Ties keep the earliest one found,
                // because the comparison is strict.
                if (lgenotype == null || lgenotype.Fitness > item.Fitness)
                {
                    lgenotype = item;
                }
            }

            if (lgenotype != null)
            {
                this.population.Remove(lgenotype);
            }




            /** create new set of population **/
            List<Genotype> newGenotypes = createChildren(speciesRepList, true);


            Random ran = new Random();
            // The upper bound of Random.Next is exclusive, so the index falls in 0..Count-2. With
            // a single child, Next(0, 0) returns 0.
            this.population.Add(newGenotypes[ran.Next(0, newGenotypes.Count - 1)]);

            /** Again evaluate population with additive fitness of species individuals 
             * as well as number of species progeny **/
            evaluatePopulation(this.population);

            /** Again speciate.. this will include all old species plus possibly the new ones 
              * and create graphneated like a sunflower.. ;) **/
            speciatePopulation(this.speciesRepList, this.population);

            getNumberOfChildrenPerSpecies(this.speciesRepList, this.population);

            this.raiseGANewPopulationEvent(this.population);

            if (this.useDynamicThreshold)
            {
                adjustSpeciationThreshold();
            }

            this.generationNumber++;
            dbPrint("*** END GENERATION *** ");
            dbPrint("new guy: " + newGenotypes[0].GenotypeID);


        }



        private void executeGeneration(List<SpeciesRep> sRepList, GenotypeList genoPop)
        {
            // Species representatives must be at least as many as individuals allow. The same
            // guard appears in every generation method.
            if (genoPop.Count < sRepList.Count)
                throw new ApplicationException("Species list is larger than population list.");

            /** kill off old species prior to evaluation
             * **/
            dbPrint("*** BEGIN GENERATION *** ");
            dbPrint(" Let's kill of some of dead species ");
            List<SpeciesRep> killSpecies = new List<SpeciesRep>();
            foreach (var item in sRepList) if (item.NumberToReproduce == 0.0) killSpecies.Add(item);

            foreach (var item in killSpecies)
            {
                sRepList.Remove(item);
                dbPrint("Species represented by " + item.Genotype.GenotypeID + " has been killed!");
            }


            /** Evaluate population with additive fitness of species individuals as well as
             *  number of species progeny **/
            if (killSpecies.Count > 0)
            {
                evaluatePopulation(genoPop);
                speciatePopulation(sRepList, genoPop);
                getNumberOfChildrenPerSpecies(sRepList, genoPop);
            }

            else
            {
                evaluatePopulation(genoPop);
            }


            /** create new set of population **/
            List<Genotype> newGenotypes = createChildren(sRepList, true);





            //create new population from species sample
            genoPop.Clear();
            foreach (var item in newGenotypes)
            {
                genoPop.Add(item);
            }


            /** Again evaluate population with additive fitness of species individuals 
             * as well as number of species progeny **/
            evaluatePopulation(genoPop);

            /** Again speciate.. this will include all old species plus possibly the new ones 
              * and create graphneated like a sunflower.. ;) **/
            speciatePopulation(sRepList, genoPop);

            getNumberOfChildrenPerSpecies(sRepList, genoPop);
            raiseGANewPopulationEvent(genoPop);

            if (this.useDynamicThreshold)
            {
                adjustSpeciationThreshold();
            }

            this.generationNumber++;
            dbPrint("*** END GENERATION *** ");


        }


        private void adjustSpeciationThreshold()
        {
            // The threshold moves only after generation 1. More species than ideal raises it to
            // merge species, and fewer lowers it. For example, with 3.0, delta 0.5 and 10 species
            // against an ideal of 8, the threshold becomes 3.5.
            if (generationNumber > 1)
                if (this.speciesRepList.Count > this.idealSpeciesCount)
                {
                    this.speciesThreshold += this.deltaThreshhold;
                }

                else
                {
                    this.speciesThreshold -= this.deltaThreshhold;
                }

            // The threshold never drops below 0.5, whatever the species count.
            if (this.speciesThreshold < .5)
                speciesThreshold = 0.5;
        }


        public void incrementGenerationCount()
        {
            generationNumber++;
        }



        public void SpawnNextGeneration()
        {
            SpawnNextGeneration(this.speciesRepList, this.population);
        }

        private void SpawnNextGeneration(List<SpeciesRep> sRepList, GenotypeList genoPop)
        {

            if (genoPop.Count < sRepList.Count)
                throw new ApplicationException("Species list is larger than population list.");

            /** kill off old species prior to evaluation
             * **/
            List<SpeciesRep> killSpecies = new List<SpeciesRep>();
            foreach (var item in sRepList) if (item.NumberToReproduce == 0.0) killSpecies.Add(item);

            foreach (var item in killSpecies)
            {
                sRepList.Remove(item);
            }


            // fix... if species get killed off.. then kinda don;t rock
            if (killSpecies.Count > 0)
            {
                evaluatePopulation(genoPop);
                speciatePopulation(sRepList, genoPop);
                getNumberOfChildrenPerSpecies(sRepList, genoPop);
            }

            else
            {
                evaluatePopulation(genoPop);
            }


            /** create new set of population **/
            List<Genotype> newGenotypes = createChildren(sRepList, true);

            // The first species' champion is used only as the reference for the hold consistency
            // check below. It does not affect breeding.
            Genotype first = sRepList[0].GetSpeciesChamp();


            for (int i = 0; i < newGenotypes.Count; i ++)
            {
                // This only logs. Children whose held network differs from the champion's are
                // still kept.
                if (HoldPitchEvolution && !isNetworkEqual(GenotypeNetworkType.Pitch, first, newGenotypes[i]))
                    Console.WriteLine("Inequal Pitch Copied genomes on hold pitch evolution");
                else if (HoldRhythmEvolution && !isNetworkEqual(GenotypeNetworkType.Rhythm, first, newGenotypes[i]))
                    Console.WriteLine("Inequal Rhythm Copied genomes on hold rhythm evolution");
            }
            //create new population from species sample
            genoPop.Clear();
            foreach (var item in newGenotypes)
            {
                genoPop.Add(item);
            }
        }

        private bool isNetworkEqual(GenotypeNetworkType genotypeNetworkType, Genotype genotype, Genotype genotype_2)
        {
            // Each genotype must contain a network of the requested type, or First throws.
            GenotypeNetwork n1 = genotype.GenotypeNetworks.Where(x => x.Type == genotypeNetworkType).First(),
                    n2 = genotype_2.GenotypeNetworks.Where(x => x.Type == genotypeNetworkType).First();


            // This is a one-way check: every gene of n1 must appear in n2, but extra genes in n2
            // are not detected. Weights are compared with exact double equality.
            foreach (NodeGene gene in n1.NodesList)
            {
                if (!n2.NodesList.Any(x => x.ActivationType == gene.ActivationType && x.ID == gene.ID &&
                    x.NodeType == gene.NodeType && x.TimelessID == gene.TimelessID))
                    return false;
            }

            foreach (ConnectGene connectGene in n1.ConnectList)
            {
                if (!n2.ConnectList.Any(x => x.InNode.ID == connectGene.InNode.ID &&
                    x.OutNode.ID == connectGene.OutNode.ID && x.Weight == connectGene.Weight && x.InnovID == connectGene.InnovID))
                    return false;
            }

            return true;
        }

        /// <summary>
        /// This should be used for the initial run before SpawnNextGeneration
        /// </summary>
        public void SpeciatePopulation()
        {
            speciatePopulation(speciesRepList, population);
            getNumberOfChildrenPerSpecies(speciesRepList, population);
            raiseGANewPopulationEvent(population);

            // This repeats the adjustSpeciationThreshold rule inline, including the 0.5 floor. The
            // caller advances the generation counter (SingleEvolutionManager.nextGeneration).
            if (useDynamicThreshold && generationNumber > 1)
            {
                if (speciesRepList.Count > idealSpeciesCount)
                {
                    speciesThreshold += deltaThreshhold;
                }
                else
                {
                    speciesThreshold -= deltaThreshhold;
                }

                if (speciesThreshold < .5)
                    speciesThreshold = .5;

            }

        }

        /// <summary>
        /// This method is for debugging and can be removed or ignored.
        /// </summary>
        private void logThisGeneration()
        {
            StreamWriter sw;

            sw = File.AppendText("rcomplex.txt");

            sw.WriteLine("Generation " + generationNumber);
            sw.WriteLine("====================");

            foreach (var s in speciesRepList)
            {
                var best = s.GetSpeciesChamp();

                string log = " Species %0 (s4ize=%1, best_fitness=%2, best_id=%best_id av_fitness=%3, best_size=%5,avg_size=%6, next_gen_size=%7, genotypeID=%8 ) ";
                log = log.Replace("%0", s.SpeciesID.ToString());
                log = log.Replace("%1", s.IndividualList.Count.ToString());

                if (best != null)
                {
                    log = log.Replace("%2", best.Fitness.ToString());
                    log = log.Replace("%best_id", best.GenotypeID.ToString());
                }
                else
                {
                    log = log.Replace("%2", "n/a");
                    log = log.Replace("%5", "n/a");
                    log = log.Replace("%best_id", "n/a");
                }

                log = log.Replace("%3", s.GetAverageFitness().ToString());
                log = log.Replace("%6", s.GetAverageSize().ToString());
                log = log.Replace("%7", s.NumberToReproduce.ToString());
                log = log.Replace("%8", s.Genotype.GenotypeID.ToString());


                sw.WriteLine(log);
            }


            sw.WriteLine("====================");
            sw.Close();
        }

        /// <summary>
        /// Go through a population's individuals and evaluates with additive fitness of individual's species
        /// </summary>
        private void evaluatePopulation(GenotypeList genoPop)
        {
            foreach (var genotype in genoPop)
            {
                // This method does not compute fitness. It copies the genotype's externally set
                // Fitness onto each of its networks.
                Console.WriteLine("Warning: Make sure Genotype fitness is set outside of the genetic algorithm");
                foreach (var network in genotype.GenotypeNetworks)
                {
                    network.Fitness = genotype.Fitness;
                }

            }
        }

        private void evaluateNovelty()
        {
            // Novelty scoring needs NoveltyFunction to be set. The score then overwrites each
            // genotype's Fitness.
            if (this.NoveltyFunction == null)
                throw new Exception("Novelty function must be defined.");

            foreach (Genotype genotype in this.population)
            {
                genotype.Fitness = this.NoveltyFunction(genotype);
            }
        }

        /// <summary>
        /// Gets the most compatible species for a particular genotype. Used to determine if individual is able to stay within
        /// the species genetically or if they need their own species.
        /// </summary>
        /// <param name="genotype">tALENTED guy in question</param>
        /// <param name="considerThreshold">restrict to threshold (true) or no (false)</param>
        /// <returns>the most compatible species (null if none were found)</returns>
        private SpeciesRep getMostCompatibleSpecies(List<SpeciesRep> sRepList, Genotype genotype, bool considerThreshold)
        {

            double smallestPitchCompatibilityScore = double.MaxValue,
                smallestRhythmCompatibilityScore = double.MaxValue;

            SpeciesRep mostCompatible = null;
            double pitchCompatibility, rhythmCompatibility;

            foreach (var species in sRepList)
            {
                //dont' look at yourself
                if (species.Genotype == genotype)
                {
                    continue;
                }

                pitchCompatibility = genotype.GenotypeNetworks[0].GetCompatibility(species.Genotype.GenotypeNetworks[0]);
                rhythmCompatibility = genotype.GenotypeNetworks[1].GetCompatibility(species.Genotype.GenotypeNetworks[1]);

                // With considerThreshold true, a species replaces the current pick only if it is
                // closer on both networks. With false, every species replaces it, so the last one
                // in the list is returned.
                if ((considerThreshold && pitchCompatibility < smallestPitchCompatibilityScore) || !considerThreshold)
                {
                    if ((considerThreshold && rhythmCompatibility < smallestRhythmCompatibilityScore) || !considerThreshold)
                    {

                        smallestRhythmCompatibilityScore = rhythmCompatibility;
                        smallestPitchCompatibilityScore = pitchCompatibility;
                        mostCompatible = species;
                    }
                }
            }

            return mostCompatible;
        }


        /// <summary>
        /// Puts the individuals of a population into compatible species, creating new species where none fits
        /// </summary>
        /// <param name="somePopulation"></param>
        private void speciatePopulation(List<SpeciesRep> sRepList, GenotypeList somePopulation)
        {
            //infancy
            if (sRepList.Count == 0)
            {
                // The list is seeded with the first individual when empty. Because of that, an
                // empty population fails here.
                AddSpeciesRep(sRepList, somePopulation[0]);

            }

            if (this.useSpeciation)
            {
                foreach (Genotype genotype in somePopulation)
                {

                    Genotype aGenotype = genotype;

                    foreach (SpeciesRep speciesItem in sRepList)
                    {
                        double compatibilityPitch = aGenotype.GenotypeNetworks[0].GetCompatibility(speciesItem.Genotype.GenotypeNetworks[0]),
                            compatibilityRhythm = aGenotype.GenotypeNetworks[1].GetCompatibility(speciesItem.Genotype.GenotypeNetworks[1]);

                        // The individual joins the first species whose representative is below
                        // speciesThreshold on both networks, not the closest species. Because of
                        // this, the order of the list decides ties.
                        if (compatibilityPitch < this.speciesThreshold && compatibilityRhythm < this.speciesThreshold)
                        {
                            aGenotype.SpeciesRep = speciesItem;
                            break;
                        }
                    }

                    // Only an individual with no SpeciesRep founds a new species. An individual
                    // that already holds a rep from an earlier pass keeps it even if no species
                    // fits now.
                    if (aGenotype.SpeciesRep == null)
                    {
                        AddSpeciesRep(sRepList, aGenotype);

                        dbPrint("Genotype " + aGenotype.GenotypeID + " has become a new species ... ");
                    }
                }
            }

            else
            {
                foreach (Genotype genotype in somePopulation)
                {
                    Genotype aGenotype = genotype;

                    // With speciation off, everyone is placed in the first species, giving one
                    // shared pool.
                    aGenotype.SpeciesRep = sRepList[0];
                }
            }

            // Membership lists are rebuilt from scratch on every call. Each individual's
            // SpeciesRep is the source of truth for membership.
            foreach (SpeciesRep itemSpecies in sRepList)
            {
                itemSpecies.IndividualList.Clear();
            }


            foreach (Genotype genotype in somePopulation)
            {
                Genotype aGenotype = genotype;

                aGenotype.SpeciesRep.IndividualList.Add(aGenotype);
            }


        }


        /// <summary>
        /// Creates a new generation of our population of genotypes through
        /// crossovers and mutations.
        /// </summary>
        /// <returns>An array of genotypes to be evaluated as the next generation</returns>
        private List<Genotype> createChildren(List<SpeciesRep> sRepList, bool caching)
        {
            List<Genotype> newPopulation = new List<Genotype>();
            bool failedPrebirthTooManyTimes = false;

            foreach (SpeciesRep speciesItem in sRepList)
            {
                //skip nonproductive species
                if (speciesItem.IndividualList.Count == 0 || speciesItem.NumberToReproduce <= 0.0)
                    continue;

                //copy over the best of species for survival of fittest
                if (speciesItem.IndividualList.Count >= 5)
                {
                    copyChampToNewPop(newPopulation, speciesItem);
                }

                // If the champion copy used up the whole quota, the species breeds no further
                // children.
                if (speciesItem.NumberToReproduce <= 0.0)
                    continue;

                //the rest of population in a species to be "produced"
                for (double i = 0; i < speciesItem.NumberToReproduce; i++)
                {
                    bool failedPrebirth = false;
                    createChildForNewPop(newPopulation, speciesItem, caching, out failedPrebirth);

                    failedPrebirthTooManyTimes = failedPrebirthTooManyTimes ? true : failedPrebirth;
                }

            }

            if (failedPrebirthTooManyTimes)
                failedPreBirthInPopulation();

            return newPopulation;
        }

        [Browsable(false)]
        public bool HoldPitchEvolution
        {
            get { return (bool)GetValue(HoldPitchEvolutionProperty); }
            set { SetValue(HoldPitchEvolutionProperty, value); }
        }

        // Using a DependencyProperty as the backing store for HoldPitchEvolution.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty HoldPitchEvolutionProperty =
            DependencyProperty.Register("HoldPitchEvolution", typeof(bool), typeof(GeneticAlgorithm), new UIPropertyMetadata(false));


        [Browsable(false)]
        public bool HoldRhythmEvolution
        {
            get { return (bool)GetValue(HoldRhythmEvolutionProperty); }
            set { SetValue(HoldRhythmEvolutionProperty, value); }
        }

        // Using a DependencyProperty as the backing store for HoldRhythmEvolution.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty HoldRhythmEvolutionProperty =
            DependencyProperty.Register("HoldRhythmEvolution", typeof(bool), typeof(GeneticAlgorithm), new UIPropertyMetadata(false));
        /// <summary>
        /// Used to actually create a new child for your new population
        /// </summary>
        /// <param name="newPopulation">A collection of genotypes that will be used for the nextgeneration in a loop </param>
        private void createChildForNewPop(List<Genotype> newPopulation, SpeciesRep speciesRep, bool caching, out bool failedPrebirthTooManyTimes)
        {
            Genotype parentGenotypeA = null;
            Genotype parentGenotypeB = null;

            Genotype newGenotype = null;

            Genotype speciesChamp = null;

            bool generationCreationSucceeded = false;

            // The order in this array is rhythm hold at index 0 and pitch hold at index 1. The
            // CreateCopy branches below choose GenotypeNetworks[0] or [1] from the species
            // champion according to these two flags.
            bool[] holdPitchOrRhythm = { HoldRhythmEvolution, HoldPitchEvolution };
            failedPrebirthTooManyTimes = false;


            double totalAvailableLength = MasterEvolutionManager.SharedEvolutionManager.TotalMultiSongLength(memKey);
            double startLength = 0;
            // Children are screened against the first 20% of the total length, with no floor. For
            // example, a length of 500 gives 100, and a length of 0 gives a zero-length window.
            double duration = (totalAvailableLength * .2);

            var _notesShouldBeInside = getEvaluationInputs(startLength, duration);


            int creationFails = 0;


            Genotype failedGenotype = null;
            double highestPreBirthValue = double.MinValue;

            while (generationCreationSucceeded == false)
            {
                // With probability aSexualReproductionProb, the child is a copy of a top genotype.
                // Otherwise, two top genotypes are drawn for mating.
                if (rnd.NextDouble() < aSexualReproductionProb)
                {
                    Debug.WriteLine("asexual reproduction: Creating child from  " + speciesRep.Genotype.GenotypeID);
                    parentGenotypeB = speciesRep.GetRandomTopGenotype(this.TruncationSelectionFactor);

                    speciesChamp = speciesRep.GetSpeciesChamp();
                    if (parentGenotypeB == null)
                        throw new System.ApplicationException("During ASexual reproduction, the child is null.");

                    // A held network is taken from the species champion, and the other network
                    // comes from the drawn parent. With neither flag set, the drawn parent is
                    // copied whole.
                    if (holdPitchOrRhythm[0] && !holdPitchOrRhythm[1])
                        parentGenotypeB = speciesChamp.CreateCopy(speciesChamp.GenotypeNetworks[0], parentGenotypeB.GenotypeNetworks[1]);

                    else if (holdPitchOrRhythm[0] && holdPitchOrRhythm[1])
                        parentGenotypeB = speciesChamp.CreateCopy(speciesChamp.GenotypeNetworks[0], speciesChamp.GenotypeNetworks[1]);

                    else if (!holdPitchOrRhythm[0] && holdPitchOrRhythm[1])
                        parentGenotypeB = speciesChamp.CreateCopy(parentGenotypeB.GenotypeNetworks[0], speciesChamp.GenotypeNetworks[1]);

                    else parentGenotypeB = parentGenotypeB.CreateCopy(-1, -1);
                    
                    //randomly mate  to produce children
                }
                else
                {
                    Debug.WriteLine("non-asexual reproduction.");
                    parentGenotypeA = speciesRep.GetRandomTopGenotype(this.TruncationSelectionFactor);
                    parentGenotypeB = speciesRep.GetRandomTopGenotype(this.TruncationSelectionFactor);

                    speciesChamp = speciesRep.GetSpeciesChamp();
                    // Mating happens only when the two draws are different individuals. Drawing
                    // the same individual twice falls through to copying a fresh draw instead.
                    if (parentGenotypeA.GenotypeID != parentGenotypeB.GenotypeID)
                    {
                        Debug.WriteLine("Mating two random parents.");
                        // When any network is held, the species champion replaces parent A as the
                        // mate. This keeps the held network tied to the champion.
                        if (holdPitchOrRhythm[0] || holdPitchOrRhythm[1])
                            parentGenotypeB = speciesChamp.Mate(
                                                        MateMethod.MultiPoint,
                                                        parentGenotypeB,
                                                        speciesChamp.Fitness, parentGenotypeB.Fitness, holdPitchOrRhythm);

                        else
                            parentGenotypeB = parentGenotypeA.Mate(MateMethod.MultiPoint,
                                                                              parentGenotypeB,
                                                                              parentGenotypeA.Fitness, parentGenotypeB.Fitness, holdPitchOrRhythm);
                    }

                    else
                    {
                        Debug.WriteLine("Copying from random top genotype.");

                        parentGenotypeB = speciesRep.GetRandomTopGenotype(this.TruncationSelectionFactor);

                        speciesChamp = speciesRep.GetSpeciesChamp();

                        if (holdPitchOrRhythm[0] && !holdPitchOrRhythm[1])
                            parentGenotypeB = speciesChamp.CreateCopy(speciesChamp.GenotypeNetworks[0], parentGenotypeB.GenotypeNetworks[1]);

                        else if (holdPitchOrRhythm[0] && holdPitchOrRhythm[1])
                            parentGenotypeB = speciesChamp.CreateCopy(speciesChamp.GenotypeNetworks[0], speciesChamp.GenotypeNetworks[1]);

                        else if (!holdPitchOrRhythm[0] && holdPitchOrRhythm[1])
                            parentGenotypeB = speciesChamp.CreateCopy(parentGenotypeB.GenotypeNetworks[0], speciesChamp.GenotypeNetworks[1]);

                        else parentGenotypeB = parentGenotypeB.CreateCopy(-1, -1);
                    }
                }

                // The child starts with zero fitness. Its real fitness must be assigned by the
                // caller before the next evaluation.
                parentGenotypeB.Fitness = 0.0;
                Debug.WriteLine(string.Format("new child is id: {0}", parentGenotypeB.GenotypeID));

                // The mutators run in a fixed order: weights, activation functions, new
                // connections, then new nodes. Each one gets its own independent random roll
                // against its MutationRate.
                IEnumerable<ConnectionMutator> connectionMutators = mutatorList.OfType<ConnectionMutator>();
                foreach (var connectionMutator in connectionMutators)
                {
                    if (rnd.NextDouble() < connectionMutator.MutationRate)
                    {
                        parentGenotypeB.Mutate(innovationManager, connectionMutator, holdPitchOrRhythm);
                    }
                }

                IEnumerable<NodeMutator> nodeMutators = mutatorList.OfType<NodeMutator>();
                foreach (var nodeMutator in nodeMutators)
                {
                    if (rnd.NextDouble() < nodeMutator.MutationRate)
                    {
                        parentGenotypeB.Mutate(innovationManager, nodeMutator, holdPitchOrRhythm);
                    }
                }

                IEnumerable<AddConnectionMutator> addConnectionMutators = mutatorList.OfType<AddConnectionMutator>();
                foreach (var addConnectionMutator in addConnectionMutators)
                {
                    if (rnd.NextDouble() < addConnectionMutator.MutationRate)
                    {
                        parentGenotypeB.Mutate(innovationManager, addConnectionMutator, holdPitchOrRhythm);
                    }
                }

                IEnumerable<AddNodeMutator> addNodeMutators = mutatorList.OfType<AddNodeMutator>();
                foreach (var addNodeMutator in addNodeMutators)
                {
                    if (rnd.NextDouble() < addNodeMutator.MutationRate)
                    {
                        parentGenotypeB.Mutate(innovationManager, addNodeMutator, holdPitchOrRhythm);
                    }
                }

                double thePreBirthFitness = double.MinValue;



                //no post processing for now with novelty because it will throw off
                //speciation/adaptation

                if (creationFails >= this.maximumPreBirthFailures
                    || this.PreBirthFunction != null && this.PreBirthFunction(parentGenotypeB, startLength, duration,
                   _notesShouldBeInside, caching, out thePreBirthFitness))
                {
                    generationCreationSucceeded = true;

                    if (creationFails >= this.maximumPreBirthFailures)
                        parentGenotypeB = failedGenotype;

                    newPopulation.Add(parentGenotypeB);
                }

                // thePreBirthFitness starts at double.MinValue, so a child that was never screened
                // can still be recorded as the fallback when nothing has scored higher.
                if (thePreBirthFitness >= highestPreBirthValue)
                {
                    highestPreBirthValue = thePreBirthFitness;
                    failedGenotype = parentGenotypeB;
                }

                if (creationFails >= this.maximumPreBirthFailures)
                    failedPrebirthTooManyTimes = true;


                creationFails++;
            }
        }
        private void copyChampToNewPop(List<Genotype> newPopulation, SpeciesRep speciesRep)
        {
            Genotype reproducedGenotype = speciesRep.GetSpeciesChamp();
            dbPrint("Let's copy over the species champ for elitism : " + speciesRep.Genotype.GenotypeID);
            if (reproducedGenotype != null)
            {
                dbPrint("Species champ was found and copied over: " + speciesRep.Genotype.GenotypeID);
                newPopulation.Add(reproducedGenotype.CreateCopy(-1, -1));
                // This decrement is what makes the elite copy count as one of the species'
                // allotted children.
                speciesRep.NumberToReproduce--;
            }
        }






        /// <summary>
        /// Gets or sets a value indicating whether [use sine activation function].
        /// </summary>
        /// <value>
        /// 	<c>true</c> if [use sine activation function]; otherwise, <c>false</c>.
        /// </value>
        [Browsable(false)]
        public bool UseSineActivationFunction
        {
            get
            {
                return useSineActivationFunction;
            }
            set
            {
                useSineActivationFunction = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [use gaussian activation function].
        /// </summary>
        /// <value>
        /// 	<c>true</c> if [use gaussian activation function]; otherwise, <c>false</c>.
        /// </value>
        [Browsable(false)]
        public bool UseGaussianActivationFunction
        {
            get
            {
                return useGaussianActivationFunction;
            }
            set
            {
                useGaussianActivationFunction = value;
            }
        }


        private NodeActivationType getRandomActivationType()
        {
            // Random.Next(0, 5) returns 0 to 4. When Gaussian or Sine is disabled, those draws
            // fall through to Sigmoid, which raises its share from 1/5 to as much as 3/5.
            int activation = rnd.Next(0, 5);


            NodeActivationType activationType = NodeActivationType.Sigmoid;

            if (activation == 0 && this.useGaussianActivationFunction)
            {
                activationType = NodeActivationType.Gaussian;
            }
            else if (activation == 1)
            {
                activationType = NodeActivationType.Sigmoid;
            }
            else if (activation == 2)
            {
                activationType = NodeActivationType.Linear;
            }
            else if (activation == 3 && this.useSineActivationFunction)
            {
                activationType = NodeActivationType.Sine;
            }

            else if (activation == 4)
            {
                activationType = NodeActivationType.Mult;

            }

            return activationType;
        }

        /// <summary>
        /// Gets the most fit individual.
        /// </summary>
        /// <param name="populationList">The population list.</param>
        /// <returns></returns>
        public Genotype GetMostFitIndividual(GenotypeList populationList)
        {
            double bestFitness = double.MinValue;
            Genotype gt = null;

            foreach (Genotype genotype in populationList)
            {
                if (genotype.Fitness > bestFitness)
                {
                    bestFitness = genotype.Fitness;
                    gt = genotype;
                }
            }

            return gt;
        }


        /// <summary>
        /// Gets the least fit individual.
        /// </summary>
        /// <param name="populationList">The population list.</param>
        /// <returns></returns>
        public Genotype GetLeastFitIndividual(GenotypeList populationList)
        {
            double leastFitness = double.MaxValue;
            Genotype gt = null;

            foreach (Genotype genotype in populationList)
            {
                if (genotype.Fitness < leastFitness)
                {
                    leastFitness = genotype.Fitness;
                    gt = genotype;
                }
            }

            return gt;
        }




        /// <summary>
        /// Used to set the number of progenitors per species based on fitness of species
        /// </summary>
        private void getNumberOfChildrenPerSpecies(List<SpeciesRep> sRepList, GenotypeList genoPop)
        {
            dbPrint("getNumberOfChildrenPerSpecies");
            dbPrint("Population Size is " + genoPop.Count);


            //=== get highest fitness of all individuals and whoever it is... raise it.
            Genotype highestFitnessGenotype = null;

            foreach (Genotype genotype in genoPop)
            {
                // bestFitness is compared against the best value ever seen, not the best in this
                // generation. Only a new record raises the event.
                if (genotype.Fitness > this.bestFitness)
                {
                    dbPrint("Genotype " + genotype.GenotypeID + " has become the most fit individual ... ");
                    highestFitnessGenotype = genotype;
                    bestFitness = genotype.Fitness;
                }
            }

            if (highestFitnessGenotype != null)
                this.raiseGABestFitnessEvent(highestFitnessGenotype);

            double overallFitness = 0.0;
            SpeciesRep aSpecies;

            //=== get overall fitness of species
            foreach (SpeciesRep speciesItem in sRepList)
            {
                aSpecies = speciesItem;
                // overallFitness is the sum of species averages.
                overallFitness += aSpecies.GetAverageFitness();
            }

            //=== get the number of child per species based off individual species fitness vs all fitness


            int total = 0;
            
            if (useSpeciation)
            {
                foreach (SpeciesRep speciesItem in sRepList)
                {
                    aSpecies = speciesItem;
                    // Each species gets a share of populationSize in proportion to its average
                    // fitness, floored. For example, with size 100 and averages 2 and 1, the
                    // shares are 66.67 → 66 and 33.33 → 33. That totals 99, and the correction
                    // loop below adds the missing one. While no fitness has been given at all,
                    // the species share alike.
                    aSpecies.NumberToReproduce = this.populationSize * (overallFitness == 0 ? 1.0 / sRepList.Count : aSpecies.GetAverageFitness() / overallFitness);
                    aSpecies.NumberToReproduce = Math.Floor(aSpecies.NumberToReproduce);

                    total += (int)aSpecies.NumberToReproduce;
                }
            }
            else
            {
                //one giant happy family
                if(sRepList.Count > 1)
                    Console.WriteLine("SrepCnt: " + sRepList.Count);
                // With speciation off, the first species gets the full quota, so total already
                // equals populationSize.
                sRepList[0].NumberToReproduce = this.populationSize;
                total = this.populationSize;
            }
            //fix counts
            SpeciesRep toModify;

            while (!(total == this.populationSize))
            {
                if (total > this.populationSize)
                {
                    // In the surplus branch, only the running total is lowered. No species quota
                    // is changed here.
                    toModify = GetLeastFitIndividual(genoPop).SpeciesRep;
                    total--;
                }
                else if (total < this.populationSize)
                {
                    // A shortfall is given to the species of the currently fittest individual, one
                    // child per pass.
                    toModify = GetMostFitIndividual(genoPop).SpeciesRep;
                    toModify.NumberToReproduce++;
                    total++;
                }
            }

            //=== debug purposes: just a reference for a future developer
            foreach (SpeciesRep speciesItem in sRepList)
            {
                aSpecies = speciesItem;
                dbPrint("Species represented by " + aSpecies.Genotype.GenotypeID + " will have " + aSpecies.NumberToReproduce + " children...");

            }
        }




        /// <summary>
        /// Saves the population.
        /// </summary>
        /// <param name="fileName">Name of the file.</param>
        /// <param name="elapsedProgramTime">The elapsed program time.</param>
        public void SavePopulation(string fileName, double elapsedProgramTime)
        {
            XDocument configDoc = new XDocument();

            XElement configRoot = new XElement("population");

            configDoc.Add(configRoot);

            foreach (Genotype genotype in this.population)
            {
                // Each save adds the elapsed time again, so TimeForCreation accumulates across
                // repeated saves.
                genotype.TimeForCreation += elapsedProgramTime;
                configRoot.Add(genotype.GetXML());
            }

            configDoc.Save(fileName);
        }

        /// <summary>
        /// Loads the population.
        /// </summary>
        /// <param name="fileName">Name of the file.</param>
        /// <returns></returns>
        public bool LoadPopulation(string fileName)
        {
            XDocument configDoc = XDocument.Load(fileName);

            // The file must contain the population element that SavePopulation writes, or First
            // throws.
            XElement root = configDoc.Descendants("population").First();

            Console.WriteLine("Warning! Save/Load currently broken");

            foreach (XElement genotypeXml in configDoc.Descendants("genotype"))
            {

                Genotype genotype = new Genotype(this.memKey, this.semKey);

                genotype.LoadFromXML(genotypeXml);


                population.Add(genotype);

            }

            // The next innovation id is one above the largest connection innovation id or node id
            // loaded. For example, a maximum of 57 gives 58. An empty population makes Max throw.
            this.innovationManager.SetInnovationId(

                population.SelectMany(gn => gn.GenotypeNetworks).SelectMany
                (gnn => gnn.ConnectList).Select(connection => connection.InnovID).Union

                (population.SelectMany(gn => gn.GenotypeNetworks).SelectMany
                (gnn => gnn.NodesList).Select(node => node.ID)).Max()+1);

            return true;
        }

        /// <summary>
        /// This method is reserved for future use.
        /// </summary>
        /// <returns></returns>
        #region IXmlSerializable Members

        public System.Xml.Schema.XmlSchema GetSchema()
        {
            return null;
        }
        /// <summary>
        /// Writes the XML.
        /// </summary>
        /// <param name="writer">The writer.</param>
        public void WriteXml(XmlWriter writer)
        {
            writer.WriteStartElement("GeneticAlgorithm");

            writer.WriteAttributeString("Generation", this.generationNumber.ToString());
            writer.WriteAttributeString("PopulationSize", this.populationSize.ToString());

            // A negative best fitness, including the initial double.MinValue, is written as 0.
            writer.WriteAttributeString("BestFitness", XmlConvert.ToString(this.bestFitness < 0 ? 0 : this.bestFitness));
            writer.WriteAttributeString("UseSpeciation", this.useSpeciation.ToString());

            writer.WriteAttributeString("IdealSpeciesCount", this.idealSpeciesCount.ToString());

            writer.WriteAttributeString("SingleEvolutionKey", this.semKey.ToString());
            writer.WriteAttributeString("MultiEvolutionKey", this.memKey.ToString());

            writer.WriteAttributeString("PitchInput", this._pitchInputCount.ToString());
            writer.WriteAttributeString("RhythmInput", this._rhythmInputCount.ToString());
            writer.WriteAttributeString("PitchOutput", this._pitchOutputCount.ToString());
            writer.WriteAttributeString("RhythmOutput", this._rhythmOutputCount.ToString());

            writer.WriteAttributeString("ConfigUsed", this.configUsed.ToString());


            // The innovation manager is written before the population keys and species. ReadXml
            // dispatches by element name rather than by position.
            this.innovationManager.WriteXml(writer);

            writer.WriteStartElement("Population");
            foreach (var item in population)
            {
                // Only the unique keys of genotypes are stored here. The genotypes themselves are
                // resolved through MasterOutputManager when loading.
                writer.WriteStartElement("GenotypeKey");
                {
                    writer.WriteAttributeString("UniqueKey", item.UniqueKey.ToString());
                }
                writer.WriteEndElement();
            }
            writer.WriteEndElement();


            writer.WriteStartElement("SpeciesRepList");
            foreach (var item in speciesRepList)
            {
                item.WriteXml(writer);
            }
            writer.WriteEndElement();


            writer.WriteEndElement();
        }



        public void ReadXml(XmlReader reader)
        {
            // The attributes are read in the same set that WriteXml writes. A missing attribute
            // leaves the reader on the wrong node.
            reader.MoveToAttribute("Generation");
            this.generationNumber = reader.ReadContentAsInt();

            reader.MoveToAttribute("PopulationSize");
            this.populationSize = reader.ReadContentAsInt();

            reader.MoveToAttribute("BestFitness");
            this.bestFitness = reader.ReadContentAsDouble();

            reader.MoveToAttribute("UseSpeciation");
            this.useSpeciation = bool.Parse(reader.ReadContentAsString());

            reader.MoveToAttribute("IdealSpeciesCount");
            this.idealSpeciesCount = reader.ReadContentAsInt();


            reader.MoveToAttribute("SingleEvolutionKey");
            this.semKey = reader.ReadContentAsInt();

            reader.MoveToAttribute("MultiEvolutionKey");
            this.memKey = reader.ReadContentAsInt();

            reader.MoveToAttribute("PitchInput");
            this._pitchInputCount = (uint) reader.ReadContentAsInt();

            reader.MoveToAttribute("RhythmInput");
            this._rhythmInputCount = (uint)reader.ReadContentAsInt();

            reader.MoveToAttribute("PitchOutput");
            this._pitchOutputCount = (uint)reader.ReadContentAsInt();

            reader.MoveToAttribute("RhythmOutput");
            this._rhythmOutputCount = (uint)reader.ReadContentAsInt();

            reader.MoveToAttribute("ConfigUsed");
            this.configUsed = reader.ReadContentAsInt();

            this.innovationManager = new InnovationManager();
            // The GenotypeList is created with no change handler, so loading raises no collection
            // notifications.
            population = new GenotypeList(this.semKey, null);
            speciesRepList = new List<SpeciesRep>();

            MasterOutputManager mom = MasterOutputManager.SharedOutputManager;

            while (reader.Read())
            {
                if (reader.IsStartElement())
                {
                    switch (reader.Name)
                    {
                        case "InnovationManager":
                            this.innovationManager.ReadXml(reader);

                            break;

                        case "Population":

                            break;

                        case "GenotypeKey":
                            reader.MoveToAttribute("UniqueKey");
                            int genotypeKey = reader.ReadContentAsInt();
                            // A genotype must already be registered with the output manager under
                            // this key before loading.
                            population.Add(mom.GenotypeFromKey(genotypeKey));


                            break;

                        case "SpeciesRepList":

                            break;

                        case "SpeciesRep":
                            var speciesRep = new SpeciesRep();
                            speciesRep.ReadXml(reader);
                            speciesRepList.Add(speciesRep);

                            break;


                    }
                }


                // Reading stops at this object's closing element, so following content in the
                // stream is left unread.
                if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "GeneticAlgorithm")
                    break;
            }


            // Individuals are matched to species by UniqueKey rather than by reference, because
            // the species' lists are read separately from the population.
            foreach (var speciesItem in speciesRepList)
            {
                foreach (var itemInSpecies in speciesItem.IndividualList)
                {
                    if (population.Any(x=>x.UniqueKey == itemInSpecies.UniqueKey))
                        population.First(x=> x.UniqueKey == itemInSpecies.UniqueKey).SpeciesRep = speciesItem;
                }
            }

            if (rnd == null)
                rnd = new Random(DateTime.Now.Millisecond);
        }

        #endregion
    }
}
