/*
 * A single shared instance holds every genotype under its unique key. It also holds, per evolution
 * key (semKey), a dictionary of all genotypes, a dictionary of the active ones, and the instrument
 * name chosen for that evolution. initializeGenotype registers a new genotype in its evolution's
 * UniqueGenotypeDictionary, takes the key that Add returns, stores the genotype globally under
 * that key and creates its output data in MaestroManager.SharedDataManager. Output lookups then
 * follow the genotype's TimelessOutputKey into that data manager. WriteXml writes each genotype in
 * full only once, under AllGenotypes, and the per-evolution dictionaries only as key pairs.
 * ReadXml therefore needs the AllGenotypes section to come before the sections that refer to it.
 */
using PrinoZa.Base;
using PrinoZa.TimelessData;
using NEAT.Enums;
using NEAT.MasterManagers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using NEAT.Genetics;
using MaestroLibrary.MidiImport;
using MaestroLibrary.TimelessData;

namespace MaestroLibrary.MasterManagers
{
    public sealed class MasterOutputManager : IXmlSerializable
    {
        /// <summary>
        /// Built during type initialization; with the constructor private, SharedOutputManager is
        /// the only way to reach it.
        /// </summary>
        private static readonly MasterOutputManager instance = new MasterOutputManager();

        /// <summary>
        /// Keyed by Genotype.UniqueKey; ReadXml resolves every per-evolution key pair against this
        /// dictionary.
        /// </summary>
        private GenotypeDictionary allGenotypes = new GenotypeDictionary(); //all genotypes are stored here.
        /// <summary>
        /// Per semKey; initializeGenotype stores each genotype in the inner dictionary under the
        /// key returned by its Add, the same key later used in allGenotypes.
        /// </summary>
        private Dictionary<Int32, UniqueGenotypeDictionary> evolutionAllGenotypes = new Dictionary<int, UniqueGenotypeDictionary>(); //KeyValue Pair holding a UniqueGenotyeDictionary sem and lookup for all genotpyes.
        /// <summary>
        /// Per semKey, active genotypes keyed by their UniqueKey; entries are created on demand by
        /// AddGenotype.
        /// </summary>
        private Dictionary<Int32, GenotypeDictionary> evolutionActiveGenotypes = new Dictionary<int, GenotypeDictionary>(); //KeyValue Pair holding a GenotypeDictionary sem and lookup only for the active geno.

        /// <summary>
        /// Copied into each evolution by intializeEvolutionOutput; instrumentRangeForEvolution
        /// looks names up in GeneratorConfiguration.NoteRanges, so stored names need to be keys
        /// there.
        /// </summary>
        private String defaultInstrument = "Piano: Acoustic Grand Piano";
        private Dictionary<Int32, String> evolutionInstruments = new Dictionary<int, String>();

        private MasterOutputManager()
        {
            // Entry -1 holds the default instrument; it is written out with the other entries and
            // restored by ReadXml.
            evolutionInstruments.Add(-1, defaultInstrument);
        }

        public static MasterOutputManager SharedOutputManager
        {	// the static property that controls access to the SharedInstance constructor
            get { return instance; }
        }

        #region Serialization
        /// <summary>
        /// IXmlSerializable implementations conventionally return null here.
        /// </summary>
        public XmlSchema GetSchema()
        {
            return (null);
        }

