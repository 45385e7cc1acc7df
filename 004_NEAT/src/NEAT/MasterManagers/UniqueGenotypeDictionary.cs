/*
 * Gives Genotype values a named dictionary type, adding nothing to KeyIncrementDictionary.
 */
using NEAT.Genetics;
using PrinoZa.Base;
namespace NEAT.MasterManagers
{
    public class UniqueGenotypeDictionary : KeyIncrementDictionary<Genotype>
    {
    }
}
