using System.Collections.Generic;
using System.Linq;
using PrinoZa;
using NEAT.Enums;
using NEAT.Evolution;
using NEAT.Genetics;

namespace NEAT.Mutators
{
    /// <summary>
    /// Gives one random hidden node a new random activation function. Sensors and outputs keep
    /// theirs, as does a network without hidden nodes or one on hold.
    /// </summary>
    class NodeMutator : IMutator
    {
        private double _mutationRate;

        public NodeMutator(double mutationRate)
        {
            _mutationRate = mutationRate;
        }

        public double MutationRate
        {
            get { return _mutationRate; }
            set { _mutationRate = value; }
        }

        public void Mutate(GenotypeNetwork gn, InnovationManager innovationManager, bool[] holdEvolution)
        {
            if ((gn.Type == GenotypeNetworkType.Rhythm && holdEvolution[0]) ||
                (gn.Type == GenotypeNetworkType.Pitch && holdEvolution[1]))
                return;

            List<NodeGene> hidden = gn.NodesList.Where(n => n.NodeType == NetworkNodeType.Hidden).ToList();
            if (hidden.Count == 0)
                return;
            hidden[GenotypeNetwork.rnd.Next(hidden.Count)].ActivationType = gn.getRandomActivationType();
        }
    }
}