        /*
         * Constants.
         */
        private const string _MasterOutputManagerNode = "MasterOutputManager";
        /// <summary>
        /// Element and attribute names shared by WriteXml and ReadXml; renaming one side stops
        /// ReadXml from recognising what WriteXml produced.
        /// </summary>
        private const string _MasterOutputManagerDefaultInstrument = "DefaultInstrument";
        private const string _AllGenotypes = "AllGenotypes";
        private const string _Genotype = "genotype";
        private const string _AllGenotypesForEvolution = "AllGenotypesForEvolution";
        private const string _UniqueGenotypeDictionary = "UniqueGenotypeDictionary";
        /// <summary>
        /// Holds the dictionary's NextKey on write, which ReadXml hands back to SetLastKey.
        /// </summary>
        private const string _LastKey = "LastKey";
        private const string _AllEvoGenoKey = "AllEvoGenoKey";
        private const string _GenotypeKey = "GenotypeKey";
        private const string _UniqueGenoDictKey = "UniqueGenoDictKey";
        private const string _UniqueGenoKey = "UniqueGenoKey";
        private const string _ActiveEvoGenos = "ActiveGenotypes";
        private const string _GenotypeDictionary = "GenotypeDictionary";
        private const string _ActiveEvoKey = "ActiveGenoKey";
        private const string _ActiveGenoKeys = "ActiveGenoKeys";
        private const string _EvoInstruments = "EvolutionInstruments";
        private const string _Instrument = "Instrument";
        private const string _InstrumentKey = "InstrumentKey";
        private const string _InstrumentName = "InstrumentName";

