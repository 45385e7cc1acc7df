/*
 * Holds an observable list of genotypes tagged with an integer key, which is exposed as UniqueKey.
 * A change handler passed to the constructor is subscribed to CollectionChanged, so it sees every
 * later add or remove. Clone builds a new list under a new key. Two properties rescan the contents
 * on every read.
 */
using System.Collections.ObjectModel;
using System.Collections.Generic;
using PrinoZa;
using NEAT.Genetics;
using System.Collections.Specialized;

namespace NEAT.Evolution
{
    public class GenotypeList : ObservableCollection<Genotype>, iKeyObject
    {
        #region Fields
        private int semKey;
        
        #endregion Fields
        #region Constructors

        /// <summary>
        /// Being private, this constructor makes outside code supply a key when building a list.
        /// </summary>
        private GenotypeList()
        { }

        public GenotypeList(int semKey, NotifyCollectionChangedEventHandler changeCallback)
        {
            this.semKey = semKey;
            if (changeCallback != null)
                CollectionChanged += changeCallback;
        }

        #endregion Constructors
        public GenotypeList Clone(int mKey, int eKey, bool createCopy = true)
        {
            // The clone uses eKey as its own key and gets no handler, so this list's subscribers
            // are not told about changes to the copy.
            GenotypeList copyList = new GenotypeList(eKey, null);
            foreach (Genotype g in this)
            {
                if (createCopy)
                    copyList.Add(g.CreateCopy(mKey, eKey));
                else
                    copyList.Add(g);

            }
            return copyList;
        }
        #region Properties

        
        /// <summary>
        /// Returns the largest node ID across every network of every genotype. An empty list, or
        /// one with no nodes, gives 0.
        /// </summary>
        public uint MaxInovationNumber
        {
            get
            {
                uint maxInovationkey = 0;
                foreach (Genotype g in this)
                {
                    foreach (GenotypeNetwork n in g.GenotypeNetworks)
                        foreach (NodeGene ng in n.NodesList)
                            if (maxInovationkey < ng.ID)
                                maxInovationkey = ng.ID;
                }
                return maxInovationkey;
            }
        }

        public int UniqueKey
        {
            get { return semKey; }
            set { semKey = value; }
        }

        public List<int> GenotypeKeyList
        {
            get
            {
                List<int> result = new List<int>();
                foreach (Genotype g in this)
                    result.Add(g.UniqueKey);
                return result;
            }
        }
        #endregion Properties

       

    }
}
