namespace FluidSynth
{
	/// <summary>
	/// A soundfont loaded into a Synthesizer, known to the native side by its id.
	/// </summary>
	public class Soundfont
	{
		internal int id;

		internal Soundfont(int id)
		{
			this.id = id;
		}
	}
}
