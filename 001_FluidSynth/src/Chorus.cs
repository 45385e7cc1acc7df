/*
 * Reads and changes the chorus effect of a native synthesizer through its handle. Each parameter
 * getter queries the native library directly. Each parameter setter reads the other four current
 * values back and sends all five in one Set call. The on/off state is kept in a managed field and
 * is not queried from the native side.
 */
using System;
using System.Runtime.InteropServices;

namespace FluidSynth
{
	public class Chorus
	{
		//fluid_synth_set_chorus
		[DllImport("fluidsynth")]
		static extern void fluid_synth_set_chorus(IntPtr synth, int nr, double level, double speed, double depth_ms, int type);

		//fluid_synth_set_chorus_on
		[DllImport("fluidsynth")]
		static extern void fluid_synth_set_chorus_on(IntPtr synth, int on);

		//fluid_synth_get_chorus_nr
		[DllImport("fluidsynth")]
		static extern int fluid_synth_get_chorus_nr(IntPtr synth);

		//fluid_synth_get_chorus_level
		[DllImport("fluidsynth")]
		static extern double fluid_synth_get_chorus_level(IntPtr synth);

		//fluid_synth_get_chorus_speed
		[DllImport("fluidsynth")]
		static extern double fluid_synth_get_chorus_speed(IntPtr synth);

		//fluid_synth_get_chorus_depth
		[DllImport("fluidsynth")]
		static extern double fluid_synth_get_chorus_depth(IntPtr synth);

		//fluid_synth_get_chorus_type
		[DllImport("fluidsynth")]
		static extern int fluid_synth_get_chorus_type(IntPtr synth);

		/// <summary>
		/// Native synthesizer handle given by the creator; nothing in this class frees it.
		/// </summary>
		IntPtr synth;
		/// <summary>
		/// Cached on/off state returned by Enabled. It starts false whatever the native chorus
		/// state is, and being internal it can be changed by assembly code without a native call.
		/// </summary>
		internal bool enabled = false;

		internal Chorus(IntPtr synth)
		{
			this.synth = synth;
		}

		public void Set(int voiceCount, double level, double speed, double depthMs, ChorusModulation type)
		{
			fluid_synth_set_chorus(synth, voiceCount, level, speed, depthMs, (int)type);
		}

		public bool Enabled {
			get {
				return enabled;
			}
			set {
				// The native call runs before the cache update, so if it throws, the cached flag
				// keeps its old value.
				fluid_synth_set_chorus_on(synth, value ? 1 : 0);
				enabled = value;
			}
		}

		public int VoiceCount {
			get {
				return fluid_synth_get_chorus_nr(synth);
			}
			set {
				// The level, speed, depth and type are read back from the synth so that only the
				// voice count changes; every setter below costs four native getter calls this way.
				Set(value, Level, Speed, Depth, Modulation);
			}
		}

		public double Level {
			get {
				return fluid_synth_get_chorus_level(synth);
			}
			set {
				Set(VoiceCount, value, Speed, Depth, Modulation);
			}
		}

		public double Speed {
			get {
				return fluid_synth_get_chorus_speed(synth);
			}
			set {
				Set(VoiceCount, Level, value, Depth, Modulation);
			}
		}

		public double Depth {
			get {
				return fluid_synth_get_chorus_depth(synth);
			}
			set {
				Set(VoiceCount, Level, Speed, value, Modulation);
			}
		}

		public ChorusModulation Modulation {
			get {
				// Casting an int to an enum does no range check, so an unnamed native value passes
				// through as a raw ChorusModulation.
				return (ChorusModulation)fluid_synth_get_chorus_type(synth);
			}
			set {
				Set(VoiceCount, Level, Speed, Depth, value);
			}
		}
	}
}
