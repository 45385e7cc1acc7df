using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using MaestroLibrary.MasterManagers;
using NEAT.Exceptions;
using NEAT.Genetics;

namespace NEAT.Evolution
{
    /// <summary>
    /// Represents a species: a representative genotype and the individuals belonging to it.
    /// </summary>
    public class SpeciesRep : IXmlSerializable
    {
        #region Public properties.

        /// <summary>
        /// The representative genotype of the species.
        /// </summary>
        public Genotype Genotype
        {
            get { return genotype; }
            set { genotype = value; }
        }

        /// <summary>
        /// The ID of the species.
        /// </summary>
        public int SpeciesID
        {
            get { return speciesID; }
        }

        /// <summary>
        /// The time the species has been alive, including time restored from a saved state.
        /// </summary>
        public TimeSpan Age
        {
            // Time since this object was created or loaded, plus the age restored from XML.
            get { return DateTime.Now - birthTime + previousAge; }
        }

        #endregion

        #region Public fields.

        public double SumOfAdjustedFitnesses = 0d;
        public double NumberToReproduce = 0d;
        public List<Genotype> IndividualList = new List<Genotype>();

        #endregion

        #region Constructors.

        /// <summary>
        /// Constructs an empty species, to be filled by ReadXml.
        /// </summary>
        public SpeciesRep()
        {
            // The seed is the current clock millisecond, so it falls in 0..999.
            rnd = new Random(DateTime.Now.Millisecond);
        }

        /// <summary>
        /// Constructs a new species around a representative genotype.
        /// </summary>
        /// <param name="genotype">The representative genotype.</param>
        public SpeciesRep(Genotype genotype)
        {
            this.genotype = genotype;
            IndividualList = new List<Genotype>();
            rnd = new Random(DateTime.Now.Millisecond);
            // IDs come from a static counter shared by every species in the process.
            speciesID = speciesCounter;
            speciesCounter++;
            birthTime = DateTime.Now;
        }

        #endregion

        #region Public methods.

        /// <summary>
        /// Gets a random genotype from the top fraction of the species.
        /// </summary>
        /// <param name="threshhold">The fraction of the species to choose from.</param>
        /// <returns>A genotype, or null if the species is empty.</returns>
        public Genotype GetRandomTopGenotype(double threshhold)
        {
            if (IndividualList.Count == 0) return null;

            // For example, with a threshold of 0.25 and 8 individuals, topCount is 2 and offset is
            // 0 or 1. That picks one of the last two entries after sorting. A threshold above 1
            // can make the index negative.
            double topCount = threshhold * IndividualList.Count;
            double randomPosition = topCount * rnd.NextDouble();
            int offset = Convert.ToInt32(Math.Floor(randomPosition));
            Debug.WriteLine("Species rep " + Genotype.GenotypeID + " has " + IndividualList.Count + " individuals ");
            IndividualList.Sort();
            if (IndividualList.Count == 0)
                throw new GAException("Species rep does not have anything!");
            return IndividualList[IndividualList.Count - offset - 1];
        }

        /// <summary>
        /// Gets the fittest genotype of the species.
        /// </summary>
        /// <returns>The fittest genotype, or null if the species is empty.</returns>
        public Genotype GetSpeciesChamp()
        {
            // Ties keep the first individual found. The method returns null when the list is empty
            // or no fitness exceeds double.MinValue.
            double bestFitness = double.MinValue;
            Genotype champ = null;
            foreach (Genotype individual in IndividualList)
            {
                if (individual.Fitness > bestFitness)
                {
                    champ = individual;
                    bestFitness = individual.Fitness;
                }
            }
            return champ;
        }

        /// <summary>
        /// Gets the average fitness of the species.
        /// </summary>
        /// <returns>The average fitness, or 0 if the species is empty.</returns>
        public double GetAverageFitness()
        {
            if (IndividualList == null || IndividualList.Count == 0) return 0d;

            double sum = 0d;
            foreach (Genotype individual in IndividualList)
                sum += individual.Fitness;
            return sum / IndividualList.Count;
        }

        public double GetAverageSize()
        {
            return 0d;
        }

        #endregion

        #region IXmlSerializable members.

        public XmlSchema GetSchema()
        {
            return null;
        }

        public void WriteXml(XmlWriter writer)
        {
            writer.WriteStartElement("SpeciesRep");
            writer.WriteAttributeString("SpeciesID", speciesID.ToString());
            // The shared counter is saved so that IDs keep increasing after a restore.
            writer.WriteAttributeString("SpeciesCounter", speciesCounter.ToString());
            writer.WriteAttributeString("SumOfAdjustedFitnesses", XmlConvert.ToString(SumOfAdjustedFitnesses));
            writer.WriteAttributeString("NumberToReproduce", XmlConvert.ToString(NumberToReproduce));
            // Only keys are stored. Reading back needs MasterOutputManager to already hold these
            // genotypes.
            writer.WriteAttributeString("GenotypeKey", genotype.UniqueKey.ToString());
            // Written in TimeSpan's string form, which ReadXml parses with TimeSpan.Parse.
            writer.WriteAttributeString("Age", Age.ToString());
            writer.WriteStartElement("IndividualList");
            foreach (Genotype individual in IndividualList)
            {
                writer.WriteStartElement("Genotype");
                writer.WriteAttributeString("UniqueKey", individual.UniqueKey.ToString());
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
            writer.WriteEndElement();
        }

        public void ReadXml(XmlReader reader)
        {
            reader.MoveToAttribute("SpeciesID");
            speciesID = reader.ReadContentAsInt();
            reader.MoveToAttribute("SpeciesCounter");
            // Overwrites the static counter for every species, not just this one.
            speciesCounter = reader.ReadContentAsInt();
            reader.MoveToAttribute("SumOfAdjustedFitnesses");
            SumOfAdjustedFitnesses = reader.ReadContentAsDouble();
            reader.MoveToAttribute("NumberToReproduce");
            NumberToReproduce = reader.ReadContentAsDouble();
            reader.MoveToAttribute("GenotypeKey");
            // The representative genotype is resolved through the shared output manager by its
            // key.
            genotype = MasterOutputManager.SharedOutputManager.GenotypeFromKey(reader.ReadContentAsInt());
            reader.MoveToAttribute("Age");
            previousAge = TimeSpan.Parse(reader.ReadContentAsString());
            // The clock restarts at load time. previousAge carries the time the species had
            // already lived.
            birthTime = DateTime.Now;

            // Genotype elements are collected until the closing SpeciesRep element is reached.
            while (reader.Read())
            {
                if (reader.IsStartElement() && reader.Name == "Genotype")
                {
                    reader.MoveToAttribute("UniqueKey");
                    Genotype individual = MasterOutputManager.SharedOutputManager.GenotypeFromKey(reader.ReadContentAsInt());
                    IndividualList.Add(individual);
                }
                if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "SpeciesRep") return;
            }
        }

        #endregion

        #region Private members.

        /// <summary>
        /// The next species ID.
        /// </summary>
        private static int speciesCounter = 0;

        private DateTime birthTime;
        private Genotype genotype = null;
        private int speciesID = 0;
        private Random rnd = null;
        private TimeSpan previousAge = TimeSpan.Zero;

        #endregion
    }
}