        /// <summary>
        /// Writes its own root element, so ReadXml watches for the matching end element to know
        /// when to stop.
        /// </summary>
        public void WriteXml(XmlWriter writer)
        {
            writer.WriteStartElement(_MasterOutputManagerNode);

            // Written as an attribute of the root so ReadXml can read it before it moves into the
            // child elements.
            writer.WriteAttributeString(_MasterOutputManagerDefaultInstrument, defaultInstrument);

            writer.WriteStartElement(_AllGenotypes);
            // Each Genotype writes its own element; ReadXml recognises it by the "genotype" name.
            foreach (var tmpGenotypePair in allGenotypes)
            {
                tmpGenotypePair.Value.WriteXml(writer);
            }
            writer.WriteEndElement();

            writer.WriteStartElement(_AllGenotypesForEvolution);
            foreach (var tmpForSerialization in evolutionAllGenotypes)
            {
                writer.WriteStartElement(_UniqueGenotypeDictionary);
                // Lets the restored dictionary pick up its key counter where it left off.
                writer.WriteAttributeString(_LastKey, tmpForSerialization.Value.NextKey.ToString());
                writer.WriteAttributeString(_AllEvoGenoKey, tmpForSerialization.Key.ToString());
                // Only key pairs are written here; the genotype bodies themselves live solely
                // under AllGenotypes.
                foreach (var innerEvoList in tmpForSerialization.Value)
                {
                    writer.WriteStartElement(_GenotypeKey);
                    writer.WriteAttributeString(_UniqueGenoDictKey, innerEvoList.Key.ToString());
                    // The genotype's UniqueKey, used on read to fetch the object from
                    // allGenotypes.
                    writer.WriteAttributeString(_UniqueGenoKey, innerEvoList.Value.UniqueKey.ToString());
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
            }
            writer.WriteEndElement();

            // Same key-pair layout as above, but with ActiveGenoKeys elements and no counter
            // attribute.
            writer.WriteStartElement(_ActiveEvoGenos);
            foreach (var tmpActive in evolutionActiveGenotypes)
            {
                writer.WriteStartElement(_GenotypeDictionary);
                writer.WriteAttributeString(_ActiveEvoKey, tmpActive.Key.ToString());
                foreach (var innerEvoList in tmpActive.Value)
                {
                    writer.WriteStartElement(_ActiveGenoKeys);
                    writer.WriteAttributeString(_UniqueGenoDictKey, innerEvoList.Key.ToString());
                    writer.WriteAttributeString(_UniqueGenoKey, innerEvoList.Value.UniqueKey.ToString());
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
            }
            writer.WriteEndElement();

            // Includes the -1 default entry added by the constructor.
            writer.WriteStartElement(_EvoInstruments);
            foreach (var evoInst in evolutionInstruments)
            {
                writer.WriteStartElement(_Instrument);
                writer.WriteAttributeString(_InstrumentKey, evoInst.Key.ToString());
                writer.WriteAttributeString(_InstrumentName, evoInst.Value);
                writer.WriteEndElement();
            }
            writer.WriteEndElement();

            writer.WriteEndElement();
        }

        /// <summary>
        /// Expects the reader on the MasterOutputManager start element. It reads the default
        /// instrument and then walks the following nodes, dispatching on element names. It returns
        /// at the root's end element; without a root end tag it runs to the end of the input.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            // MoveToAttribute positions the reader so that ReadContentAsString returns that
            // attribute's value.
            reader.MoveToAttribute(_MasterOutputManagerDefaultInstrument);
            defaultInstrument = reader.ReadContentAsString();

            // The current container: GenotypeKey and ActiveGenoKeys entries go into whichever
            // dictionary element was opened most recently, so they depend on document order.
            UniqueGenotypeDictionary tmpUniqueGenoDict = null;
            GenotypeDictionary tmpGenetypeDict = null;
            Int32 tmpEvoKey = 0;
            Int32 tmpUniqueGenoDictKey = 0;

            while (reader.Read())
            {
                if (reader.IsStartElement())
                {
                    switch (reader.Name)
                    {
                        case _AllGenotypes:
                            // Replaces the dictionary, so genotypes held before reading are
                            // dropped.
                            allGenotypes = new GenotypeDictionary();
                            break;
                        case _Genotype:
                            // Genotype.ReadXml consumes its own element and supplies the UniqueKey
                            // used as the dictionary key.
                            Genotype tmpGenotype = new Genotype();
                            tmpGenotype.ReadXml(reader);
                            // Add throws ArgumentException if two genotypes carry the same
                            // UniqueKey.
                            allGenotypes.Add(tmpGenotype.UniqueKey, tmpGenotype);
                            break;
                        case _AllGenotypesForEvolution:
                            evolutionAllGenotypes = new Dictionary<int, UniqueGenotypeDictionary>();
                            break;
                        case _UniqueGenotypeDictionary:
                            tmpUniqueGenoDict = new UniqueGenotypeDictionary();
                            reader.MoveToAttribute(_LastKey);
                            // The saved counter is restored before any entries are added to this
                            // dictionary.
                            tmpUniqueGenoDict.SetLastKey(reader.ReadContentAsInt());
                            reader.MoveToAttribute(_AllEvoGenoKey);
                            tmpEvoKey = reader.ReadContentAsInt();
                            evolutionAllGenotypes.Add(tmpEvoKey, tmpUniqueGenoDict);
                            break;
                        case _GenotypeKey:
                            reader.MoveToAttribute(_UniqueGenoDictKey);
                            tmpUniqueGenoDictKey = reader.ReadContentAsInt();
                            reader.MoveToAttribute(_UniqueGenoKey);
                            int tmpGtKey = reader.ReadContentAsInt();
                            // The indexer throws KeyNotFoundException unless the genotype was
                            // already read under AllGenotypes.
                            tmpUniqueGenoDict.KeySafeAdd(tmpUniqueGenoDictKey, allGenotypes[tmpGtKey]);
                            break;
                        case _ActiveEvoGenos:
                            evolutionActiveGenotypes = new Dictionary<int, GenotypeDictionary>();
                            break;
                        case _GenotypeDictionary:
                            reader.MoveToAttribute(_ActiveEvoKey);
                            Int32 tmpActiveEvoKey = reader.ReadContentAsInt();
                            tmpGenetypeDict = new GenotypeDictionary();
                            evolutionActiveGenotypes.Add(tmpActiveEvoKey, tmpGenetypeDict);
                            break;
                        case _ActiveGenoKeys:
                            reader.MoveToAttribute(_UniqueGenoDictKey);
                            int tmpGenoDictKey = reader.ReadContentAsInt();
                            reader.MoveToAttribute(_UniqueGenoKey);
                            int tmpGenoKey = reader.ReadContentAsInt();
                            
                            // Needs a preceding GenotypeDictionary element to have set
                            // tmpGenetypeDict, and the genotype must already be present in
                            // allGenotypes.
                            tmpGenetypeDict.Add(tmpGenoDictKey, allGenotypes[tmpGenoKey]);
                            break;
                        case _EvoInstruments:
                            // Replaces the constructor's dictionary, including its -1 entry; the
                            // saved -1 entry is added back by the Instrument case.
                            evolutionInstruments = new Dictionary<int, string>();
                            break;
                        case _Instrument:
                            reader.MoveToAttribute(_InstrumentKey);
                            Int32 tmpEvoInstrKey = reader.ReadContentAsInt();
                            reader.MoveToAttribute(_InstrumentName);
                            String tmpEvoInstrName = reader.ReadContentAsString();
                            evolutionInstruments.Add(tmpEvoInstrKey, tmpEvoInstrName);
                            break;
                        default:
                            break;
                    }
                }
                // Stopping at the root's end element leaves the following sibling nodes for the
                // caller to read.
                if ((reader.NodeType == XmlNodeType.EndElement) && (reader.Name == _MasterOutputManagerNode))
                {
                    return;
                }
            }
        }

        #endregion

        #region Evolutions and Genotypes
        /// <summary>
        /// Since initial genotypes are built upfront, rather than saved or active. This struture is used to add a gentype to the allGenotypes
        /// and a UniqueGenotypeDictionary for the ongoing evolution (below using this), and for the active genetype dictionary. Wow, nice.
        /// </summary>
        /// <param name="memKey"></param>
        /// <param name="semKey"></param>
        /// <param name="gt"></param>
        /// <returns></returns>
        public int initializeGenotype(Int32 memKey, Int32 semKey, Genotype gt)
        {
            // The first genotype for a semKey creates that evolution's dictionary.
            if (!evolutionAllGenotypes.ContainsKey(semKey)) //general idea is that if the semKey was not found in the list then add the semKey as well as the the genotype
            {
                evolutionAllGenotypes.Add(semKey, new UniqueGenotypeDictionary()); //add the semKey and the uniqueGenoDictionary
            }
            // The key comes from the evolution's own dictionary, yet it is also used in the global
            // allGenotypes, whose Add throws ArgumentException if that key is already taken.
            int uniqueGentoypeKey = evolutionAllGenotypes[semKey].Add(gt);
            allGenotypes.Add(uniqueGentoypeKey, gt);
            // Later AddGenotype calls and WriteXml rely on UniqueKey matching this key.
            gt.UniqueKey = uniqueGentoypeKey;
            // Must come after the Add above, because createGenotypeData fetches the genotype
            // through evolutionAllGenotypes[semKey][gtKey].
            createGenotypeData(memKey, semKey, uniqueGentoypeKey);
            return uniqueGentoypeKey;
        }
        /// <summary>
        /// Dictionary.Add throws if the semKey already has an instrument, so call this once per
        /// evolution.
        /// </summary>
        public void intializeEvolutionOutput(Int32 semKey)
        {
            evolutionInstruments.Add(semKey, defaultInstrument);
        }
        /// <summary>
        /// The indexer adds the entry if missing and replaces it otherwise, so this works even
        /// without intializeEvolutionOutput.
        /// </summary>
        public void setInstrumentForEvolution(Int32 semKey, String instrument)
        {
            evolutionInstruments[semKey] = instrument;
        }

        /// <summary>
        /// Throws KeyNotFoundException for a semKey that was never given an instrument.
        /// </summary>
        public String instrumentForEvolution(Int32 semKey)
        {
            return evolutionInstruments[semKey];
        }

        /// <summary>
        /// Two lookups: semKey to instrument name, then name to note-range array; either one throws
        /// if its key is missing.
        /// </summary>
        public Int32[] instrumentRangeForEvolution(Int32 semKey)
        {
            return GeneratorConfiguration.NoteRanges[instrumentForEvolution(semKey)];
        }

        /// <summary>
        /// Empties only this evolution's dictionary; allGenotypes and the active dictionaries keep
        /// their entries, so GenotypeFromKey still finds them. It throws for an unknown semKey.
        /// </summary>
        public void purgeInactiveGenotypes(Int32 semKey)
        {
            evolutionAllGenotypes[semKey].Clear();
        }
        #endregion

        #region Genotype retrieval and storage
        /// <summary>
        /// Helper method to retrieve the Output from genotype (which is already generated).
        /// </summary>
        /// <param name="gt">Genotype</param>
        /// <returns>iTimelessData</returns>
        public iTimelessData OutputFromGenotype(Genotype gt)
        {
            // Relies on TimelessOutputKey having been set by createGenotypeData.
            return MaestroManager.SharedDataManager.getOutputData(gt.TimelessOutputKey);
        }
        /// <summary>
        /// Helper method to retrieve the genotype stored under a key.
        /// </summary>
        /// <param name="gtKey">Int</param>
        /// <returns>Genotype</returns>
        public Genotype GenotypeFromKey(int gtKey)
        {
            // Throws KeyNotFoundException for an unknown key.
            return allGenotypes[gtKey];
        }
        /// <summary>
        /// Helper method to retrieve the Output from genotype key (which is already generated).
        /// </summary>
        /// <param name="gtKey">Int</param>
        /// <returns>iTimelessData</returns>
        public iTimelessData OutputFromGenotypeKey(int gtKey)
        {
            // Same as OutputFromGenotype after resolving the key through allGenotypes.
            return MaestroManager.SharedDataManager.getOutputData(allGenotypes[gtKey].TimelessOutputKey);
        }
        public TimelessDataList OutputsFromGenoKeys(List<int> gtKeys)
        {
            // One entry per key, in the given order; a repeated key yields a repeated entry, and
            // an empty list yields an empty result.
            TimelessDataList retList = new TimelessDataList();
            foreach (int eachKey in gtKeys)
                retList.Add(OutputFromGenotypeKey(eachKey));
            return retList;
        }
        /// <summary>
        /// This similar function will compare parents (activeGenotypes) against a list.
        /// </summary>
        /// <param name="memKey"></param>
        /// <param name="semKey"></param>
        /// <param name="gt"></param>
        /// <returns></returns>
        public Int32 AddGenotype(Int32 memKey, Int32 semKey, Genotype gt)
        {
            // The first active genotype for a semKey creates that evolution's dictionary.
            if (!evolutionActiveGenotypes.ContainsKey(semKey)) //general idea is that if the semKey was not found in the list then add the semKey as well as the the genotype
            {
                evolutionActiveGenotypes.Add(semKey, new GenotypeDictionary());
            }
            // The ContainsKey check makes re-adding the same genotype a no-op instead of an
            // exception.
            if (!evolutionActiveGenotypes[semKey].ContainsKey(gt.UniqueKey))
                evolutionActiveGenotypes[semKey].Add(gt.UniqueKey, gt);

            double tmp = MasterEvolutionManager.SharedEvolutionManager.TotalMultiSongLength(memKey);

            // Returns the UniqueKey that initializeGenotype assigned; this method does not change
            // it.
            return gt.UniqueKey;
        }
        
        /// <summary>
        /// Hands the semKey, the total tick count and the start/end bounds to the genotype's output
        /// data.
        /// </summary>
        public void generateGenotypeData(int semKey, int gtKey, double totalTickCount, double start, double end)
        {
            OutputFromGenotypeKey(gtKey).timelessIntervalOutputs(semKey, totalTickCount, start, end);
        }
        #endregion

        /// <summary>
        /// Important method to add tte output data to the genotype. 
        /// </summary>
        /// <param name="memKey"></param>
        /// <param name="semKey"></param>
        /// <param name="gtKey"></param>
        private void createGenotypeData(Int32 memKey, Int32 semKey, Int32 gtKey)
        {
            // Builds pitch output for the genotype just stored in this evolution's dictionary.
            OutputTimelessData otd = new OutputTimelessData(evolutionAllGenotypes[semKey][gtKey], OutputType.Pitch, memKey, semKey, -1, -1);
            // The key returned by the data manager is stored on both the output object and the
            // genotype, linking genotype to output for every later lookup.
            otd.UniqueKey = MaestroManager.SharedDataManager.addOutputData(otd);
            evolutionAllGenotypes[semKey][gtKey].TimelessOutputKey = otd.UniqueKey;
        }
    }
}
