using NEAT.Genetics;
using QuikGraph;

namespace NEATVisuals
{
    /// <summary>
    /// A QuickGraph bidirectional graph with NEAT node genes as vertices and connection genes as
    /// edges, so both the incoming and outgoing connections of a node can be walked.
    /// </summary>
    public class MaestroGraph : BidirectionalGraph<NodeGene, ConnectGene>
    {
        /// <summary>
        /// Creates a default MaestroGraph.
        /// </summary>
        public MaestroGraph() : base()
        {
            
        }

        //
        // Summary:
        //     Constructs an empty graph.
        //
        // Parameters:
        //   allowParallelEdges:
        //     whether to allow parallel edges
        //Constructs the Maestro graph with the given parameters
        public MaestroGraph(bool allowParallelEdges)
            : base(allowParallelEdges)
        {
        }
        
        //
        // Summary:
        //     Constructs an empty graph with the given vertex capacity.
        //
        // Parameters:
        //   allowParallelEdges:
        //     whether to allow parallel edges
        //Constructs the Maestro graph with the given parameters
        public MaestroGraph(bool allowParallelEdges, int vertexCapacity)
            : base(allowParallelEdges, vertexCapacity)
        {
        }
    }
}
