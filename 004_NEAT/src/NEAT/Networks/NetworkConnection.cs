using System;
using NEAT.Exceptions;
using NEAT.Genetics;
using QuikGraph;

namespace NEAT.Networks
{
    /// <summary>
    /// Represents the connection (edge) linking two neural network nodes (vertices).
    /// </summary>
    public class NetworkConnection : IEdge<NetworkNode>
    {
        /// <summary>
        /// The gene this connection was built from. It is not used by anything shown here.
        /// </summary>
        public ConnectGene BaseGene { get; set; }
        #region Public properties.
        
        /// <summary>
        /// Source node.
        /// </summary>
        public NetworkNode SourceNode
        {
            get { return source; }
        }

        /// <summary>
        /// Connection destination node.
        /// </summary>
        public NetworkNode DestinationNode
        {
            get { return destination; }
        }

        /// <summary>
        /// Weight of connection.
        /// </summary>
        public double Weight
        {
            get { return weight; }
            // The same limit as the constructor applies. An out-of-range value throws and the old
            // weight is kept.
            set
            {
                // simple absolute value checking
                if (Math.Abs(value) > NetworkConstants.MaxConnectionWeight) throw new NetworkException("The absolute value of initial connection weight is too large.");
                weight = value;
            }
        }

        /// <summary>
        /// Innovation number of connection.
        /// </summary>
        public uint InnovationNumber
        {
            get { return innovationNumber; }
        }

        #endregion

        #region Public static methods.

        /// <summary>
        /// Gets the next unique ID for a connection instance.
        /// </summary>
        /// <returns>The next unique ID for a connection instance.</returns>
        public static uint GetNextID()
        {
            // The counter starts at 1, so 0 is not issued unless the uint wraps around.
            uint num = connectionCount;
            connectionCount++;
            return num;
        }

        #endregion

        #region Constructors.

        /// <summary>
        /// Constructs a new connection.
        /// </summary>
        /// <param name="start">Source node.</param>
        /// <param name="end">Destination node.</param>
        /// <param name="initialWeight">Initial weight of the connection.</param>
        /// <param name="isEnabled">Indication of whether or not the connection is enabled.</param>
        /// <param name="innovationNumber">Innovation number of connection.</param>
        public NetworkConnection(NetworkNode start, NetworkNode end, double initialWeight, bool isEnabled, uint innovationNumber)
        {
            // validation
            if (start == null) throw new NetworkException("Start node is null.");
            // A node ID of 0 is treated as undefined.
            if (start.NodeID == 0) throw new NetworkException("Start node has an undefined node ID.");
            if (end == null) throw new NetworkException("End node is null.");
            if (end.NodeID == 0) throw new NetworkException("End node has an undefined node ID.");
            // simple absolute value checking
            if (Math.Abs(initialWeight) > NetworkConstants.MaxConnectionWeight) throw new NetworkException("The absolute value of initial connection weight is too large:"+Math.Abs(initialWeight));

            // The endpoints are fixed after construction because neither has a setter.
            source = start;
            destination = end;
            weight = initialWeight;
            enabled = isEnabled;
            // The innovation number comes from the caller, not from GetNextID.
            this.innovationNumber = innovationNumber;
        }
        #endregion

        #region String representations

        /// <summary>
        /// Gets a string representation of this instance.
        /// </summary>
        /// <returns>A string representation of this instance.</returns>
        public override string ToString()
        {
            // Just to make things shorter when printing connections.
            return source.ToString() + " -> " + destination.ToString();
        }

        public string ToStringComplete()
        {
            // Prefixed with three tabs for nested display.
            return "\t\t\t" + ToString();
        }

        #endregion

        #region QuickGraphs member contracts

        /// <summary>
        /// Required by QuickGraph's IEdge. Returns the same node as SourceNode.
        /// </summary>
        public NetworkNode Source
        {
            get { return source; }
        }

        /// <summary>
        /// Required by QuickGraph's IEdge. Returns the same node as DestinationNode.
        /// </summary>
        public NetworkNode Target
        {
            get { return destination; }
        }

        #endregion

        #region Private members.

        /// <summary>
        /// The next unique connection ID.
        /// </summary>
        private static uint connectionCount = 1;

        /// <summary>
        /// The source node.
        /// </summary>
        private NetworkNode source;
        
        /// <summary>
        /// The destination node.
        /// </summary>
        private NetworkNode destination;

        /// <summary>
        /// The weight of the connection.
        /// </summary>
        private double weight;

        /// <summary>
        /// Indication of whether or not the connection is enabled.
        /// </summary>
        private bool enabled;

        /// <summary>
        /// The innovation number of the connection.
        /// </summary>
        private uint innovationNumber;

        #endregion
    }
}
