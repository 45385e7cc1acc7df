using System;

using NEAT.Enums;
using NEAT.Evolution;
using NEAT.Exceptions;

using MaestroLibrary.Settings;

namespace NEAT.Genetics {
    /// <summary>
    /// The node is the basis for connections (ConnectionGenes)
    /// and for genotypes (Genotypes)
    /// 
    /// This constitutes half of the genential (dude) of a NEAT genotypic neural network.
    /// </summary>
    public class NodeGene {
        
        #region Private Variables

        public string SpecialName = null;
        public PitchNodePurpose PitchNodePurpose;// useful for VoR and VoC for pitch contexts.

        private int timelessID;
        private uint nodeID;
        private NetworkNodeType nodeType;
        private NodeActivationType activationType;
        private double row;

        #endregion

        #region Public Interface (Properties)

        public int TimelessID {
            get { return timelessID; }
            set { timelessID = value; }
        }

        /// <summary>
        /// Gets or sets the ID
        /// </summary>
        public uint ID {
            get { return this.nodeID; }
            set { this.nodeID = value; }
        }

        /// <summary>
        /// Gets or sets the Type
        /// </summary>
        public NetworkNodeType NodeType {
            get { return this.nodeType; }
            set { this.nodeType = value; }
        }

        /// <summary>
        /// Gets or sets the Activation
        /// </summary>
        public NodeActivationType ActivationType {
            get { return this.activationType; }
            set { this.activationType = value; }
        }

        /// <summary>
        /// Gets or sets the Unit Row
        /// </summary>
        public double Row {
            get { return this.row; }
            set { this.row = value; }
        }

        #endregion
      
        #region Constructors

        public NodeGene() {
        }

        public NodeGene(uint nodeID, NetworkNodeType type, double row = -1) : this( nodeID, type, NodeActivationType.Sigmoid, row) {}

        /// <summary>
        /// An ID of 0 is rejected. A row of -1 means "not given", which is allowed only for
        /// non-hidden nodes: outputs then default to row 2 and everything else to row 0.
        /// </summary>
        public NodeGene(uint nodeID, NetworkNodeType type, NodeActivationType nat, double row = -1) {

            if (nodeID == 0)
                throw new GAException("Node ID must be non-zero.");

            this.ID = nodeID;
            this.NodeType = type;
            this.ActivationType = nat;

            if( row == -1 && NodeType == NetworkNodeType.Hidden )
                throw new Exception("Must pass in row when creating a hidden node");

            // An explicit row always wins, even on input or output nodes.
            this.Row = row != -1 ? row : 
                NodeType == NetworkNodeType.Output ? 2 : 0;


        }

        #endregion

        public string NodeIDString { get { return String.Format(" NodeID{0}", ID.ToString()); } }

    }
}
