/*
 * Exception carrying only a message; the mutator throws it for null inputs.
 */
using System;

namespace NEAT.Exceptions
{
	public class GAException : Exception  {

		public GAException( string message )
			: base( message )
        { }
	}
}
