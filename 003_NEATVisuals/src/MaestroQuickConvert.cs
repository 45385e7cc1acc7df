/*
 * Builds a directed graph of one network from a genotype. It takes the first network of the
 * requested type and adds each connection as an edge. Each connection's source and target nodes
 * are added as vertices the first time they appear.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NEAT.Genetics;
using PrinoZa;

namespace NEATVisuals
{
    public class MaestroQuickConvert
    {
        
		public MaestroQuickConvert()
		{
		}
        
        public static MaestroGraph GraphFromGenome(Genotype gt, GenotypeNetworkType gnt)
        {            
            var nodes = new List<NodeGene>();
                        

            // First throws if the genotype has no network of that type.
            var network = gt.GenotypeNetworks.First(x => x.Type == gnt);

            var graph = new MaestroGraph();

            foreach (var connection in network.ConnectList)
            {
                
                // The list mirrors the vertex set so each node is added once; nodes without
                // connections never become vertices.
                if (!nodes.Contains(connection.Source))
                {
                    nodes.Add(connection.Source);
                    graph.AddVertex(connection.Source);
                }
                
                if ( !nodes.Contains(connection.Target) )
                {
                    nodes.Add(connection.Target);
                    graph.AddVertex(connection.Target);
                }

                graph.AddEdge(connection);
            }
            
            return graph;
        }
    }
}
