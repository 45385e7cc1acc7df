/*
 * Holds one evolvable individual made of two networks, rhythm and pitch, and routes copying,
 * mating, compatibility and mutation to those networks. Every keyed construction registers the
 * instance with the shared output manager for a unique key and draws an ID from a static counter
 * that steps by two. List order matters: the constructor puts rhythm at index 0 and pitch at index
 * 1, and compatibility, mating and the single-network mutate pair or pick networks by index. Two
 * separate XML formats exist: GetXML/LoadFromXML for LINQ to XML elements, and WriteXml/ReadXml
 * for IXmlSerializable, which also saves and restores keys, parents and the static counter.
 */
using PrinoZa;
using MaestroLibrary.MasterManagers;
using NEAT.Enums;
using NEAT.Evolution;
using NEAT.Mutators;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using NEAT.Networks;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Linq;
using System.Xml.Serialization;

namespace NEAT.Genetics
{
    /// <summary>
    /// CompareTo orders genotypes by fitness ascending, so a default sort puts the weakest first.
    /// </summary>
    public class Genotype : IComparable<Genotype>, INotifyPropertyChanged, IXmlSerializable
    {
        public static double LikeFitness = 40;
        public static double DislikeFitness = 0;

        private int uniqueKey = -1;
        public int UniqueKey {
            get { return uniqueKey; }
            set { uniqueKey = value; }
        }
        public Genotype Parent1 = null;
        public Genotype Parent2 = null;
        private double elapsedTimeCreating = 0;
        public double TimeForCreation {
            get { return elapsedTimeCreating; }
            set { elapsedTimeCreating = value; }
        }
        /// <summary>
        /// Shared by every instance and seeded only once, by the first keyed constructor, from the
        /// current millisecond, so there are only 1000 possible seeds.
        /// </summary>
        public static System.Random rnd = null;

        private int uniqueOutputKey;
        private int eKey;
        private int mKey;
        private List<GenotypeNetwork> _genotypeNetworks;

        private double truncationSelectionFactor = 0.3;
        public double TruncationSelectionFactor {
            get { return truncationSelectionFactor; }
            set { truncationSelectionFactor = value; }
        }

        private double disjoinFactor = 1.0;
        public double DisjoinFactor {
            get { return disjoinFactor; }
            set { disjoinFactor = value; }
        }

        private double excessFactor = 1.0;
        public double ExcessFactor {
            get { return excessFactor; }
            set { excessFactor = value; }
        }

        private int sum = 0;

        public SpeciesRep SpeciesRep=null;

        public event PropertyChangedEventHandler PropertyChanged;
        private double fitness = 0;
        public double Fitness {
            get { return fitness; }
            // Raises PropertyChanged on every assignment, even when the value is unchanged, and
            // CreateCopy and ReadXml assign through this property, so subscribers are notified
            // then too.
            set { fitness = value; if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs("Fitness")); }
        }

        /// <summary>
        /// After a reset the next keyed genotype gets ID 1 again, so IDs from before the reset can
        /// repeat.
        /// </summary>
        public static void resetGenoCounter()
        {
            genotypeCounter = 1;
        }

        public int TimelessOutputKey
        {
            get { return uniqueOutputKey; }
            set { uniqueOutputKey = value; }
        }

        public int GenotypeID {
            get { return genotypeID; }
            set { genotypeID = value; }
        }
        /// <summary>
        /// Offsets the ID by ControlTag, for example genotype ID 7 with ControlTag 100 gives 107.
        /// </summary>
        public int ControlID {
            get { return genotypeID + ControlTag; }
        }

        public int SEvolutionKey {
            get { return eKey; }
            set { eKey = value; }
        }
        public int MEvolutionKey {
            get { return mKey; }
            set { mKey = value; }
        }
        public List<GenotypeNetwork> GenotypeNetworks {
            get { return _genotypeNetworks; }
            set { _genotypeNetworks = value; }
        }

