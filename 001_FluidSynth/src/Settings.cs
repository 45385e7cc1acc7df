/*
 * Owns one native settings object and exposes its named entries as typed properties. Each property
 * pairs a constant key with one of six private helpers: integers and booleans use SetInt/GetInt,
 * with booleans stored as 1 or 0, doubles use SetNum/GetNum, and strings use SetStr/GetStr. Every
 * helper first checks for disposal, then calls the native library and turns a -1 result into an
 * exception. Each property also carries an attribute holding the same key and marking its value
 * kind.
 */
using FluidSynth;
using System;
using System.Text;
using System.Runtime.InteropServices;

namespace FluidSynth
{
	public class Settings : DisposableClass
	{
		/// <summary>
		/// Native settings pointer created in the constructor and released in Dispose; internal so
		/// the rest of the assembly can hand it to native calls.
		/// </summary>
		internal readonly IntPtr self;

		[DllImport("fluidsynth")]
		static extern IntPtr new_fluid_settings();

		[DllImport("fluidsynth")]
		static extern void delete_fluid_settings(IntPtr settings);

		[DllImport("fluidsynth")]
		static extern int fluid_settings_get_type(IntPtr settings, [In] string name);

		[DllImport("fluidsynth")]
		static extern int fluid_settings_setstr(IntPtr settings, [In] string name, [In] string str);

		[DllImport("fluidsynth")]
		static extern int fluid_settings_copystr(IntPtr settings, [In] string name, StringBuilder str, int len);

		[DllImport("fluidsynth")]
		static extern int fluid_settings_str_equal(IntPtr settings, [In] string name, [In] string value);

		[DllImport("fluidsynth")]
		static extern int fluid_settings_setnum(IntPtr settings, [In] string name, double val);

		[DllImport("fluidsynth")]
		static extern int fluid_settings_getnum(IntPtr settings, [In] string name, out double val);

		[DllImport("fluidsynth")]
		static extern int fluid_settings_setint(IntPtr settings, [In] string name, int val);

		[DllImport("fluidsynth")]
		static extern int fluid_settings_getint(IntPtr settings, [In] string name, [In][Out] ref int val);

		public Settings()
		{
			// Created eagerly, so each Settings instance holds one native object until it is
			// disposed or finalized.
			self = new_fluid_settings();
		}

		protected override void Dispose(bool disposeManaged)
		{
			// This runs both from Dispose() and from the finalizer, because the only thing
			// released is native memory. The call is skipped when NeedsDisposing is false, and
			// then this instance never frees the pointer.
			delete_fluid_settings(self);
		}

		internal void SetStr(string name, string str)
		{
			// After Dispose this throws ObjectDisposedException before the freed pointer can reach
			// native code; every helper below does the same.
			CheckDisposed();
			// The settings calls, like those in Tuning, return -1 on failure.
			// Failed setters throw FluidSynthException.
			if (fluid_settings_setstr(self, name, str) == -1) {
				// String concatenation prints a null str as empty, so the message then ends in "to
				// .".
				throw new FluidSynthException("FluidSynth was not able to set " + name + " to " + str + ".");
			}
		}

		internal string GetStr(string name)
		{
			CheckDisposed();
			// The buffer capacity is passed as the length limit, so the text that comes back is
			// bounded by 256 characters.
			var str = new StringBuilder(256);
			if (fluid_settings_copystr(self, name, str, str.Capacity) == -1) {
				// Getters report a failure as ArgumentException, while setters throw
				// FluidSynthException. Any -1 result lands here, whether or not the key is
				// actually missing.
				throw new ArgumentException("The value " + name + " doesn't exist.");
			}
			return str.ToString();
		}

		internal void SetNum(string name, double val)
		{
			CheckDisposed();
			if (fluid_settings_setnum(self, name, val) == -1) {
				// Concatenation formats the double with the current culture, so 0.5 may appear as
				// "0,5" in the message.
				throw new FluidSynthException("FluidSynth was not able to set " + name + " to " + val + ".");
			}
		}

