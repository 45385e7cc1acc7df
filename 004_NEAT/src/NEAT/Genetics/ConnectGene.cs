/*
 * A weighted link between two NodeGenes that can be switched on and off and is identified by its
 * innovation number. Through QuikGraph's IEdge, Source and Target map onto InNode and OutNode, so
 * genes can serve as the edges of a graph. The constructor rejects null nodes, a zero innovation
 * number and an over-large weight with GAException. The Weight setter, by contrast, silently
 * ignores values that are out of range.
 */
using System;
using System.Xml.Serialization;
using NEAT.Exceptions;
using NEAT.Networks;
using QuikGraph;

namespace NEAT.Genetics
{
    /// <remarks>
    /// Acts as the genes (or links of the graph) between NodeGenes
    /// </remarks>
    [XmlRoot]
    public class ConnectGene : IEdge<NodeGene> 
    {
        /// <summary>
        /// The constructor rejects 0, so a constructed gene always has a non-zero number.
        /// </summary>
        private uint innovNumber = 0;
        private NodeGene inNode;
        private NodeGene outNode;
        private double weight;
        private bool isEnabled;

        //new IEdge properties
        public uint InnovID
        {
            get { return innovNumber; }
        }

        /// <summary>
        /// IEdge's Source and Target simply return InNode and OutNode.
        /// </summary>
        public NodeGene Source
        {
            get { return InNode; }
        }

        public NodeGene Target
        {
            get { return OutNode; }
        }

        public NodeGene InNode
        {
            get { return inNode; }
        }

        public NodeGene OutNode
        {
            get { return outNode; }
        }

        public double Weight
        {
            get { return weight; }
            // Values outside the limit are dropped without an error: with a limit of 2.0, setting
            // 2.5 leaves the weight unchanged, while -2.0 is accepted because the comparison is
            // strict.
            set {
                if (Math.Abs(value) > NetworkConstants.MaxConnectionWeight)
                    return;
                weight = value;
            }
        }

        public bool IsEnabled
        {
            get { return isEnabled; }
            set { isEnabled = value; }
        }

        public Double LinkWeightMutationNumber = 0;

        /// <summary>
        /// Primary constructor. Provides innovation number.
        /// </summary>
        /// <param name="inNode"></param>
        /// <param name="outNode"></param>
        /// <param name="weight"></param>
        /// <param name="isEnabled"></param>
        /// <param name="innovNumber"></param>
        /// <remarks>Innovation number is primary constructor due to requirement of setting by GeneRepository</remarks>
        public ConnectGene(NodeGene inNode, NodeGene outNode, double weight, bool isEnabled, uint innovNumber)
        {
            if (inNode == null) { throw new GAException("inNode is null."); }
            if (outNode == null) { throw new GAException("outNode is null."); }
            // Uses the same strict test as the setter, but throws where the setter ignores.
            if (Math.Abs(weight) > NetworkConstants.MaxConnectionWeight) { throw new GAException("Absolute value of weight is too large : " + weight); }
            if (innovNumber == 0) { throw new GAException("Innovation Number is zero. Very lame!"); }

            this.inNode = inNode;
            this.outNode = outNode;
            this.weight = weight;
            this.isEnabled = isEnabled;
            this.innovNumber = innovNumber;
        }
    }
}