        /// <summary>
        /// First throws when the list has no rhythm network, and Where throws when the list is
        /// still null, as it is after the parameterless constructor.
        /// </summary>
        public GenotypeNetwork RhythmNetwork
        {
            get { return GenotypeNetworks.Where(n => n.Type == GenotypeNetworkType.Rhythm).First(); }
        }
        public GenotypeNetwork PitchNetwork
        {
            get { return GenotypeNetworks.Where(n => n.Type == GenotypeNetworkType.Pitch).First(); }
        }


        /// <summary>
        /// A null rhs throws NullReferenceException, because rhs.Fitness is read without a check.
        /// </summary>
        public int CompareTo(Genotype rhs)
        {
            return Fitness.CompareTo(rhs.Fitness);
        }

        private int genotypeID = 0;
        public int ControlTag = 0;
        public int MaxNodeDepth = 10;
        /// <summary>
        /// XmlSerializer needs a parameterless constructor. This one registers nothing and leaves
        /// the network list null, so ReadXml or LoadFromXML must fill the instance before the
        /// network properties are used.
        /// </summary>
        public Genotype()
        { }
        /// <summary>
        /// The manager gets this instance before any field is set, so it holds a half-built object
        /// during that call. The counter advances by two for each genotype: after a reset the first
        /// one gets ID 1 and the next gets 3. Both networks start with network ID -100 and are
        /// added rhythm first, pitch second, the order that index-based pairing elsewhere relies
        /// on.
        /// </summary>
        public Genotype(int memKey, int semKey)
        {
            uniqueKey = MasterOutputManager.SharedOutputManager.initializeGenotype(memKey, semKey, this);

            eKey = semKey;
            mKey = memKey;
            if (rnd == null)
                rnd = new System.Random(DateTime.Now.Millisecond);
            _genotypeNetworks = new List<GenotypeNetwork>();
            GenotypeNetwork rhythmNetwork = new GenotypeNetwork(GenotypeNetworkType.Rhythm, -100);
            GenotypeNetwork pitchNetwork = new GenotypeNetwork(GenotypeNetworkType.Pitch, -100);
            _genotypeNetworks.Add(rhythmNetwork);
            _genotypeNetworks.Add(pitchNetwork);
            genotypeID = genotypeCounter;
            rhythmNetwork.GenotypeID = GenotypeID;
            pitchNetwork.GenotypeID = GenotypeID;
            genotypeCounter += 2;
        }
        /// <summary>
        /// A value of -1 for either key keeps this genotype's own key. The new Genotype registers
        /// its own unique key and takes a new counter ID. Its two empty constructor networks are
        /// then replaced by copies tagged with that ID. Only MaxNodeDepth and Fitness carry over;
        /// parents, ControlTag, SpecialName and creation time do not.
        /// </summary>
        public Genotype CreateCopy(int newMKey = -1, int newEKey = -1)
        {
            int teKey = eKey;
            if (newEKey != -1) teKey = newEKey;
            int tmKey = mKey;
            if (newMKey != -1)
            {
                tmKey = newMKey;
            }
            Genotype gc = new Genotype(tmKey, teKey); gc.MaxNodeDepth = MaxNodeDepth;
            gc._genotypeNetworks = new List<GenotypeNetwork>();

            foreach (GenotypeNetwork g in _genotypeNetworks)
            {
                gc._genotypeNetworks.Add(g.CreateCopy(gc.genotypeID));
            }
            gc.Fitness = Fitness;
            return gc;
        }
        /// <summary>
        /// Builds a copy from the two given networks in rhythm then pitch order, keeping this
        /// genotype's keys. Fitness is not copied, so it stays 0.
        /// </summary>
        public Genotype CreateCopy(GenotypeNetwork gnRhythm, GenotypeNetwork gnPitch)
        {
            Genotype gc = new Genotype(mKey, eKey); gc.MaxNodeDepth = MaxNodeDepth;
            gc._genotypeNetworks = new List<GenotypeNetwork>();
            gc._genotypeNetworks.Add(gnRhythm.CreateCopy(gc.GenotypeID));
            gc._genotypeNetworks.Add(gnPitch.CreateCopy(gc.genotypeID));
            return gc;
        }
        /// <summary>
        /// Reads the element shape that GetXML produces. Fitness and keys are left as they were.
        /// maxDepth and id must be present or reading fails; creationTime is optional. Descendants
        /// searches at any depth, so the networks wrapper is not needed. Nodes are loaded before
        /// connections even though GetXML writes connections first, because each connection looks
        /// up its end nodes by ID among the nodes already read; a missing ID makes First throw.
        /// </summary>
        public void LoadFromXML(System.Xml.Linq.XElement element)
        {
            //get the networks

            _genotypeNetworks = new List<GenotypeNetwork>();
            MaxNodeDepth = int.Parse(element.Attribute("maxDepth").Value);
            genotypeID = int.Parse(element.Attribute("id").Value);
            if(element.Attribute("creationTime")!=null)
            elapsedTimeCreating = XmlConvert.ToDouble(element.Attribute("creationTime").Value);
            foreach (System.Xml.Linq.XElement netElement in element.Descendants("network"))
            {
                GenotypeNetwork gn = new GenotypeNetwork((GenotypeNetworkType)Enum.Parse(typeof(GenotypeNetworkType), netElement.Attribute("type").Value), int.Parse(netElement.Attribute("id").Value));
                foreach (System.Xml.Linq.XElement nodeElement in netElement.Descendants("node"))
                {
                    NodeGene node = new NodeGene(uint.Parse(nodeElement.Attribute("id").Value),
                        (NetworkNodeType)Enum.Parse(typeof(NetworkNodeType), nodeElement.Attribute("type").Value),
                        (NodeActivationType)Enum.Parse(typeof(NodeActivationType), nodeElement.Attribute("activationType").Value),
                        XmlConvert.ToDouble(nodeElement.Attribute("Row").Value));
                    node.TimelessID = int.Parse(nodeElement.Attribute("TimelessID").Value);
                    node.PitchNodePurpose = (PitchNodePurpose)Enum.Parse(typeof(PitchNodePurpose), nodeElement.Attribute("pitchNodePurpose").Value);
                    gn.NodesList.Add(node);
                }
                foreach (System.Xml.Linq.XElement connectElement in netElement.Descendants("connection"))
                {
                    ConnectGene cg = new ConnectGene(
                        gn.NodesList.First(n => n.ID == uint.Parse(connectElement.Attribute("inputNodeId").Value)),
                        gn.NodesList.First(n => n.ID == uint.Parse(connectElement.Attribute("outputNodeId").Value)),
                        XmlConvert.ToDouble(connectElement.Attribute("weight").Value),
                        bool.Parse(connectElement.Attribute("enabled").Value),
                        uint.Parse(connectElement.Attribute("innovationId").Value)
                        );
                    gn.ConnectList.Add(cg);
                }
                _genotypeNetworks.Add(gn);
            }
        }