		internal double GetNum(string name)
		{
			CheckDisposed();
			double val = 0;
			// On success val holds what the native call wrote through the out pointer; the zero
			// above is never returned after a failure, because the failure throws.
			if (fluid_settings_getnum(self, name, out val) == -1) {
				throw new ArgumentException("The value " + name + " doesn't exist.");
			}
			return val;
		}

		internal void SetInt(string name, int val)
		{
			CheckDisposed();
			if (fluid_settings_setint(self, name, val) == -1) {
				throw new FluidSynthException("FluidSynth was not able to set " + name + " to " + val + ".");
			}
		}

		internal int GetInt(string name)
		{
			CheckDisposed();
			int val = 0;
			// Passed by ref, so 0 goes in and the native value replaces it on success.
			if (fluid_settings_getint(self, name, ref val) == -1) {
				throw new ArgumentException("The value " + name + " doesn't exist.");
			}
			return val;
		}

		/// <summary>
		/// Keys are constants so that each property and its attribute share one string; renaming a
		/// key means changing only the constant.
		/// </summary>
		const string synthAudioChannels = "synth.audio-channels";
		/// <summary>
		/// The attribute only tags the property with its key and kind; neither accessor reads it.
		/// </summary>
		[IntegerSetting(synthAudioChannels)]
		public int SynthAudioChannels {
			get {
				return GetInt(synthAudioChannels);
			}
			set {
				SetInt(synthAudioChannels, value);
			}
		}

		const string synthAudioGroups = "synth.audio-groups";
		[IntegerSetting(synthAudioGroups)]
		public int SynthAudioGroups {
			get {
				return GetInt(synthAudioGroups);
			}
			set {
				SetInt(synthAudioGroups, value);
			}
		}

		const string synthChorusActive = "synth.chorus.active";
		[BooleanSetting(synthChorusActive)]
		public bool SynthChorusActive {
			get {
				// Only an exact 1 reads as true. A stored 0, 2 or -1 all read as false.
				return GetInt(synthChorusActive) == 1;
			}
			set {
				// Booleans live in integer settings, so true writes 1 and false writes 0 through
				// SetInt.
				SetInt(synthChorusActive, value ? 1 : 0);
			}
		}

		const string synthCpuCores = "synth.cpu-cores";
		[IntegerSetting(synthCpuCores)]
		public int SynthCpuCores {
			get {
				return GetInt(synthCpuCores);
			}
			set {
				SetInt(synthCpuCores, value);
			}
		}

		const string synthDeviceId = "synth.device-id";
		[IntegerSetting(synthDeviceId)]
		public int SynthDeviceId {
			get {
				return GetInt(synthDeviceId);
			}
			set {
				SetInt(synthDeviceId, value);
			}
		}

		const string synthGain = "synth.gain";
		[DoubleSetting(synthGain)]
		public double SynthGain {
			get {
				// A double setting, so it is read with GetNum; an unknown key comes back as
				// ArgumentException.
				return GetNum(synthGain);
			}
			set {
				SetNum(synthGain, value);
			}
		}

		const string synthLadspaActive = "synth.ladspa.active";
		[BooleanSetting(synthLadspaActive)]
		public bool SynthLadspaActive {
			get {
				return GetInt(synthLadspaActive) == 1;
			}
			set {
				SetInt(synthLadspaActive, value ? 1 : 0);
			}
		}

		const string synthMidiChannels = "synth.midi-channels";
		[IntegerSetting(synthMidiChannels)]
		public int SynthMidiChannels {
			get {
				return GetInt(synthMidiChannels);
			}
			set {
				SetInt(synthMidiChannels, value);
			}
		}

