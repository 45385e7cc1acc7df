/*
 * Perturbs the connection weights of one network in place, unless holdEvolution freezes that
 * network's type ([0] rhythm, [1] pitch). Each connection is changed with a fixed 0.8 chance,
 * either replaced (cold) or shifted (hot).
 */
using PrinoZa;
using NEAT.Evolution;
using NEAT.Genetics;
using System;
using NEAT.Networks;

namespace NEAT.Mutators
{
    class ConnectionMutator : IMutator
    {
        private double _mutationRate;
        private double _mutationPower;
        private double _coldLinkMutationProb;

        public ConnectionMutator(double mutationRate, double mutationPower, double coldLinkMutationProb)
        {
            _mutationRate = mutationRate;
            _mutationPower = mutationPower;
            _coldLinkMutationProb = coldLinkMutationProb;
        }

        public double MutationRate
        {
            get { return _mutationRate; }
            set { _mutationRate = value; }
        }

        public double MutationPower
        {
            get { return _mutationPower; }
            set { _mutationPower = value; }
        }

        public double ColdLinkMutation
        {
            get { return _coldLinkMutationProb; }
            set { _coldLinkMutationProb = value; }
        }

        public void Mutate(GenotypeNetwork gn, InnovationManager innovationManager, bool[] holdEvolution)
        {
            Random rnd=new Random();
            if ((gn.Type== GenotypeNetworkType.Rhythm && holdEvolution[0]) ||
                (gn.Type== GenotypeNetworkType.Pitch && holdEvolution[1]))
                    return;

            foreach (ConnectGene cg in gn.ConnectList)
            {
                if (rnd.NextDouble() < 0.8)
                {
                    double g = (rnd.NextDouble() > 0.5) ? 1 : -1;
                    // The shift is uniform in (-power, power); for example power 2.5, sign -1 and
                    // draw 0.4 give -1.0. It is computed even when the cold branch is taken.
                    double randWeight = g * rnd.NextDouble() * _mutationPower;
                    // Cold mutation
                    if (rnd.NextDouble() <= _coldLinkMutationProb)
                    {
                        // Draws uniformly in [-Max, Max); for example Max 5 and draw 0.3 give 3 -
                        // 5 = -2. The hot branch adds without clamping, so weights can go past
                        // this range.
                        cg.Weight = rnd.NextDouble() * (2.0d * NetworkConstants.MaxConnectionWeight) - NetworkConstants.MaxConnectionWeight;
                    }
                    // Hot mutation
                    else
                    {
                        cg.Weight += randWeight;
                    }
                }
            }
        }
    }
}
