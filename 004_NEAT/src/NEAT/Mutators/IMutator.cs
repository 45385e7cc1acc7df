using NEAT.Evolution;
using NEAT.Genetics;

namespace NEAT.Mutators
{
    /// <summary>
    /// A mutation applied to one genotype network. holdEvolution[0] holds the rhythm network and
    /// holdEvolution[1] the pitch network; a held network is left unchanged. The caller decides
    /// by the mutator's rate whether Mutate runs at all.
    /// </summary>
    public interface IMutator
    {
        void Mutate(GenotypeNetwork gn, InnovationManager innovationManager, bool[] holdEvolution);
    }
}