		const string synthMidiBankSelect = "synth.midi-bank-select";
		/// <summary>
		/// String settings come back through GetStr's 256-character buffer.
		/// </summary>
		[StringSetting(synthMidiBankSelect)]
		public string SynthMidiBankSelect {
			get {
				return GetStr(synthMidiBankSelect);
			}
			set {
				// A null value is marshalled to native code as a null pointer; SetStr does not
				// check for it.
				SetStr(synthMidiBankSelect, value);
			}
		}

		const string synthMinNoteLength = "synth.min-note-length";
		[IntegerSetting(synthMinNoteLength)]
		public int SynthMinNoteLength {
			get {
				return GetInt(synthMinNoteLength);
			}
			set {
				SetInt(synthMinNoteLength, value);
			}
		}

		const string synthParallelRender = "synth.parallel-render";
		[BooleanSetting(synthParallelRender)]
		public bool SynthParallelRender {
			get {
				return GetInt(synthParallelRender) == 1;
			}
			set {
				SetInt(synthParallelRender, value ? 1 : 0);
			}
		}

		const string synthPolyphony = "synth.polyphony";
		[IntegerSetting(synthPolyphony)]
		public int SynthPolyphony {
			get {
				return GetInt(synthPolyphony);
			}
			set {
				SetInt(synthPolyphony, value);
			}
		}

		const string synthReverbActive = "synth.reverb.active";
		[BooleanSetting(synthReverbActive)]
		public bool SynthReverbActive {
			get {
				return GetInt(synthReverbActive) == 1;
			}
			set {
				SetInt(synthReverbActive, value ? 1 : 0);
			}
		}

		const string synthSampleRate = "synth.sample-rate";
		[DoubleSetting(synthSampleRate)]
		public double SynthSampleRate {
			get {
				// Held as a double even though typical rates are whole numbers, so it goes through
				// GetNum/SetNum and not the integer helpers.
				return GetNum(synthSampleRate);
			}
			set {
				SetNum(synthSampleRate, value);
			}
		}

		const string synthThreadsafeApi = "synth.threadsafe-api";
		[BooleanSetting(synthThreadsafeApi)]
		public bool SynthThreadsafeApi {
			get {
				return GetInt(synthThreadsafeApi) == 1;
			}
			set {
				SetInt(synthThreadsafeApi, value ? 1 : 0);
			}
		}

		const string synthVerbose = "synth.verbose";
		[BooleanSetting(synthVerbose)]
		public bool SynthVerbose {
			get {
				return GetInt(synthVerbose) == 1;
			}
			set {
				SetInt(synthVerbose, value ? 1 : 0);
			}
		}

		const string audioDriver = "audio.driver";
		/// <summary>
		/// Driver names are passed through unchecked; the native side accepts an unknown name here
		/// and only fails to create that driver when a Synthesizer is made.
		/// </summary>
		[StringSetting(audioDriver)]
		public string AudioDriver {
			get {
				return GetStr(audioDriver);
			}
			set {
				SetStr(audioDriver, value);
			}
		}

		const string audioPeriods = "audio.periods";
		[IntegerSetting(audioPeriods)]
		public int AudioPeriods {
			get {
				return GetInt(audioPeriods);
			}
			set {
				SetInt(audioPeriods, value);
			}
		}

		const string audioPeriodSize = "audio.period-size";
		[IntegerSetting(audioPeriodSize)]
		public int AudioPeriodSize {
			get {
				return GetInt(audioPeriodSize);
			}
			set {
				SetInt(audioPeriodSize, value);
			}
		}

		const string audioRealtimePriority = "audio.realtime-prio";
		[IntegerSetting(audioRealtimePriority)]
		public int AudioRealtimePriority {
			get {
				return GetInt(audioRealtimePriority);
			}
			set {
				// No range is checked here; any value the native side rejects surfaces as a
				// FluidSynthException from SetInt.
				SetInt(audioRealtimePriority, value);
			}
		}

