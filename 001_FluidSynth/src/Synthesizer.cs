using System;
using System.Runtime.InteropServices;

namespace FluidSynth
{
	/// <summary>
	/// Owns one native synth and the audio driver that plays it; both are created from the given
	/// settings in the constructor and freed on dispose.
	/// </summary>
	public class Synthesizer : DisposableClass
	{
		internal readonly IntPtr self;
		readonly IntPtr audioDriver;
		// The native synth keeps using its settings, so they are held as long as the synth.
		Settings settings;

		[DllImport("fluidsynth")]
		static extern IntPtr new_fluid_synth(IntPtr settings);

		[DllImport("fluidsynth")]
		static extern void delete_fluid_synth(IntPtr synth);

		[DllImport("fluidsynth")]
		static extern IntPtr new_fluid_audio_driver(IntPtr settings, IntPtr synth);

		[DllImport("fluidsynth")]
		static extern void delete_fluid_audio_driver(IntPtr driver);

		[DllImport("fluidsynth")]
		static extern int fluid_synth_sfload(IntPtr synth, [In] string filename, int reset_presets);

		[DllImport("fluidsynth")]
		static extern int fluid_synth_sfont_select(IntPtr synth, int chan, int sfont_id);

		[DllImport("fluidsynth")]
		static extern IntPtr fluid_synth_error(IntPtr synth);

		[DllImport("fluidsynth")]
		internal static extern int fluid_synth_handle_midi_event(IntPtr data, IntPtr evt);

		public Synthesizer(Settings settings)
		{
			this.settings = settings;
			self = new_fluid_synth(settings.self);
			// The driver renders the synth on its own thread, to the device or file the settings
			// name (audio.driver).
			audioDriver = new_fluid_audio_driver(settings.self, self);
			Chorus = new Chorus(self);
			Reverb = new Reverb(self);
			Tuning = new Tuning(this);
		}

		protected override void Dispose(bool disposeManaged)
		{
			// The driver goes first, so it no longer renders the synth when that is freed.
			delete_fluid_audio_driver(audioDriver);
			delete_fluid_synth(self);
		}

		public Chorus Chorus { get; }

		public Reverb Reverb { get; }

		public Tuning Tuning { get; }

		/// <summary>
		/// Loads a soundfont file; its presets are assigned to the channels again when resetPresets
		/// is set.
		/// </summary>
		public Soundfont LoadSoundfont(string filename, bool resetPresets)
		{
			CheckDisposed();
			int id = fluid_synth_sfload(self, filename, resetPresets ? 1 : 0);
			if (id == -1)
				throw new FluidSynthException("FluidSynth was not able to load " + filename + ". " + GetLastError());
			return new Soundfont(id);
		}

		public void SetSoundfont(int channel, Soundfont soundfont)
		{
			CheckDisposed();
			if (fluid_synth_sfont_select(self, channel, soundfont.id) == -1)
				throw new FluidSynthException(GetLastError());
		}

		public string GetLastError()
		{
			return Marshal.PtrToStringAnsi(fluid_synth_error(self));
		}
	}
}