        /// <summary>
        /// Each network is written with its connections before its nodes. XAttribute formats
        /// numbers with XML rules, so LoadFromXML can read the doubles back with XmlConvert.
        /// </summary>
        public System.Xml.Linq.XElement GetXML()
        {
            // Writes no fitness; output of this method cannot round-trip through ReadXml, which
            // needs the genotypeCounter attribute.
            XElement genotypeXmlElement = new XElement("genotype", new XAttribute("maxDepth", MaxNodeDepth), new XAttribute("id", genotypeID), new XAttribute("creationTime", elapsedTimeCreating));
            XElement networksXmlElement = new XElement("networks");
            foreach(GenotypeNetwork genotypeNetwork in _genotypeNetworks)
            {
                XElement netXmlElement = new XElement("network", new XAttribute("type", genotypeNetwork.Type), new XAttribute("id", genotypeNetwork.GenotypeNetworkID));
                XElement connectionsXmlElement = new XElement("connections");
                foreach (ConnectGene connectGene in genotypeNetwork.ConnectList)
                {
                    connectionsXmlElement.Add(
                        new XElement("connection", 
                            new XAttribute("innovationId", connectGene.InnovID), 
                            new XAttribute("inputNodeId", connectGene.InNode.ID), 
                            new XAttribute("outputNodeId", connectGene.OutNode.ID), 
                            new XAttribute("weight", connectGene.Weight), 
                            new XAttribute("enabled", connectGene.IsEnabled)));
                }
                XElement nodeXmlElement = new XElement("nodes");
                foreach (NodeGene nodeGene in genotypeNetwork.NodesList)
                {
                    nodeXmlElement.Add(
                        new XElement("node", 
                            new XAttribute("id", nodeGene.ID), 
                            new XAttribute("type", nodeGene.NodeType), 
                            new XAttribute("activationType", nodeGene.ActivationType), 
                            new XAttribute("Row", nodeGene.Row), 
                            new XAttribute("TimelessID", nodeGene.TimelessID), 
                            new XAttribute("pitchNodePurpose", nodeGene.PitchNodePurpose)));
                }
                netXmlElement.Add(connectionsXmlElement);
                netXmlElement.Add(nodeXmlElement);
                networksXmlElement.Add(netXmlElement);
            }
            genotypeXmlElement.Add(networksXmlElement);
            return genotypeXmlElement;
        }

