/*
 * A plain exception subclass that hands its message to the base Exception.
 */
using System;

namespace NEAT.Exceptions
{
	public class NetworkException : Exception  {
		public NetworkException ( string message )
			: base( message )
        { }
	}
}
