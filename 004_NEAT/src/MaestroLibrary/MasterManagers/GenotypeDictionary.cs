/*
 * A Genotype dictionary keyed by Int32 that adds no members of its own.
 */
using System;
using System.Collections.Generic;
using NEAT.Genetics;

namespace MaestroLibrary.MasterManagers
{
    public class GenotypeDictionary : Dictionary<Int32, Genotype>
    {
        public GenotypeDictionary()
        {
        }
    }
}
