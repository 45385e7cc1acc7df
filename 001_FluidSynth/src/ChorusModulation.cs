namespace FluidSynth
{
	/// <summary>
	/// Chorus modulation wave, numbered as the native chorus type.
	/// </summary>
	public enum ChorusModulation
	{
		Sine = 0,
		Triangle = 1
	}
}
