/*
 * Mutation that tries to link two randomly drawn node genes of a genotype with a new enabled
 * connection gene. The source is never an output node and the target never a sensor, and pairs are
 * redrawn while the pair is already connected, for up to 20 attempts. A new pair gets a fresh
 * innovation ID and a random weight, and both are recorded in the innovation manager. A pair
 * already recorded there reuses its ID and weight. Genomes whose type is held in holdEvolution are
 * left unchanged.
 */
using NEAT.Enums;
using NEAT.Evolution;
using NEAT.Exceptions;
using NEAT.Genetics;
using NEAT.MasterManagers;
using NEAT.Networks;
using System;
using System.Diagnostics;

namespace NEAT.Mutators {
	internal class AddConnectionMutator : IMutator
	{
		private double _mutationRate;

		public AddConnectionMutator( double mutationRate ) {
			this._mutationRate = mutationRate;
		}

		public double MutationRate {
			get {
				return this._mutationRate;
			}
			set {
				this._mutationRate = value;
			}
		}

		/// <summary>
		/// holdEvolution needs at least two entries, and innovationManager is dereferenced before
		/// its list is checked.
		/// </summary>
		public void Mutate( GenotypeNetwork gn, InnovationManager innovationManager, bool[] holdEvolution ) {
			if( gn == null ) {
				throw new GAException( "Genotype is null." );
			}
			if( innovationManager.ConnectionInnovationList == null ) {
				throw new GAException( "Innovation list is null." );
			}
			// holdEvolution[0] holds rhythm genomes and holdEvolution[1] holds pitch ones. A
			// held genome passes through this empty branch untouched.
			if( ( gn.Type == PrinoZa.GenotypeNetworkType.Rhythm && holdEvolution[ 0 ] ) || ( gn.Type == PrinoZa.GenotypeNetworkType.Pitch && holdEvolution[ 1 ] ) ) {
			}
			else {
				uint _count = 0;
				var rand = new Random();
				NodeGene rN1;
				NodeGene rN2;
				do {
					// add a new connection between 2 random nodes
					do
					{
						rN1 = gn.GetRandomNodeGene();
					} while( rN1.NodeType == NetworkNodeType.Output );
					do
					{
						rN2 = gn.GetRandomNodeGene();
					} while( rN2.NodeType == NetworkNodeType.Sensor );
					// The add below requires _count under 20, so only the first 19 attempts can
					// lead to a connection.
					_count++;
					// Self-loops are avoided by redrawing the target up to 10 times, after which
					// the pair may still be one node.
					if( rN1 == rN2 ) {
						var counter = 0;
						while( counter < 10 && rN1 == rN2 ) {
							do rN2 = gn.GetRandomNodeGene(); while( rN2.NodeType == NetworkNodeType.Sensor );
							counter++;
						}
					}
					if( rN1.NodeType == NetworkNodeType.Output && rN2.NodeType == NetworkNodeType.Output ) {
						var counter = 0;
						while( counter < 10 && rN1 == rN2 ) {
							rN1 = gn.GetRandomNodeGene();
							counter++;
						}
					}
					else if( rN1.NodeType == NetworkNodeType.Sensor && rN2.NodeType == NetworkNodeType.Sensor ) {
						var counter = 0;
						while( counter < 10 && rN1 == rN2 ) {
							rN2 = gn.GetRandomNodeGene();
							counter++;
						}
					}
				} while( gn.ConnectionExists( rN1, rN2 ) && _count < 20 );
				// Repeats the self-loop redraw, since the outer loop can exit on a pair that still
				// matches.
				if( rN1 == rN2 ) {
					var counter = 0;
					while( counter < 10 && rN1 == rN2 ) {
						do rN2 = gn.GetRandomNodeGene(); while( rN2.NodeType == NetworkNodeType.Sensor );
						counter++;
					}
				}
				if( !gn.ConnectionExists( rN1, rN2 ) && _count < 20 ) {
					// Identical in/out pairs across genomes share one innovation ID and weight.
					ConnectionInnovation ci = this.getPreviousConnectionInnovation( rN1.ID, rN2.ID, innovationManager );
					if( ci == null ) {
						Debug.WriteLine( "randomly adding a connection with a new innovation ID." );
						double weight;
						var r = rand.NextDouble();
						var range = NetworkConstants.MaxConnectionWeight * 2;
						// Maps r in [0,1) onto [-max, max); for example, with a maximum of 2, r =
						// 0.25 gives 0.25*4 - 2 = -1.
						weight = ( r * range ) - NetworkConstants.MaxConnectionWeight;
						var innovID = innovationManager.NextInnovation();
						try {
							gn.AddConnectGene(
							  new ConnectGene(
								rN1,
								rN2,
								weight,
								true,
								innovID ) );
							// Recorded only after AddConnectGene succeeds, so a rejected gene
							// leaves no innovation entry.
							innovationManager.AddConnectionInnovation( innovID, rN1.ID, rN2.ID, weight );
						}
						catch( GAException ge ) {
							throw ge;
						}
					}
					else {
						Debug.WriteLine( "randomly addding a connection with existing innovationId = " + ci.InnovationID );
						try {
							gn.AddConnectGene(
								new ConnectGene(
								rN1,
								rN2,
								ci.Weight,
								true,
								ci.InnovationID ) );
						}
						catch( GAException ge ) {
							throw ge;
						}
					}
				}
			}
		}

		/// <summary>
		/// Linear scan returning the first entry matching both IDs in that direction, or null.
		/// </summary>
		private ConnectionInnovation getPreviousConnectionInnovation( uint inNodeID, uint outNodeID, InnovationManager innovationManager ) {
			foreach( ConnectionInnovation ci in innovationManager.ConnectionInnovationList )
				if( ci.InNodeID == inNodeID && ci.OutNodeID == outNodeID )
					return ci;
			return null;
		}

	}
}