		const string audioSampleFormat = "audio.sample-format";
		[StringSetting(audioSampleFormat)]
		public string AudioSampleFormat {
			get {
				return GetStr(audioSampleFormat);
			}
			set {
				SetStr(audioSampleFormat, value);
			}
		}

		const string audioAlsaDevice = "audio.alsa.device";
		[StringSetting(audioAlsaDevice)]
		public string AudioAlsaDevice {
			get {
				return GetStr(audioAlsaDevice);
			}
			set {
				SetStr(audioAlsaDevice, value);
			}
		}

		const string audioCoreAudioDevice = "audio.coreaudio.device";
		[StringSetting(audioCoreAudioDevice)]
		public string AudioCoreAudioDevice {
			get {
				return GetStr(audioCoreAudioDevice);
			}
			set {
				SetStr(audioCoreAudioDevice, value);
			}
		}

		const string audioDirectSoundDevice = "audio.dsound.device";
		[StringSetting(audioDirectSoundDevice)]
		public string AudioDirectSoundDevice {
			get {
				return GetStr(audioDirectSoundDevice);
			}
			set {
				SetStr(audioDirectSoundDevice, value);
			}
		}

		const string audioFileEndian = "audio.file.endian";
		[StringSetting(audioFileEndian)]
		public string AudioFileEndian {
			get {
				return GetStr(audioFileEndian);
			}
			set {
				SetStr(audioFileEndian, value);
			}
		}

		const string audioFileFormat = "audio.file.format";
		[StringSetting(audioFileFormat)]
		public string AudioFileFormat {
			get {
				return GetStr(audioFileFormat);
			}
			set {
				SetStr(audioFileFormat, value);
			}
		}

		const string audioFileName = "audio.file.name";
		[StringSetting(audioFileName)]
		public string AudioFileName {
			get {
				// A path read back is limited by GetStr's 256-character buffer.
				return GetStr(audioFileName);
			}
			set {
				SetStr(audioFileName, value);
			}
		}

		const string audioFileType = "audio.file.type";
		[StringSetting(audioFileType)]
		public string AudioFileType {
			get {
				return GetStr(audioFileType);
			}
			set {
				SetStr(audioFileType, value);
			}
		}

		const string audioJackAutoconnect = "audio.jack.autoconnect";
		[BooleanSetting(audioJackAutoconnect)]
		public bool AudioJackAutoconnect {
			get {
				return GetInt(audioJackAutoconnect) == 1;
			}
			set {
				// Same 1/0 mapping as the other boolean settings; reads treat anything but 1 as
				// false.
				SetInt(audioJackAutoconnect, value ? 1 : 0);
			}
		}

		const string audioJackId = "audio.jack.id";
		[StringSetting(audioJackId)]
		public string AudioJackId {
			get {
				return GetStr(audioJackId);
			}
			set {
				SetStr(audioJackId, value);
			}
		}

		const string audioJackMulti = "audio.jack.multi";
		[BooleanSetting(audioJackMulti)]
		public bool AudioJackMulti {
			get {
				return GetInt(audioJackMulti) == 1;
			}
			set {
				SetInt(audioJackMulti, value ? 1 : 0);
			}
		}

		const string audioJackServer = "audio.jack.server";
		[StringSetting(audioJackServer)]
		public string AudioJackServer {
			get {
				return GetStr(audioJackServer);
			}
			set {
				SetStr(audioJackServer, value);
			}
		}

		const string audioOssDevice = "audio.oss.device";
		[StringSetting(audioOssDevice)]
		public string AudioOssDevice {
			get {
				return GetStr(audioOssDevice);
			}
			set {
				SetStr(audioOssDevice, value);
			}
		}

		const string audioPortAudioDevice = "audio.portaudio.device";
		[StringSetting(audioPortAudioDevice)]
		public string AudioPortAudioDevice {
			get {
				return GetStr(audioPortAudioDevice);
			}
			set {
				SetStr(audioPortAudioDevice, value);
			}
		}

