using System.Collections.Generic;
using System.Linq;
using PrinoZa;
using NEAT.Enums;
using NEAT.Evolution;
using NEAT.Genetics;

namespace NEAT.Mutators
{
    /// <summary>
    /// Splits a random enabled connection with a new hidden node; this is the only way hidden
    /// nodes arise. The split connection is disabled, the node gets an incoming connection of
    /// weight 1 and an outgoing one with the old weight, and its row lies midway between the two
    /// ends. A split of the same node pair made before, by any genome, reuses that innovation's
    /// node ID, connection IDs and activation type.
    /// </summary>
    public class AddNodeMutator : IMutator
    {
        private double _mutationRate;
        private double _activationFunctionMutationRate;

        public AddNodeMutator(double mutationRate) : this(mutationRate, 0.0)
        {
        }

        public AddNodeMutator(double mutationRate, double activationFunctionMutationRate)
        {
            _mutationRate = mutationRate;
            _activationFunctionMutationRate = activationFunctionMutationRate;
        }

        public double MutationRate
        {
            get { return _mutationRate; }
            set { _mutationRate = value; }
        }

        /// <summary>
        /// Chance that a new node draws a random activation function instead of Sigmoid.
        /// </summary>
        public double ActivationFunctionMutationRate
        {
            get { return _activationFunctionMutationRate; }
            set { _activationFunctionMutationRate = value; }
        }

        public void Mutate(GenotypeNetwork gn, InnovationManager innovationManager, bool[] holdEvolution)
        {
            if ((gn.Type == GenotypeNetworkType.Rhythm && holdEvolution[0]) ||
                (gn.Type == GenotypeNetworkType.Pitch && holdEvolution[1]))
                return;

            List<ConnectGene> enabled = gn.ConnectList.Where(c => c.IsEnabled).ToList();
            if (enabled.Count == 0)
                return;
            ConnectGene split = enabled[GenotypeNetwork.rnd.Next(enabled.Count)];
            NodeGene inNode = split.InNode;
            NodeGene outNode = split.OutNode;

            // A node this genome already holds (it split the same pair before) is not reused.
            NodeInnovation innovation = innovationManager.NodeInnovationList.FirstOrDefault(n =>
                n.InNodeID == inNode.ID && n.OutNodeID == outNode.ID && !gn.NodeIDExists(n.NewNodeID));
            if (innovation == null)
            {
                NodeActivationType activation = GenotypeNetwork.rnd.NextDouble() < _activationFunctionMutationRate ? gn.getRandomActivationType() : NodeActivationType.Sigmoid;
                uint nodeId = innovationManager.NextInnovation();
                uint inConnectionId = innovationManager.NextInnovation();
                uint outConnectionId = innovationManager.NextInnovation();
                innovationManager.AddNodeInnovation(nodeId, inNode.ID, outNode.ID, inConnectionId, outConnectionId, activation);
                innovationManager.AddConnectionInnovation(inConnectionId, inNode.ID, nodeId, 1.0);
                innovationManager.AddConnectionInnovation(outConnectionId, nodeId, outNode.ID, split.Weight);
                innovation = innovationManager.GetNodeInnovation(inNode.ID, outNode.ID, inConnectionId, outConnectionId);
            }

            NodeGene hidden = new NodeGene(innovation.NewNodeID, NetworkNodeType.Hidden, innovation.NodeActType, (inNode.Row + outNode.Row) / 2.0);
            split.IsEnabled = false;
            gn.AddNodeGene(hidden);
            gn.AddConnectGene(new ConnectGene(inNode, hidden, 1.0, true, innovation.Connection1ID));
            gn.AddConnectGene(new ConnectGene(hidden, outNode, split.Weight, true, innovation.Connection2ID));
        }
    }
}
