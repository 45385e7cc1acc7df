/*
 * Tests of the NEAT genetics layer: turning genotype networks into runnable networks and
 * activating them, spotting recurrence, mutating, crossing over, and saving to XML and loading
 * back. MakeNet and MakeGenotype build small genomes whose node and innovation IDs are fixed, so
 * tests can predict them. InternalMutator builds mutators of NEAT.Mutators by type name through
 * reflection. Snapshot turns a network's node and connection lists into one string, so structural
 * equality can be asserted at once. Tests that mutate start their innovation manager at 10000,
 * above every ID that MakeNet hands out.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using NEAT.Enums;
using NEAT.Evolution;
using NEAT.Genetics;
using NEAT.Mutators;
using NEAT.Networks;
using PrinoZa;
using Xunit;

namespace NEAT.Tests
{
    /// <summary>
    /// Each Fact builds its own genomes and innovation manager, so the tests share no state beyond
    /// the static helpers.
    /// </summary>
    public class NeatTests
    {
        // Sensors base+1.. (TimelessID 11, 12, ...) each linked to one output base+9; the pitch
        // output drives Note, the rhythm output NewNote. Innovation IDs are base+20+i.
        internal static GenotypeNetwork MakeNet(GenotypeNetworkType type, uint baseId, int sensorCount)
        {
            GenotypeNetwork gn = new GenotypeNetwork(type, 1);
            // With baseId 1000 and two sensors, the output is node 1009, the sensors are 1001 and
            // 1002, and the connections have innovations 1020 and 1021.
            NodeGene output = new NodeGene(baseId + 9, NetworkNodeType.Output) { PitchNodePurpose = type == GenotypeNetworkType.Pitch ? PitchNodePurpose.Note : PitchNodePurpose.NewNote };
            gn.AddNodeGene(output);
            for (uint i = 0; i < sensorCount; i++)
            {
                NodeGene sensor = new NodeGene(baseId + 1 + i, NetworkNodeType.Sensor, -1.0) { TimelessID = 11 + (int)i };
                gn.AddNodeGene(sensor);
                // Only the first sensor's link is positive. With two or more sensors, the output
                // therefore gets inputs of both signs, which the activation test's normalisation
                // example relies on.
                gn.AddConnectGene(new ConnectGene(sensor, output, i == 0 ? 0.5 : -0.5, true, baseId + 20 + i));
            }
            return gn;
        }

        internal static Genotype MakeGenotype(int sensorCount)
        {
            // The rhythm network comes first and the pitch network second. Bases 0 and 1000 keep
            // the IDs of the two networks apart for small sensor counts.
            return new Genotype { GenotypeNetworks = new List<GenotypeNetwork> { MakeNet(GenotypeNetworkType.Rhythm, 0, sensorCount), MakeNet(GenotypeNetworkType.Pitch, 1000, sensorCount) } };
        }

        internal static IMutator InternalMutator(string name, params object[] args)
        {
            // If no type has that name, GetType returns null and Activator.CreateInstance throws.
            // The args must match one of the type's constructors.
            return (IMutator)Activator.CreateInstance(typeof(IMutator).Assembly.GetType("NEAT.Mutators." + name), args);
        }

        /// <summary>
        /// A logistic curve with slope 3, so the test can recompute the expected output by hand.
        /// </summary>
        static double Sigmoid(double x) { return 1.0 / (1.0 + Math.Exp(-3.0 * x)); }

        static string Snapshot(GenotypeNetwork gn)
        {
            // Order matters here: equal snapshots need the same nodes and connections in the same
            // list order, with the same IDs, weights and enabled flags.
            return string.Join(";", gn.NodesList.Select(n => n.ID + ":" + n.ActivationType)) + "|" +
                string.Join(";", gn.ConnectList.Select(c => c.InnovID + ":" + c.InNode.ID + ">" + c.OutNode.ID + ":" + c.Weight + ":" + c.IsEnabled));
        }

        [Fact]
        public void NetworkFromGenotypeNetworkActivatesThroughHiddenNode()
        {
            GenotypeNetwork gn = MakeNet(GenotypeNetworkType.Pitch, 0, 2);
            ConnectGene split = gn.ConnectList[0];
            split.IsEnabled = false;
            NodeGene hidden = new NodeGene(30, NetworkNodeType.Hidden, NodeActivationType.Sigmoid, 1.0);
            gn.AddNodeGene(hidden);
            gn.AddConnectGene(new ConnectGene(split.InNode, hidden, 1.0, true, 31));
            // Node 2 is the second sensor. The hidden node thus takes sensor 1 at weight 1 and
            // sensor 2 at 0.5. The output takes the hidden node at 0.5 and sensor 2 at -0.5
            // through the untouched second link.
            gn.AddConnectGene(new ConnectGene(gn.GetNodeByID(2), hidden, 0.5, true, 33));
            gn.AddConnectGene(new ConnectGene(hidden, split.OutNode, 0.5, true, 32));

            Network net = new Network(gn);
            Assert.False(net.IsRecurrent);
            // Inputs are matched to sensors by TimelessID, as GenotypeActivator does.
            foreach (NetworkNode sensor in net.GetSensorList())
                sensor.OutputLevel = sensor.BaseNodeGene.TimelessID == 11 ? 0.8 : 0.2;
            // Sensor levels must be set before activation, because activation reads them as the
            // inputs.
            net.ActivateOperations();

            // Weights into a node are normalised per sign: 1 and 0.5 become 2/3 and 1/3, 0.5 and
            // -0.5 become 1 and -1.
            Assert.Equal(Sigmoid(Sigmoid(0.8 * 2 / 3 + 0.2 / 3) - 0.2), net.GetOutputDict()[PitchNodePurpose.Note].OutputLevel, 6);
        }

        [Fact]
        public void NetworkWithALoopBehindTheFirstHiddenLayerIsRecurrent()
        {
            GenotypeNetwork gn = MakeNet(GenotypeNetworkType.Pitch, 0, 1);
            ConnectGene direct = gn.ConnectList[0];
            direct.IsEnabled = false;
            NodeGene h1 = new NodeGene(30, NetworkNodeType.Hidden, NodeActivationType.Sigmoid, 1.0);
            NodeGene h2 = new NodeGene(31, NetworkNodeType.Hidden, NodeActivationType.Sigmoid, 1.0);
            gn.AddNodeGene(h1);
            gn.AddNodeGene(h2);
            gn.AddConnectGene(new ConnectGene(direct.InNode, h1, 1.0, true, 40));
            gn.AddConnectGene(new ConnectGene(h1, h2, 1.0, true, 41));
            // This self-loop on h2 lies on the path sensor, h1, h2, output. It is the only cycle,
            // and the direct link is disabled.
            gn.AddConnectGene(new ConnectGene(h2, h2, 1.0, true, 42));
            gn.AddConnectGene(new ConnectGene(h2, direct.OutNode, 1.0, true, 43));

            // Loops are rejected through IsRecurrent; a loop taken as loop-free cannot be sorted.
            Assert.True(new Network(gn).IsRecurrent);
        }

        [Fact]
        public void AddNodeMutatorGivesBothNetworksAHiddenNodeWithSharedInnovations()
        {
            // Both genotypes share this manager, so the second split can find the innovations the
            // first one recorded.
            InnovationManager im = new InnovationManager();
            im.SetInnovationId(10000);
            Genotype first = MakeGenotype(1), second = MakeGenotype(1);

            // As the initial population is built: every network gets a node.
            first.Mutate(im, new AddNodeMutator(100, 100), new bool[2], true);
            // The second genotype goes through the same mutation as the first, so its structure
            // can be compared with the first's.
            second.Mutate(im, new AddNodeMutator(100, 100), new bool[2], true);

            foreach (Genotype g in new[] { first, second })
            {
                foreach (GenotypeNetwork gn in g.GenotypeNetworks)
                {
                    NodeGene hidden = gn.NodesList.Single(n => n.NodeType == NetworkNodeType.Hidden);
                    Assert.Equal(1.0, hidden.Row);
                    Assert.False(gn.ConnectList.Single(c => c.InNode.NodeType == NetworkNodeType.Sensor && c.OutNode.NodeType == NetworkNodeType.Output).IsEnabled);
                    Assert.False(new Network(gn).IsRecurrent);
                }
            }
            // The same split in another genome reuses the node and connection innovations.
            for (int i = 0; i < 2; i++)
                Assert.Equal(Snapshot(first.GenotypeNetworks[i]), Snapshot(second.GenotypeNetworks[i]));
            // Each split records one node and two connections per network type. Two networks give
            // 2 node innovations and 4 connection innovations, and the second genome adds none of
            // its own.
            Assert.Equal(2, im.NodeInnovationList.Count);
            Assert.Equal(4, im.ConnectionInnovationList.Count);
        }

        [Fact]
        public void MutatorsLeaveAHeldNetworkUnchanged()
        {
            InnovationManager im = new InnovationManager();
            im.SetInnovationId(10000);
            Genotype g = MakeGenotype(2);
            // The genome gets a hidden node in each network before the mutators under test run.
            g.Mutate(im, new AddNodeMutator(1, 1), new bool[2], true);
            IMutator[] mutators = { new AddNodeMutator(1, 1), InternalMutator("NodeMutator", 1.0), InternalMutator("AddConnectionMutator", 1.0), InternalMutator("ConnectionMutator", 1.0, 2.5, 0.5) };

            // holdEvolution[0] holds the rhythm network, holdEvolution[1] the pitch network.
            foreach (bool[] hold in new[] { new[] { true, false }, new[] { false, true } })
            {
                // The mutators run again in the second pass, so that pass starts from the genome
                // the first pass left behind.
                GenotypeNetwork held = hold[0] ? g.RhythmNetwork : g.PitchNetwork;
                GenotypeNetwork free = hold[0] ? g.PitchNetwork : g.RhythmNetwork;
                string heldBefore = Snapshot(held), freeBefore = Snapshot(free);
                foreach (IMutator mutator in mutators)
                    g.Mutate(im, mutator, hold, true);
                Assert.Equal(heldBefore, Snapshot(held));
                // This only requires that the four mutators together changed the free network at
                // least once.
                Assert.NotEqual(freeBefore, Snapshot(free));
            }
        }

        [Fact]
        public void CrossoverKeepsSensorIdentityAndInnovationsWithOwnNodes()
        {
            InnovationManager im = new InnovationManager();
            im.SetInnovationId(10000);
            GenotypeNetwork parent1 = MakeNet(GenotypeNetworkType.Pitch, 1000, 2);
            GenotypeNetwork parent2 = MakeNet(GenotypeNetworkType.Pitch, 1000, 2);
            // The parents are identical except for this split, which is applied to parent2 only.
            // An all-false hold array leaves neither network held.
            new AddNodeMutator(1, 0).Mutate(parent2, im, new bool[2]);

            // The fitter second parent also hands on its hidden node and new connections.
            GenotypeNetwork child = parent1.Mate(MateMethod.MultiPoint, parent2, 0, Genotype.LikeFitness, 7, new bool[2]);

            // The child gets exactly parent2's innovations, including the two from the split.
            Assert.Equal(parent2.ConnectList.Select(c => c.InnovID).OrderBy(x => x), child.ConnectList.Select(c => c.InnovID).OrderBy(x => x));
            foreach (NodeGene node in child.NodesList)
            {
                NodeGene source = parent2.GetNodeByID(node.ID);
                Assert.Equal(source.NodeType, node.NodeType);
                Assert.Equal(source.TimelessID, node.TimelessID);
                Assert.Equal(source.PitchNodePurpose, node.PitchNodePurpose);
                // The child owns new node objects; none of them is an instance taken from either
                // parent.
                Assert.DoesNotContain(node, parent1.NodesList.Concat(parent2.NodesList));
            }
            Assert.Equal(new[] { 11, 12 }, child.NodesList.Where(n => n.NodeType == NetworkNodeType.Sensor).Select(n => n.TimelessID).OrderBy(x => x));
            Assert.True(new Network(child).GetOutputDict().ContainsKey(PitchNodePurpose.Note));

            // A parent without connections takes none away from the fitter one.
            parent1.ConnectList.Clear();
            // The count is compared with parent2's, because an emptied parent1 contributes no
            // genes.
            Assert.Equal(parent2.ConnectList.Count, parent1.Mate(MateMethod.MultiPoint, parent2, 0, Genotype.LikeFitness, 8, new bool[2]).ConnectList.Count);
        }

        // The target of an added connection is never a sensor, also when both ends were first
        // drawn the same (hidden) node and the target is drawn again.
        [Fact]
        public void AddedConnectionsNeverEnterASensor()
        {
            InnovationManager im = new InnovationManager();
            im.SetInnovationId(10000);
            // The mutator draws its ends at random, so 100 rounds exercise many draws, including
            // equal ends.
            for (int i = 0; i < 100; i++)
            {
                GenotypeNetwork gn = MakeNet(GenotypeNetworkType.Pitch, 0, 1);
                // A hidden node is added so that both ends can be drawn as the same non-sensor
                // node.
                gn.AddNodeGene(new NodeGene(30, NetworkNodeType.Hidden, NodeActivationType.Sigmoid, 1.0));
                InternalMutator("AddConnectionMutator", 1.0).Mutate(gn, im, new bool[2]);
                Assert.DoesNotContain(gn.ConnectList, c => c.OutNode.NodeType == NetworkNodeType.Sensor);
            }
        }

        [Fact]
        public void GenotypeSavedAsXmlLoadsBack()
        {
            InnovationManager im = new InnovationManager();
            im.SetInnovationId(10000);
            Genotype saved = MakeGenotype(2);
            saved.Mutate(im, new AddNodeMutator(1, 1), new bool[2], true);
            // A negative fraction prints with a comma under de-DE. A round trip that depends on
            // the culture would therefore show up here.
            saved.RhythmNetwork.ConnectList[0].Weight = -0.25;
            saved.Fitness = Genotype.LikeFitness;

            // A decimal-comma culture, as on a German desktop.
            CultureInfo culture = CultureInfo.CurrentCulture;
            // The culture is changed for both the write and the read, so the format must work
            // under it in both directions.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            StringBuilder xml = new StringBuilder();
            Genotype loaded = new Genotype(), fromElement = new Genotype();
            try
            {
                using (XmlWriter writer = XmlWriter.Create(xml))
                    saved.WriteXml(writer);
                using (XmlReader reader = XmlReader.Create(new StringReader(xml.ToString())))
                {
                    // MoveToContent skips the XML declaration and puts the reader on the genotype
                    // element, which ReadXml expects.
                    reader.MoveToContent();
                    loaded.ReadXml(reader);
                }
                // The element form that SavePopulation writes and LoadPopulation reads.
                fromElement.LoadFromXML(saved.GetXML());
            }
            finally
            {
                // Restored in finally so that a failed assertion cannot leave de-DE in place for
                // later tests.
                CultureInfo.CurrentCulture = culture;
            }

            Assert.Equal(Genotype.LikeFitness, loaded.Fitness);
            Assert.Equal(saved.GenotypeNetworks.Select(n => n.Type), loaded.GenotypeNetworks.Select(n => n.Type));
            Assert.Equal(saved.GenotypeNetworks.Select(n => n.Type), fromElement.GenotypeNetworks.Select(n => n.Type));
            for (int i = 0; i < 2; i++)
            {
                GenotypeNetwork a = saved.GenotypeNetworks[i];
                foreach (GenotypeNetwork b in new[] { loaded.GenotypeNetworks[i], fromElement.GenotypeNetworks[i] })
                {
                    Assert.Equal(Snapshot(a), Snapshot(b));
                    // This compares the node fields that Snapshot leaves out: type, row,
                    // TimelessID and purpose.
                    Assert.Equal(a.NodesList.Select(n => n.NodeType + "/" + n.Row + "/" + n.TimelessID + "/" + n.PitchNodePurpose),
                        b.NodesList.Select(n => n.NodeType + "/" + n.Row + "/" + n.TimelessID + "/" + n.PitchNodePurpose));
                }
            }
        }

        [Fact]
        public void LegacyVolumePurposeLoadsAsNewNote()
        {
            // An output node whose purpose is written as Volume and which has no row attribute.
            string xml = "<genotype maxDepth=\"10\" id=\"1\" genotypeCounter=\"3\"><networks><network type=\"Rhythm\" id=\"0\"><nodes>" +
                "<node id=\"9\" type=\"Output\" activationType=\"Threshhold\" TimelessID=\"0\" pitchNodePurpose=\"Volume\" /></nodes></network></networks></genotype>";
            Genotype loaded = new Genotype();
            using (XmlReader reader = XmlReader.Create(new StringReader(xml)))
            {
                reader.MoveToContent();
                loaded.ReadXml(reader);
            }

            NodeGene node = loaded.RhythmNetwork.NodesList.Single();
            // The old Volume purpose is read as NewNote.
            Assert.Equal(PitchNodePurpose.NewNote, node.PitchNodePurpose);
            Assert.Equal(NodeActivationType.Threshhold, node.ActivationType);
            // The XML gives no row, but the loaded output node gets row 2.
            Assert.Equal(2.0, node.Row);
        }
    }
}