        /// <summary>
        /// Returns null, as IXmlSerializable expects from implementers.
        /// </summary>
        public XmlSchema GetSchema() { return null; }
        /// <summary>
        /// Writes its own genotype element around everything, and ReadXml stops when it reaches
        /// that element's end tag. Inside each network, nodes come before connections, because
        /// ReadXml resolves a connection's end nodes from nodes it has already read. Parents are
        /// saved only as their unique keys.
        /// </summary>
        public void WriteXml(System.Xml.XmlWriter writer)
        {
            writer.WriteStartElement("genotype");
            
            // Doubles are written with XmlConvert, as ReadXml parses them with XML rules in any
            // culture.
            writer.WriteAttributeString("Fitness", XmlConvert.ToString(Fitness));
            writer.WriteAttributeString("maxDepth", MaxNodeDepth.ToString());
            writer.WriteAttributeString("id", genotypeID.ToString());
            writer.WriteAttributeString("creationTime", XmlConvert.ToString(elapsedTimeCreating));

            writer.WriteAttributeString("SingleEvoKey", SEvolutionKey.ToString());
            writer.WriteAttributeString("MultiEvoKey", mKey.ToString());
            writer.WriteAttributeString("UniqueOutputKey", uniqueOutputKey.ToString());
            writer.WriteAttributeString("UniqueKey", uniqueKey.ToString());

            // The static counter is saved so that ReadXml can restore it and later genotypes do
            // not reuse IDs handed out before saving.
            writer.WriteAttributeString("genotypeCounter", genotypeCounter.ToString());
            if (Parent1 != null)
                writer.WriteAttributeString("Parent1Key", Parent1.uniqueKey.ToString());
            if (Parent2 != null)
                writer.WriteAttributeString("Parent2Key", Parent2.uniqueKey.ToString());

            writer.WriteStartElement("networks");

            foreach (GenotypeNetwork genotypeNetwork in _genotypeNetworks)
            {
                writer.WriteStartElement("network");
                writer.WriteAttributeString("type", genotypeNetwork.Type.ToString());
                writer.WriteAttributeString("id", genotypeNetwork.GenotypeNetworkID.ToString());

                writer.WriteStartElement("nodes");
                foreach (NodeGene nodeGene in genotypeNetwork.NodesList)
                {
                    writer.WriteStartElement("node");
                    writer.WriteAttributeString("id", nodeGene.ID.ToString());
                    writer.WriteAttributeString("type", nodeGene.NodeType.ToString());
                    writer.WriteAttributeString("activationType", nodeGene.ActivationType.ToString());
                    writer.WriteAttributeString("Row", XmlConvert.ToString(nodeGene.Row));
                    writer.WriteAttributeString("TimelessID", nodeGene.TimelessID.ToString());
                    writer.WriteAttributeString("pitchNodePurpose", nodeGene.PitchNodePurpose.ToString());
                    writer.WriteEndElement();
                }

                writer.WriteEndElement();

                writer.WriteStartElement("connections");
                foreach (ConnectGene connectGene in genotypeNetwork.ConnectList)
                {
                    writer.WriteStartElement("connection");
                    writer.WriteAttributeString("innovationId", connectGene.InnovID.ToString());
                    writer.WriteAttributeString("inputNodeId", connectGene.InNode.ID.ToString());
                    writer.WriteAttributeString("outputNodeId", connectGene.OutNode.ID.ToString());
                    writer.WriteAttributeString("weight", XmlConvert.ToString(connectGene.Weight));
                    writer.WriteAttributeString("enabled", connectGene.IsEnabled.ToString());
                    writer.WriteEndElement();
                }

                writer.WriteEndElement();
                writer.WriteEndElement();
            }

            writer.WriteEndElement();
            writer.WriteEndElement();

        }

