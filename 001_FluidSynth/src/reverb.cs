using System;
using System.Runtime.InteropServices;

namespace FluidSynth
{
	/// <summary>
	/// View of one synthesizer's reverb. Every property reads from or writes to the native synth
	/// directly, except Enabled.
	/// </summary>
	public class Reverb
	{
		/// <summary>
		/// Enabled only mirrors the last value set through this wrapper. It is never read back from
		/// the synthesizer.
		/// </summary>
		internal bool enabled;
		IntPtr synth;

		[DllImport("fluidsynth")]
		extern static void fluid_synth_set_reverb (IntPtr synth, double roomsize, double damping, double width, double level);
		[DllImport("fluidsynth")]
		extern static void fluid_synth_set_reverb_on (IntPtr synth, int on);
		[DllImport("fluidsynth")]
		extern static double fluid_synth_get_reverb_roomsize (IntPtr synth);
		[DllImport("fluidsynth")]
		extern static double fluid_synth_get_reverb_damp (IntPtr synth);
		[DllImport("fluidsynth")]
		extern static double fluid_synth_get_reverb_level (IntPtr synth);
		[DllImport("fluidsynth")]
		extern static double fluid_synth_get_reverb_width (IntPtr synth);

		internal Reverb (IntPtr synth)
		{
			this.synth = synth;
		}

		/// <summary>
		/// Gets or sets a value indicating whether this <see cref="FluidSynth.Reverb"/> is enabled.
		/// </summary>
		/// <value><c>true</c> if enabled; otherwise, <c>false</c>.</value>
		public bool Enabled {
			get { return enabled; }
			set {
				fluid_synth_set_reverb_on(synth, value ? 1 : 0);
				enabled = value;
			}
		}

		/// <summary>
		/// Configures the reverb of this synthesizer.
		/// </summary>
		/// <param name="roomsize">Reverb room size value (0.0-1.2)</param>
		/// <param name="damping">Reverb damping value (0.0-1.0).</param>
		/// <param name="width">Reverb width value (0.0-100.0).</param>
		/// <param name="level">Reverb level value (0.0-1.0).</param>
		public void Set (double roomsize, double damping, double width, double level) {
			fluid_synth_set_reverb (synth, roomsize, damping, width, level);
		}

		/// <summary>
		/// Gets or sets the roomsize.
		/// </summary>
		/// <value>The roomsize.</value>
		public double Roomsize {
			get {
				return fluid_synth_get_reverb_roomsize(synth);
			}
			// Each single-parameter setter rewrites all four values, reading the other three back
			// from the synth first. Two of these setters running at the same time can therefore
			// overwrite each other's change.
			set {
				Set(value, Damping, Width, Level);
			}
		}

		/// <summary>
		/// Gets or sets the damping.
		/// </summary>
		/// <value>The damping.</value>
		public double Damping {
			get {
				return fluid_synth_get_reverb_damp(synth);
			}
			set {
				Set(Roomsize, value, Width, Level);
			}
		}

		/// <summary>
		/// Gets or sets the level.
		/// </summary>
		/// <value>The level.</value>
		public double Level {
			get {
				return fluid_synth_get_reverb_level(synth);
			}
			set {
				Set(Roomsize, Damping, Width, value);
			}
		}

		/// <summary>
		/// Gets or sets the width.
		/// </summary>
		/// <value>The width.</value>
		public double Width {
			get {
				return fluid_synth_get_reverb_width(synth);
			}
			set {
				Set (Roomsize, Damping, value, Level);
			}
		}
	}
}