		const string audioPulseAudioDevice = "audio.pulseaudio.device";
		[StringSetting(audioPulseAudioDevice)]
		public string AudioPulseAudioDevice {
			get {
				return GetStr(audioPulseAudioDevice);
			}
			set {
				SetStr(audioPulseAudioDevice, value);
			}
		}

		const string audioPulseAudioServer = "audio.pulseaudio.server";
		[StringSetting(audioPulseAudioServer)]
		public string AudioPulseAudioServer {
			get {
				return GetStr(audioPulseAudioServer);
			}
			set {
				SetStr(audioPulseAudioServer, value);
			}
		}

		const string midiDriver = "midi.driver";
		[StringSetting(midiDriver)]
		public string MidiDriver {
			get {
				return GetStr(midiDriver);
			}
			set {
				// Passed to SetStr without validation, just as AudioDriver is.
				SetStr(midiDriver, value);
			}
		}

		const string midiRealtimePriority = "midi.realtime-prio";
		[IntegerSetting(midiRealtimePriority)]
		public int MidiRealtimePriority {
			get {
				return GetInt(midiRealtimePriority);
			}
			set {
				SetInt(midiRealtimePriority, value);
			}
		}

		const string midiAlsaDevice = "midi.alsa.device";
		[StringSetting(midiAlsaDevice)]
		public string MidiAlsaDevice {
			get {
				return GetStr(midiAlsaDevice);
			}
			set {
				SetStr(midiAlsaDevice, value);
			}
		}

		const string midiAlsaSeqDevice = "midi.alsa_seq.device";
		[StringSetting(midiAlsaSeqDevice)]
		public string MidiAlsaSeqDevice {
			get {
				return GetStr(midiAlsaSeqDevice);
			}
			set {
				SetStr(midiAlsaSeqDevice, value);
			}
		}

		const string midiAlsaSeqId = "midi.alsa_seq.id";
		[StringSetting(midiAlsaSeqId)]
		public string MidiAlsaSeqId {
			get {
				return GetStr(midiAlsaSeqId);
			}
			set {
				SetStr(midiAlsaSeqId, value);
			}
		}

		const string midiJackId = "midi.jack.id";
		[StringSetting(midiJackId)]
		public string MidiJackId {
			get {
				return GetStr(midiJackId);
			}
			set {
				SetStr(midiJackId, value);
			}
		}

		const string midiJackServer = "midi.jack.server";
		[StringSetting(midiJackServer)]
		public string MidiJackServer {
			get {
				return GetStr(midiJackServer);
			}
			set {
				SetStr(midiJackServer, value);
			}
		}

		const string midiOssDevice = "midi.oss.device";
		[StringSetting(midiOssDevice)]
		public string MidiOssDevice {
			get {
				return GetStr(midiOssDevice);
			}
			set {
				SetStr(midiOssDevice, value);
			}
		}

		const string midiPortname = "midi.portname";
		[StringSetting(midiPortname)]
		public string MidiPortname {
			get {
				return GetStr(midiPortname);
			}
			set {
				SetStr(midiPortname, value);
			}
		}

		const string playerResetSynth = "player.reset-synth";
		[BooleanSetting(playerResetSynth)]
		public bool PlayerResetSynth {
			get {
				return GetInt(playerResetSynth) == 1;
			}
			set {
				// Boolean kept as 1 or 0, like the synth flags above.
				SetInt(playerResetSynth, value ? 1 : 0);
			}
		}

		/// <summary>
		/// Adding a setting follows the pattern used throughout: a key constant, the matching
		/// attribute, and accessors that call the helper for the key's native type.
		/// </summary>
		const string playerTimingSource = "player.timing-source";
		[StringSetting(playerTimingSource)]
		public string PlayerTimingSource {
			get {
				return GetStr(playerTimingSource);
			}
			set {
				SetStr(playerTimingSource, value);
			}
		}
	}
}
