using System.Collections.Generic;
using NEAT.Genetics;
using PrinoZa;

namespace NEAT.Evolution
{
    /// <summary>
    /// Screens a candidate genotype over the window start to end against the given inputs before
    /// it joins the population. Returns false to reject it; rating ranks candidates when too many
    /// fail.
    /// </summary>
    public delegate bool PreBirthReviewFunction(Genotype genotype, double start, double end, List<EventIntervalList> evalList, bool caching, out double rating);

    /// <summary>
    /// Returns the novelty fitness of a genotype.
    /// </summary>
    public delegate double GetNoveltyDelegate(Genotype genotype);
}
