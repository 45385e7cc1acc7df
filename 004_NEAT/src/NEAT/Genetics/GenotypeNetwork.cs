/*
 * Stores one evolvable network genome as node genes, keyed by ID, and connection genes, keyed by
 * innovation number, that link node objects of the same genome. SetupInitialNetwork builds a
 * starting genome that joins every sensor to every output. Mate aligns two parents' connections by
 * innovation number to build a child, and GetCompatibility scores how far two genomes differ so
 * they can be grouped. AddNodeGene and AddConnectGene reject repeated IDs and connections whose
 * endpoints are not in NodesList, so nodes must be added before the connections that use them. All
 * instances share one static Random.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PrinoZa;
using PrinoZa.Base;
using PrinoZa.TimelessData;
using MaestroLibrary.MasterManagers;
using MaestroLibrary.Sequencing;
using MaestroLibrary.Settings;
using MaestroLibrary.TimelessData;
using NEAT.Enums;
using NEAT.Evolution;
using NEAT.Exceptions;
using NEAT.Networks;

namespace NEAT.Genetics
{
    public class GenotypeNetwork
    {
        /// <summary>
        /// The public setters replace the lists wholesale. Calling Add on the lists directly skips
        /// the ID and endpoint checks in AddNodeGene and AddConnectGene.
        /// </summary>
        public List<NodeGene> NodesList { get; set; }
        public List<ConnectGene> ConnectList { get; set; }

        /// <summary>
        /// Recounted by scanning NodesList on every read.
        /// </summary>
        public int InputCount
        {
            get { return NodesList.Count(p => p.NodeType == NetworkNodeType.Sensor); }
        }

        public int OutputCount
        {
            get { return NodesList.Count(p => p.NodeType == NetworkNodeType.Output); }
        }

        public int GenotypeNetworkID { get; set; }
        public GenotypeNetworkType Type { get; set; }

        public int GenotypeSize
        {
            get { return ConnectList.Count + NodesList.Count; }
        }

        /// <summary>
        /// Only the factors of the genome whose GetCompatibility is called are used, and the other
        /// genome's factors are ignored. Both default to 1.0, and CreateCopy does not carry them
        /// over.
        /// </summary>
        public double DisjoinFactor
        {
            get { return disjoinFactor; }
            set { disjoinFactor = value; }
        }

        public double ExcessFactor
        {
            get { return excessFactor; }
            set { excessFactor = value; }
        }

        private double disjoinFactor = 1.0;
        private double excessFactor = 1.0;

        public SpeciesRep SpeciesRep = null;
        public int GenotypeID = -1;
        public double Fitness = 0.0;
        /// <summary>
        /// A child inherits this from the fitter parent, and CreateCopy carries it over.
        /// </summary>
        public int MaxNodeDepth = 10;

        /// <summary>
        /// Created by the first constructor call and shared by every instance afterwards. It is
        /// seeded from the current millisecond (0..999), so only a thousand distinct sequences are
        /// possible.
        /// </summary>
        public static Random rnd = null;

        public GenotypeNetwork(GenotypeNetworkType type, int genotypeID)
        {
            if (rnd == null)
                rnd = new Random(DateTime.Now.Millisecond);
            NodesList = new List<NodeGene>();
            ConnectList = new List<ConnectGene>();
            Type = type;
            GenotypeID = genotypeID;
        }

        /// <summary>
        /// Builds a child from this genome (parent1) and gn2. holdEvolution[0] applies to Rhythm
        /// genomes and [1] to Pitch genomes; when the relevant flag is set, the child follows
        /// parent1 instead of mixing genes. The child gets fresh node and connection objects, and
        /// the parents are not changed.
        /// </summary>
        public GenotypeNetwork Mate(MateMethod method, GenotypeNetwork gn2, double fitness1, double fitness2, int genotypeIDForChild, bool[] holdEvolution)
        {
            if (gn2 == null)
                throw new GAException("Second parent defined by g2 is null.");
            if (gn2.Type != Type)
                throw new Exception("Oops");

            bool hold = false;
            if ((Type == GenotypeNetworkType.Rhythm && holdEvolution[0]) || (Type == GenotypeNetworkType.Pitch && holdEvolution[1]))
            {
                hold = true;
            }

            // Debug.WriteLine is compiled only in DEBUG builds, together with its argument
            // evaluation, so these counts cost nothing in release builds.
            Debug.WriteLine(string.Format("Mating networks ... method={0}, inputs1={1}, outputs1={2}, inputs2={3}, outputs2={4} ... fitnesses: {5},{6}",
                method,
                NodesList.Count(node => node.NodeType == NetworkNodeType.Sensor),
                NodesList.Count(node => node.NodeType == NetworkNodeType.Output),
                gn2.NodesList.Count(node => node.NodeType == NetworkNodeType.Sensor),
                gn2.NodesList.Count(node => node.NodeType == NetworkNodeType.Output),
                fitness1, fitness2));

            GenotypeNetwork parent1 = this;
            GenotypeNetwork child = new GenotypeNetwork(parent1.Type, genotypeIDForChild);
            // Decided by the Fitness fields, not by the fitness1 and fitness2 arguments used for
            // unmatched genes below. On a tie, gn2 counts as fitter.
            GenotypeNetwork fitterParent = parent1.Fitness > gn2.Fitness ? parent1 : gn2;

            // An empty connection list yields uint.MaxValue as smallest and 0 as largest, so the
            // other parent sets the range; if both lists are empty, start exceeds end and no
            // connections are copied. For example, IDs {3,5,8} and {3,4,9} give the range 3..9.
            uint smallest1 = getSmallestConnectionID(parent1.ConnectList);
            uint smallest2 = getSmallestConnectionID(gn2.ConnectList);
            uint largest1 = getLargestConnectionID(parent1.ConnectList);
            uint largest2 = getLargestConnectionID(gn2.ConnectList);
            uint start = Math.Min(smallest1, smallest2);
            uint end = Math.Max(largest1, largest2);

            // Both tables are keyed by boxed uint innovation numbers and looked up with the uint
            // x. Hashtable returns null for a missing key, which the loop reads as the gene being
            // absent from that parent. A repeated innovation number keeps only the last gene.
            Hashtable connections1 = getConHashTable(parent1.ConnectList);
            Hashtable connections2 = getConHashTable(gn2.ConnectList);

            child.Type = Type;
            child.MaxNodeDepth = fitterParent.MaxNodeDepth;

            // Bias and output nodes are added first so the connection copies below can find them
            // by ID. The child gets copies, so mutating it leaves the parents unchanged.
            GenotypeNetwork nodeSource = hold ? parent1 : fitterParent;
            // Sensor and hidden nodes are not copied here; they enter the child only through
            // addConnectionGene, so a node that no inherited connection touches is left out.
            foreach (NodeGene node in nodeSource.NodesList.Where(node => node.NodeType == NetworkNodeType.Bias || node.NodeType == NetworkNodeType.Output))
            {
                child.AddNodeGene(copyNodeGene(node, node.Row));
            }

            // Every innovation number in the range is visited, including gaps that neither parent
            // has, and no branch acts on those gaps.
            for (uint x = start; x <= end; x++)
            {
                object gene1 = connections1[x];
                object gene2 = connections2[x];

                // For genes in both parents, hold keeps parent1's gene, and MultiPoint picks one
                // parent's gene, taking con1 when NextDouble() exceeds 0.5. MultiPointAvg picks
                // the same way for endpoints and the enabled flag but uses the mean weight, so 0.4
                // and -0.2 give 0.1.
                if (gene1 != null && gene2 != null)
                {
                    if (hold)
                    {
                        ConnectGene con1 = (ConnectGene)gene1;
                        addConnectionGene(child, con1, con1.Weight, con1.IsEnabled, con1.InnovID, this);
                    }
                    else if (method == MateMethod.MultiPoint)
                    {
                        ConnectGene con1 = (ConnectGene)gene1;
                        ConnectGene con2 = (ConnectGene)gene2;
                        double choice = rnd.NextDouble();
                        if (choice > 0.5)
                            addConnectionGene(child, con1, con1.Weight, con1.IsEnabled, con1.InnovID, fitterParent);
                        else
                            addConnectionGene(child, con2, con2.Weight, con2.IsEnabled, con2.InnovID, fitterParent);
                    }
                    else if (method == MateMethod.MultiPointAvg)
                    {
                        ConnectGene con1 = (ConnectGene)gene1;
                        ConnectGene con2 = (ConnectGene)gene2;
                        double choice = rnd.NextDouble();
                        double avgWeight = (con1.Weight + con2.Weight) / 2.0;
                        if (choice > 0.5)
                            addConnectionGene(child, con1, avgWeight, con1.IsEnabled, con1.InnovID, fitterParent);
                        else
                            addConnectionGene(child, con2, avgWeight, con2.IsEnabled, con2.InnovID, fitterParent);
                    }
                    else
                    {
                        // Reached only at a matching gene, so with an unsupported method and no
                        // shared innovation numbers the child is still returned.
                        throw new GAException("Unhandled mating type : " + method.ToString());
                    }
                }
                else if (gene1 != null && gene2 == null)
                {
                    // Genes only in parent1 are kept under hold or when fitness1 >= fitness2. With
                    // equal fitness, the unmatched genes of both parents are inherited.
                    if (hold)
                    {
                        ConnectGene con1 = (ConnectGene)gene1;
                        addConnectionGene(child, con1, con1.Weight, con1.IsEnabled, con1.InnovID, this);
                    }
                    else if (fitness1 >= fitness2)
                    {
                        ConnectGene con1 = (ConnectGene)gene1;
                        addConnectionGene(child, con1, con1.Weight, con1.IsEnabled, con1.InnovID, fitterParent);
                    }
                }
                else if (gene1 == null && gene2 != null)
                {
                    // Genes only in gn2 are taken when fitness2 >= fitness1, and this branch does
                    // not check hold.
                    if (fitness2 >= fitness1)
                    {
                        ConnectGene con2 = (ConnectGene)gene2;
                        addConnectionGene(child, con2, con2.Weight, con2.IsEnabled, con2.InnovID, fitterParent);
                    }
                }
            }

            return child;
        }

        /// <summary>
        /// Sums the excess and disjoint counts over node IDs and innovation numbers, the mismatched
        /// activation types of shared nodes, and the mean weight difference of shared connections.
        /// A genome compared with itself scores 0.
        /// </summary>
        public double GetCompatibility(GenotypeNetwork g2)
        {
            if ((object)g2 == (object)this)
                return 0.0;

            GenotypeNetwork g1 = this;

            uint smallestNode1 = getSmallestNodeID(g1.NodesList);
            uint smallestNode2 = getSmallestNodeID(g2.NodesList);
            uint largestNode1 = getLargestNodeID(g1.NodesList);
            uint largestNode2 = getLargestNodeID(g2.NodesList);
            uint nodeStart = Math.Min(smallestNode1, smallestNode2);
            uint nodeEnd = (uint)getLarger((int)largestNode1, (int)largestNode2);
            // An ID that only one genome has is disjoint if it is below the smaller of the two
            // largest IDs, and excess otherwise. For example, nodes {1,2,3,5} and {1,2,4,7,8} give
            // a threshold of 5, so 3 and 4 are disjoint and 5, 7 and 8 are excess. A genome with
            // no nodes has a largest ID of 0, so every unmatched node counts as excess.
            uint nodeExcessStart = (uint)getSmaller((int)largestNode1, (int)largestNode2);

            Hashtable nodes1 = getNodeHashTable(g1.NodesList);
            Hashtable nodes2 = getNodeHashTable(g2.NodesList);

            uint nodeExcess = 0;
            uint nodeDisjoint = 0;
            double nodeDiff = 0.0;

            uint x = nodeStart;
            for (; x <= nodeEnd; x++)
            {
                object node1 = nodes1[x];
                object node2 = nodes2[x];
                if (node1 != null && node2 != null)
                {
                    NodeGene n1 = (NodeGene)node1;
                    NodeGene n2 = (NodeGene)node2;
                    // A matching node adds one to nodeDiff when the two activation types differ.
                    if (n1.ActivationType != n2.ActivationType)
                        nodeDiff++;
                }
                else if ((node1 == null && node2 != null) || (node1 != null && node2 == null))
                {
                    if (x < nodeExcessStart)
                        nodeDisjoint++;
                    else
                        nodeExcess++;
                }
            }

            uint smallestCon1 = getSmallestConnectionID(g1.ConnectList);
            uint smallestCon2 = getSmallestConnectionID(g2.ConnectList);
            uint largestCon1 = getLargestConnectionID(g1.ConnectList);
            uint largestCon2 = getLargestConnectionID(g2.ConnectList);
            uint conStart = Math.Min(smallestCon1, smallestCon2);
            uint conEnd = (uint)getLarger((int)largestCon1, (int)largestCon2);
            // Connections are split into disjoint and excess by the same threshold rule as nodes.
            uint conExcessStart = (uint)getSmaller((int)largestCon1, (int)largestCon2);

            Hashtable cons1 = getConHashTable(g1.ConnectList);
            Hashtable cons2 = getConHashTable(g2.ConnectList);

            uint conExcess = 0;
            uint conDisjoint = 0;
            double weightDiff = 0.0;
            int matching = 0;

            x = conStart;
            for (; x <= conEnd; x++)
            {
                object con1 = cons1[x];
                object con2 = cons2[x];
                if (con1 != null && con2 != null)
                {
                    ConnectGene c1 = (ConnectGene)con1;
                    ConnectGene c2 = (ConnectGene)con2;
                    // Absolute weight differences are summed over matching connections and
                    // averaged below.
                    weightDiff += Math.Abs(c1.Weight - c2.Weight);
                    matching++;
                }
                else if ((con1 != null && con2 == null) || (con1 == null && con2 != null))
                {
                    if (x < conExcessStart)
                        conDisjoint++;
                    else
                        conExcess++;
                }
            }

            double disjoint = conDisjoint + nodeDisjoint;
            double excess = conExcess + nodeExcess;
            double largerGenome = getLarger(g1.NodesList.Count + g1.ConnectList.Count, g2.NodesList.Count + g2.ConnectList.Count);

            // With no matching connections weightDiff is 0, so dividing by 1 keeps that term at 0
            // instead of dividing by zero.
            if (matching == 0)
                matching = 1;

            // Node and connection counts are pooled before weighting. For example, with both
            // factors at 1.0, excess 3, disjoint 2, weightDiff 1.2 over 3 matches and one node
            // mismatch give 5 + edgeWeightDiffFactor*0.4 + nodeDiffFactor*1.
            double compatibility = excessFactor * excess
                + disjoinFactor * disjoint
                + GeneticAlgorithm.edgeWeightDiffFactor * (weightDiff / matching)
                + GeneticAlgorithm.nodeDiffFactor * nodeDiff;
            return compatibility;
        }

        /// <summary>
        /// Returns uint.MaxValue for an empty list, so Math.Min in the callers picks the other
        /// genome's value.
        /// </summary>
        private uint getSmallestNodeID(List<NodeGene> nodeGeneList)
        {
            uint smallest = uint.MaxValue;
            foreach (NodeGene node in nodeGeneList)
            {
                if (node.ID < smallest)
                    smallest = node.ID;
            }
            return smallest;
        }

        /// <summary>
        /// Returns 0 for an empty list.
        /// </summary>
        private uint getLargestNodeID(List<NodeGene> nodeGeneList)
        {
            uint largest = 0;
            foreach (NodeGene node in nodeGeneList)
            {
                if (node.ID > largest)
                    largest = node.ID;
            }
            return largest;
        }

        private int getLarger(int x, int y)
        {
            if (x > y)
                return x;
            else
                return y;
        }

        private int getSmaller(int x, int y)
        {
            if (x > y)
                return y;
            else
                return x;
        }

        /// <summary>
        /// Keys are boxed uint IDs, so lookups must use a uint, and a repeated ID keeps the last
        /// node.
        /// </summary>
        private Hashtable getNodeHashTable(List<NodeGene> nodeGeneList)
        {
            Hashtable table = new Hashtable();
            foreach (NodeGene node in nodeGeneList)
                table[node.ID] = node;
            return table;
        }

        private Hashtable getConnectionHashTable(List<ConnectGene> conGeneList)
        {
            Hashtable table = new Hashtable();
            foreach (ConnectGene con in conGeneList)
                table[con.InnovID] = con;
            return table;
        }

        private uint getSmallestConnectionID(List<ConnectGene> conGeneList)
        {
            uint smallest = uint.MaxValue;
            foreach (ConnectGene con in conGeneList)
            {
                if (con.InnovID < smallest)
                    smallest = con.InnovID;
            }
            return smallest;
        }

        private uint getLargestConnectionID(List<ConnectGene> conGeneList)
        {
            uint largest = 0;
            foreach (ConnectGene con in conGeneList)
            {
                if (con.InnovID > largest)
                    largest = con.InnovID;
            }
            return largest;
        }

        private Hashtable getConHashTable(List<ConnectGene> conGeneList)
        {
            Hashtable table = new Hashtable();
            foreach (ConnectGene con in conGeneList)
                table[con.InnovID] = con;
            return table;
        }

        /// <summary>
        /// Rejects null, an ID already used in this genome, and the same node object added twice,
        /// each with a GAException.
        /// </summary>
        public void AddNodeGene(NodeGene nodeGene)
        {
            if (nodeGene == null)
                throw new GAException("Node Gene is null..");
            if (nodeIDExists(nodeGene.ID))
                throw new GAException("Node gene ID already exists on this genotype: " + nodeGene.ID);
            if (NodesList.Contains(nodeGene))
                throw new GAException("Node gene has already been added.");
            NodesList.Add(nodeGene);
        }

        private bool nodeIDExists(uint nodeID)
        {
            foreach (NodeGene node in NodesList)
            {
                if (nodeID == node.ID)
                    return true;
            }
            return false;
        }

        public bool NodeIDExists(uint nodeID)
        {
            return nodeIDExists(nodeID);
        }

        /// <summary>
        /// Both endpoints must already be in NodesList, so nodes are added first. The same in/out
        /// pair under a new innovation number is accepted, because ConnectionExists checks pairs
        /// separately.
        /// </summary>
        public void AddConnectGene(ConnectGene connectGene)
        {
            if (connectGene == null)
                throw new GAException("Connect Gene is null..");
            if (connectGeneInnovIDExists(connectGene.InnovID))
                throw new GAException("Connection Innovation number already exists in this genotype: " + connectGene.InnovID);
            if (!NodesList.Contains(connectGene.InNode))
                throw new GAException("InNode has not been added to this genotype..");
            if (!NodesList.Contains(connectGene.OutNode))
                throw new GAException("OutNode has not been added to this genotype..");
            ConnectList.Add(connectGene);
        }

        /// <summary>
        /// Resolves the gene's endpoints to the child's own nodes by ID, copying any missing node
        /// with a row halfway between the two endpoint rows. When a node ID is already present, the
        /// first copy stays, including its activation type. For example, a sensor at row -1.0
        /// linked to an output at row 2.0 enters the child at row 0.5.
        /// </summary>
        private void addConnectionGene(GenotypeNetwork gn, ConnectGene con, double weight, bool isEnabled, uint innovNum, GenotypeNetwork mostFitParent)
        {
            NodeGene inNode = null;
            if (!gn.NodeIDExists(con.InNode.ID))
            {
                inNode = copyNodeGene(con.InNode, (con.InNode.Row + con.OutNode.Row) / 2.0);
                gn.AddNodeGene(inNode);
            }
            else
            {
                inNode = gn.GetNodeByID(con.InNode.ID);
            }

            NodeGene outNode = null;
            if (!gn.NodeIDExists(con.OutNode.ID))
            {
                outNode = copyNodeGene(con.OutNode, (con.InNode.Row + con.OutNode.Row) / 2.0);
                gn.AddNodeGene(outNode);
            }
            else
            {
                outNode = gn.GetNodeByID(con.OutNode.ID);
            }

            // The new gene references the child's node objects, which AddConnectGene requires
            // through its NodesList.Contains check.
            gn.AddConnectGene(new ConnectGene(inNode, outNode, weight, isEnabled, innovNum));
        }

        /// <summary>
        /// A copy keeps the sensor's TimelessID and the output's PitchNodePurpose, by which inputs
        /// and outputs are found when the network is activated.
        /// </summary>
        private static NodeGene copyNodeGene(NodeGene node, double row)
        {
            NodeGene copy = new NodeGene(node.ID, node.NodeType, node.ActivationType, row);
            copy.TimelessID = node.TimelessID;
            copy.PitchNodePurpose = node.PitchNodePurpose;
            return copy;
        }

        private bool connectGeneInnovIDExists(uint id)
        {
            foreach (ConnectGene con in ConnectList)
            {
                if (id == con.InnovID)
                    return true;
            }
            return false;
        }

        public bool ConnectGeneInnovIDExists(uint id)
        {
            return connectGeneInnovIDExists(id);
        }

        /// <summary>
        /// Compares endpoints with Equals and counts disabled connections too; null endpoints
        /// throw.
        /// </summary>
        public bool ConnectionExists(NodeGene inNode, NodeGene outNode)
        {
            if (inNode == null)
                throw new GAException("inNode is null.");
            if (outNode == null)
                throw new GAException("outNode is null.");
            foreach (ConnectGene con in ConnectList)
            {
                if (con.InNode.Equals(inNode) && con.OutNode.Equals(outNode))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Makes a deep copy that keeps node IDs, innovation numbers, weights, Fitness and
        /// MaxNodeDepth. SpeciesRep and the compatibility factors are left at their defaults.
        /// </summary>
        public GenotypeNetwork CreateCopy(int genotypeID)
        {
            GenotypeNetwork copy = new GenotypeNetwork(Type, genotypeID);
            copy.Type = Type;
            copy.Fitness = Fitness;
            copy.MaxNodeDepth = MaxNodeDepth;

            // Maps each original node object to its copy, so the copied connections attach to the
            // copy's nodes.
            Hashtable nodeMap = new Hashtable();
            foreach (NodeGene node in NodesList)
            {
                NodeGene newNode = new NodeGene(node.ID, node.NodeType, node.Row);
                newNode.TimelessID = node.TimelessID;
                newNode.PitchNodePurpose = node.PitchNodePurpose;
                newNode.ActivationType = node.ActivationType;
                copy.AddNodeGene(newNode);
                nodeMap.Add(node, newNode);
            }

            foreach (ConnectGene con in ConnectList)
            {
                NodeGene inNode = (NodeGene)nodeMap[con.InNode];
                NodeGene outNode = (NodeGene)nodeMap[con.OutNode];
                double weight = con.Weight;
                copy.AddConnectGene(new ConnectGene(inNode, outNode, weight, con.IsEnabled, con.InnovID));
            }
            return copy;
        }

        /// <summary>
        /// Linear scan that returns null when no node has the ID.
        /// </summary>
        public NodeGene GetNodeByID(uint nodeID)
        {
            foreach (NodeGene node in NodesList)
            {
                if (nodeID == node.ID)
                    return node;
            }
            return null;
        }

        public NodeGene GetRandomNodeGene()
        {
            // An empty list gives null, and a single element is returned without drawing from rnd.
            // Otherwise the index is uniform over the list.
            if (NodesList.Count == 0)
                return null;
            else if (NodesList.Count == 1)
                return NodesList[0];
            else
            {
                int index = rnd.Next(0, NodesList.Count);
                return NodesList[index];
            }
        }

        public ConnectGene GetRandomConnection()
        {
            if (ConnectList.Count == 0)
                return null;
            else if (ConnectList.Count == 1)
                return ConnectList[0];
            else
            {
                int index = rnd.Next(0, ConnectList.Count);
                return ConnectList[index];
            }
        }

        /// <summary>
        /// Fills the genome with one sensor per matching input of the sensor library and one output
        /// per distinct PitchNodePurpose, then connects each sensor to each output with a random
        /// weight. Nodes go straight into NodesList, skipping the checks in AddNodeGene. IDs run on
        /// from initialNodeId: sensors first, then outputs, then innovation numbers. For example,
        /// initialNodeId 0 with three sensors and two outputs gives sensors 0..2, outputs 3..4 and
        /// innovations 5..10.
        /// </summary>
        public void SetupInitialNetwork(int memKey, int semKey, int gKey, InnovationManager innovations, uint initialNodeId)
        {
            List<NodeGene> sensors = new List<NodeGene>();
            List<NodeGene> outputs = new List<NodeGene>();
            uint nodeId = initialNodeId;

            MasterOutputManager outputManager = MasterOutputManager.SharedOutputManager;
            MaestroManager dataManager = MaestroManager.SharedDataManager;
            LibraryObject sensorLibrary = dataManager.sensorsForEvolution(semKey);
            EvolutionSettings settings = MasterSettingsManager.SharedSettingsManager.settingsForEvolution(semKey);

            // The chosen list is filtered again by NetworkType, so only inputs of this genome's
            // type become sensors.
            TimelessDataList inputs = Type == GenotypeNetworkType.Pitch ? sensorLibrary.PitchInputs : sensorLibrary.RhythmInputs;
            foreach (iTimelessData data in inputs)
            {
                if (data.NetworkType == Type)
                {
                    // Sensors get row -1.0 and outputs row 2.0. TimelessID stores the input's
                    // UniqueKey, which copyNodeGene preserves.
                    NodeGene sensor = new NodeGene(nodeId++, NetworkNodeType.Sensor, -1.0);
                    sensor.TimelessID = ((iKeyObject)data).UniqueKey;
                    sensor.NodeType = NetworkNodeType.Sensor;
                    NodesList.Add(sensor);
                    sensors.Add(sensor);
                }
            }

            OutputTimelessData outputData = (OutputTimelessData)outputManager.OutputFromGenotypeKey(gKey);
            int instrumentCount = Type == GenotypeNetworkType.Pitch ? settings.PitchInstrumentCount : settings.RhythmInstrumentCount;
            for (int i = 0; i < instrumentCount; i++)
            {
                foreach (NodeGene output in outputData.GetNodesForNetwork(Type))
                {
                    // Outputs are found by their purpose (Network.GetOutputDict), so a further
                    // instrument adds no second output of a purpose already present.
                    if (outputs.Any(o => o.PitchNodePurpose == output.PitchNodePurpose))
                        continue;
                    // ID, type and row are written onto the node objects that GetNodesForNetwork
                    // returns, and those same objects join NodesList.
                    output.ID = nodeId++;
                    output.NodeType = NetworkNodeType.Output;
                    output.Row = 2.0;
                    outputs.Add(output);
                    NodesList.Add(output);
                }
            }

            // Innovation numbers continue from the first unused node ID, so they never overlap the
            // node IDs assigned here.
            uint innovId = nodeId;
            foreach (NodeGene sensor in sensors)
            {
                foreach (NodeGene output in outputs)
                {
                    double random = rnd.NextDouble();
                    double range = NetworkConstants.MaxConnectionWeight * 2.0;
                    // Weights are uniform in [-MaxConnectionWeight, MaxConnectionWeight). With a
                    // maximum of 1.0, a draw of 0.25 gives 0.25*2 - 1 = -0.5.
                    double weight = random * range - NetworkConstants.MaxConnectionWeight;
                    ConnectGene con = new ConnectGene(sensor, output, weight, true, innovId);
                    ConnectList.Add(con);
                    innovId++;
                }
            }
        }

        /// <summary>
        /// Picks one of five activation types with equal chance, since each value 0..4 maps to
        /// exactly one type.
        /// </summary>
        public NodeActivationType getRandomActivationType()
        {
            int choice = rnd.Next(0, 5);
            NodeActivationType type = NodeActivationType.Sigmoid;
            if (choice == 0)
                type = NodeActivationType.Gaussian;
            else if (choice == 1)
                type = NodeActivationType.Sigmoid;
            else if (choice == 2)
                type = NodeActivationType.Linear;
            else if (choice == 3)
                type = NodeActivationType.Sine;
            else if (choice == 4)
                type = NodeActivationType.Mult;
            return type;
        }
    }
}