        /// <summary>
        /// Expects the reader to be on the genotype start element. maxDepth, id and genotypeCounter
        /// are read without checking that they exist; the other attributes are optional and keep
        /// their current values when absent.
        /// </summary>
        public void ReadXml(System.Xml.XmlReader reader)
        {
            _genotypeNetworks = new List<GenotypeNetwork>();

            if (reader.MoveToAttribute("Fitness"))
                Fitness = reader.ReadContentAsDouble();

            reader.MoveToAttribute("maxDepth");
            MaxNodeDepth = reader.ReadContentAsInt();

            reader.MoveToAttribute("id");
            genotypeID = reader.ReadContentAsInt();

            if( reader.MoveToAttribute("creationTime"))
            elapsedTimeCreating = reader.ReadContentAsDouble();

            if( reader.MoveToAttribute("SingleEvoKey"))
            SEvolutionKey =  reader.ReadContentAsInt();

            if( reader.MoveToAttribute("MultiEvoKey"))
            mKey = reader.ReadContentAsInt();

            if(reader.MoveToAttribute("UniqueKey"))
            UniqueKey = reader.ReadContentAsInt();

            if(reader.MoveToAttribute("UniqueOutputKey"))
            uniqueOutputKey = reader.ReadContentAsInt();

            // Parents are resolved through the shared manager by key, so they must already be
            // registered there when this genotype is read.
            if (reader.MoveToAttribute("Parent1Key"))
                Parent1 = MasterOutputManager.SharedOutputManager.GenotypeFromKey(reader.ReadContentAsInt());
            if (reader.MoveToAttribute("Parent2Key"))
                Parent2 = MasterOutputManager.SharedOutputManager.GenotypeFromKey(reader.ReadContentAsInt());

            // Overwrites the counter used by every genotype, not just this one.
            reader.MoveToAttribute("genotypeCounter");
            genotypeCounter = reader.ReadContentAsInt();

            GenotypeNetwork gn = null;

            // Child elements are handled flat, whatever their depth. Container elements are
            // ignored, and each node or connection is attached to gn, the most recently opened
            // network.
            while (reader.Read())
            {
                if (reader.IsStartElement()) { 
                    switch (reader.Name)
                    {
                        case "networks":
                            break;
                        case "network":
                            reader.MoveToAttribute("type");
                            GenotypeNetworkType type = (GenotypeNetworkType)Enum.Parse(typeof(GenotypeNetworkType), reader.ReadContentAsString());

                            reader.MoveToAttribute("id");
                            int id = reader.ReadContentAsInt();
                            gn = new GenotypeNetwork(type, id);
                            _genotypeNetworks.Add(gn);
                            break;
                        case "connections":
                            break;
                        case "connection":
                            uint inID; int outID;

                            reader.MoveToAttribute("inputNodeId");
                            inID = (uint)reader.ReadContentAsInt();

                            reader.MoveToAttribute("outputNodeId");
                            outID = reader.ReadContentAsInt();

                            reader.MoveToAttribute("weight");
                            double weight = reader.ReadContentAsDouble();

                            reader.MoveToAttribute("enabled");
                            bool isEnabled = bool.Parse(reader.ReadContentAsString());

                            reader.MoveToAttribute("innovationId");
                            uint innovId = (uint)reader.ReadContentAsInt();

                            // Both end nodes must already be in the current network, or First
                            // throws. For this reason nodes have to precede connections within
                            // each network.
                            ConnectGene connectGene = new ConnectGene(gn.NodesList.Where(n => n.ID == inID).First(), gn.NodesList.Where(n => n.ID == outID).First(), weight, isEnabled, innovId);
                            gn.ConnectList.Add(connectGene);


                            break;
                        case "nodes":
                            break;
                        case "node":
                            reader.MoveToAttribute("id");
                            uint nid = (uint)reader.ReadContentAsInt();

                            // Older files may lack TimelessID; such nodes get -1.
                            int timelessId = -1;
                            if (reader.MoveToAttribute("TimelessID"))
                                timelessId = reader.ReadContentAsInt();

                            reader.MoveToAttribute("type");
                            NetworkNodeType nodeType = (NetworkNodeType)Enum.Parse(typeof(NetworkNodeType), reader.ReadContentAsString());

                            reader.MoveToAttribute("activationType");
                            NodeActivationType activationFunc = (NodeActivationType)Enum.Parse(typeof(NodeActivationType), reader.ReadContentAsString());

                            // When Row is missing, it is inferred from the node type: Sensor 0,
                            // Hidden 1.5, any other type 2.
                            double row = 0;
                            if (reader.MoveToAttribute("Row"))
                                row = reader.ReadContentAsDouble();
                            else
                            {
                                if (nodeType == NetworkNodeType.Hidden)
                                    row = 1.5;
                                else if(nodeType == NetworkNodeType.Sensor)
                                    row =  0;
                                else
                                    row = 2;
                            }
                            NodeGene node = new NodeGene(nid, nodeType, activationFunc, row);

                            reader.MoveToAttribute("pitchNodePurpose");
                            string purpose = reader.ReadContentAsString();
                            
                            // The stored name "Volume" is read as NewNote; any other name must
                            // match a PitchNodePurpose member or Enum.Parse throws.
                            if (purpose == "Volume")
                                node.PitchNodePurpose = (PitchNodePurpose)Enum.Parse(typeof(PitchNodePurpose), "NewNote");
                            else
                                node.PitchNodePurpose = (PitchNodePurpose)Enum.Parse(typeof(PitchNodePurpose), purpose);

                            node.TimelessID = timelessId;
                            gn.NodesList.Add(node);

                            break;
                    }
                }
                // Returns on the genotype end tag, leaving the reader positioned there.
                if (reader.NodeType == XmlNodeType.EndElement)
                    if (reader.Name == "genotype")
                    {
                        return;
                    }
            }
        }
        /// <summary>
        /// Shared across all genotypes and starts at 1. The constructor, resetGenoCounter and
        /// ReadXml all change it.
        /// </summary>
        private static int genotypeCounter=1;

