/*
 * Manages tuning tables held by a Synthesizer, addressed by bank and preset, and assigns them to
 * channels. Each Create/Activate pair calls the same native function; the Create variant fixes
 * apply at 0, and the other passes the caller's flag. SelectTuning and ResetTuning likewise fix
 * apply at 0. Array lengths are checked before any native call, and a -1 result becomes a
 * FluidSynthException carrying the synthesizer's last error text. ListTunings walks the native
 * tuning iterator lazily.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;
using FluidSynth;
using System.Collections.Generic;

namespace FluidSynth
{
	public class Tuning
	{
		//fluid_synth_activate_key_tuning
		[DllImport("fluidsynth")]
		static extern int fluid_synth_activate_key_tuning(IntPtr synth, int bank, int prog, [In] string name, [In] double[] pitch, int apply);
	
		//fluid_synth_activate_octave_tuning
		[DllImport("fluidsynth")]
		static extern int fluid_synth_activate_octave_tuning(IntPtr synth, int bank, int prog, [In] string name, [In] double[] pitch, int apply);
	
		//fluid_synth_tune_notes
		[DllImport("fluidsynth")]
		static extern int fluid_synth_tune_notes(IntPtr synth, int bank, int prog, int len, [In] int[] keys, [In] double[] pitch, int apply);
	
		//fluid_synth_activate_tuning
		[DllImport("fluidsynth")]
		static extern int fluid_synth_activate_tuning(IntPtr synth, int chan, int bank, int prog, int apply);
	
		//fluid_synth_deactivate_tuning
		[DllImport("fluidsynth")]
		static extern int fluid_synth_deactivate_tuning(IntPtr synth, int chan, int apply);
	
		//fluid_synth_tuning_iteration_start
		[DllImport("fluidsynth")]
		static extern void fluid_synth_tuning_iteration_start(IntPtr synth);
	
		//fluid_synth_tuning_iteration_next
		[DllImport("fluidsynth")]
		static extern int fluid_synth_tuning_iteration_next(IntPtr synth, out int bank, out int prog);
	
		//fluid_synth_tuning_dump
		[DllImport("fluidsynth")]
		static extern int fluid_synth_tuning_dump(IntPtr synth, int bank, int prog, StringBuilder name, int len, [In][Out] double[] pitch);
	
		/// <summary>
		/// Owning synthesizer; every method uses its native handle and its GetLastError text.
		/// </summary>
		Synthesizer synth;

		internal Tuning(Synthesizer synth)
		{
			this.synth = synth;
		}

		public void CreateKeyTuning(int bank, int preset, string name, double[] pitch)
		{
			// A null pitch is passed to native code unchanged; only a non-null array must hold one
			// entry per key, 128 in all.
			if (pitch != null) {
				if (pitch.Length != 128)
					throw new ArgumentException("pitch has to have 128 elements.");
			}
			if (fluid_synth_activate_key_tuning(synth.self, bank, preset, name, pitch, 0) == -1)
				throw new FluidSynthException(synth.GetLastError());
		}

		public void ActivateKeyTuning(int bank, int preset, string name, double[] pitch, bool apply)
		{
			if (pitch != null) {
				if (pitch.Length != 128)
					throw new ArgumentException("pitch has to have 128 elements.");
			}
			if (fluid_synth_activate_key_tuning(synth.self, bank, preset, name, pitch, apply ? 1 : 0) == -1)
				throw new FluidSynthException(synth.GetLastError());
		}

		public void CreateOctaveTuning(int bank, int preset, string name, double[] pitch)
		{
			if (pitch != null) {
				// Octave tunings take 12 entries, one per semitone of the octave, and a null array
				// passes through as in the key variants.
				if (pitch.Length != 12)
					throw new ArgumentException("pitch has to have 12 elements.");
			}
			if (fluid_synth_activate_octave_tuning(synth.self, bank, preset, name, pitch, 0) == -1)
				throw new FluidSynthException(synth.GetLastError());
		}

		public void ActivateOctaveTuning(int bank, int preset, string name, double[] pitch, bool apply)
		{
			if (pitch != null) {
				if (pitch.Length != 12)
					throw new ArgumentException("pitch has to have 12 elements.");
			}
			if (fluid_synth_activate_octave_tuning(synth.self, bank, preset, name, pitch, apply ? 1 : 0) == -1)
				throw new FluidSynthException(synth.GetLastError());
		}

		public void TuneNotes(int bank, int preset, int[] key, double[] pitch, bool apply)
		{
			if (key == null || pitch == null)
				throw new ArgumentException("key and pitch mustn't be null!");
			// Keys and pitches pair by index, and key.Length is sent as the count; for example,
			// keys {60, 64} with two pitches sends len 2.
			if (key.Length != pitch.Length)
				throw new ArgumentException("key and pitch must be of the same size!");
			if (fluid_synth_tune_notes(synth.self, bank, preset, key.Length, key, pitch, apply ? 1 : 0) == -1)
				throw new FluidSynthException(synth.GetLastError());
		}

		public void SelectTuning(int channel, int bank, int preset)
		{
			if (fluid_synth_activate_tuning(synth.self, channel, bank, preset, 0) == -1)
				throw new FluidSynthException(synth.GetLastError());
		}

		public void ActivateTuning(int channel, int bank, int preset, bool apply)
		{
			if (fluid_synth_activate_tuning(synth.self, channel, bank, preset, apply ? 1 : 0) == -1)
				throw new FluidSynthException(synth.GetLastError());
		}

		public void ResetTuning(int channel)
		{
			if (fluid_synth_deactivate_tuning(synth.self, channel, 0) == -1)
				throw new FluidSynthException(synth.GetLastError());
		}

		public void DeactivateTuning(int channel, bool apply)
		{
			if (fluid_synth_deactivate_tuning(synth.self, channel, apply ? 1 : 0) == -1)
				throw new FluidSynthException(synth.GetLastError());
		}

		public IEnumerable<TuningAddress> ListTunings()
		{
			// An iterator method runs nothing until the first MoveNext, so the start call happens
			// only when enumeration begins, and it happens again on each new enumeration.
			fluid_synth_tuning_iteration_start(synth.self);
			// The loop ends when the native call returns 0; each nonzero result yields the bank
			// and program it wrote.
			while (fluid_synth_tuning_iteration_next(synth.self, out int bank, out int prog) != 0) {
				yield return new TuningAddress(bank, prog);
			}
		}

		public void GetTuning(int bank, int preset, out string name, out double[] pitch)
		{
			// A fresh 128-entry array is allocated for the native dump to fill, whatever tuning is
			// requested.
			pitch = new double[128];
			// The 256-character buffer bounds the length of the returned name.
			var str = new StringBuilder(256);
			if (fluid_synth_tuning_dump(synth.self, bank, preset, str, str.Capacity, pitch) == -1)
				throw new FluidSynthException(synth.GetLastError());
			name = str.ToString();
		}

		/// <summary>
		/// A bank and preset pair yielded by ListTunings; its fields are public and mutable, and
		/// only the assembly can construct it with values.
		/// </summary>
		public struct TuningAddress
		{
			public int bank;
			public int preset;

			internal TuningAddress(int bank, int preset)
			{
				this.bank = bank;
				this.preset = preset;
			}
		}
	}
}
