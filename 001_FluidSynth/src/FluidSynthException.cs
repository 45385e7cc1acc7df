/*
 * Reports native synth failures, such as a soundfont that cannot load.
 */
using System;

namespace FluidSynth
{
	public class FluidSynthException : Exception
	{
		public FluidSynthException(string message) : base(message)
		{
		}
	}
}