        /// <summary>
        /// Returns one value per network pair matched by index, rhythm then pitch. A genotype
        /// compared with itself gets {0, 0} without any network call. Both genotypes need their
        /// networks in the same order, and more than two networks would overflow the two-slot
        /// array.
        /// </summary>
        public double[] GetCompatibility(Genotype g2)
        {
            double[] compats = new double[2];
            if (g2 == this)
            {
                return compats;
            }

            for (int i = 0; i < GenotypeNetworks.Count; i++)
            {
                compats[i] = GenotypeNetworks[i].GetCompatibility(g2.GenotypeNetworks[i]);
            }
            return compats;
        }

        /// <summary>
        /// The child gets its own registration and ID. holdEvolution[0] freezes rhythm and
        /// holdEvolution[1] freezes pitch. A frozen network is copied only from this genotype,
        /// ignoring g2, while the other networks are mated with g2's network at the same index.
        /// Parent1 and Parent2 are not set here.
        /// </summary>
        public Genotype Mate(MateMethod method, Genotype g2, double fitness1, double fitness2, bool[] holdEvolution)
        {
            List<GenotypeNetwork> newNetworks = new List<GenotypeNetwork>();

            Genotype child = new Genotype(mKey, eKey);
            for (int i = 0; i < _genotypeNetworks.Count; i++)
            {
                if (_genotypeNetworks[i].Type == GenotypeNetworkType.Pitch && holdEvolution[1])
                    newNetworks.Add(_genotypeNetworks[i].CreateCopy(child.GenotypeID));
                else if (_genotypeNetworks[i].Type == GenotypeNetworkType.Rhythm && holdEvolution[0])
                    newNetworks.Add(_genotypeNetworks[i].CreateCopy(child.GenotypeID));
                else
                    newNetworks.Add(_genotypeNetworks[i].Mate(method, g2._genotypeNetworks[i], fitness1, fitness2, child.GenotypeID, holdEvolution));
            }
            child._genotypeNetworks = newNetworks;

            return child;
        }

        private string specialName;
        public string SpecialName
        {
            get { return specialName; }
            set { specialName = value; }
        }

        /// <summary>
        /// With SpecialName null, string concatenation treats it as empty, giving ": " followed by
        /// the full type name.
        /// </summary>
        public override string ToString()
        {
            return this.SpecialName + ": " + base.ToString();
        }

        /// <summary>
        /// Returns uint.MaxValue for an empty list.
        /// </summary>
        private uint getSmallestNodeID(List<NodeGene> nodeGeneList)
        {
            uint i = uint.MaxValue;

            foreach (NodeGene g in nodeGeneList)
            {
                if (g.ID < i)
                {
                    i = g.ID;
                }
            }

            return i;
        }

        /// <summary>
        /// Returns 0 for an empty list, and also when every node ID is 0.
        /// </summary>
        private uint getLargestNodeID(List<NodeGene> nodeGeneList)
        {
            uint i = 0;

            foreach (NodeGene g in nodeGeneList)
            {
                if (g.ID > i)
                {
                    i = g.ID;
                }
            }

            return i;
        }
        /// <summary>
        /// On a tie, returns y.
        /// </summary>
        private int getLarger(int x, int y)
        {
            if (x > y)
            {
                return x;
            }
            else
            {
                return y;
            }
        }

        /// <summary>
        /// On a tie, returns x.
        /// </summary>
        private int getSmaller(int x, int y)
        {
            if (x > y)
            {
                return y;
            }
            else
            {
                return x;
            }
        }

        /// <summary>
        /// Works on the genotype passed in, not on this instance. Each network gets its own
        /// starting key, 1 for the first and 1001 for the second.
        /// </summary>
        public void SetupInitialNetwork(Genotype genotype, InnovationManager innovationMan)
        {
            uint startingKey = 1;
            foreach (GenotypeNetwork gn in genotype._genotypeNetworks)
            {
                gn.SetupInitialNetwork(genotype.MEvolutionKey, genotype.SEvolutionKey, genotype.UniqueKey, innovationMan, startingKey);
                startingKey += 1000;
            }
        }

        /// <summary>
        /// Mutates every network; the SETUP flag is not read.
        /// </summary>
        public void Mutate(InnovationManager innovationManager, IMutator mutator, bool[] holdEvolution, bool SETUP)
        {
            foreach (GenotypeNetwork gn in _genotypeNetworks)
            {
                mutator.Mutate(gn, innovationManager, holdEvolution);
            }
        }

        /// <summary>
        /// Mutates exactly one network, chosen 50/50: index 0 (rhythm, in constructor order) or
        /// index 1 (pitch). It uses a new local Random rather than the shared static one.
        /// </summary>
        public void Mutate(InnovationManager innovationManager, IMutator mutator, bool[] holdEvolution)
        {
            Random rnd = new Random();
            if (rnd.NextDouble() < 0.5)
                mutator.Mutate(_genotypeNetworks[0], innovationManager, holdEvolution);
            else
                mutator.Mutate(_genotypeNetworks[1], innovationManager, holdEvolution);
        }
    }
}
