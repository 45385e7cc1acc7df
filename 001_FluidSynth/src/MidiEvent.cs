using System;
using System.Runtime.InteropServices;

namespace FluidSynth
{
	/// <summary>
	/// Native signature of the MIDI event handlers that drivers and routers pass events on to.
	/// </summary>
	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	internal delegate int handle_midi_event_func_t(IntPtr data, IntPtr evt);

	public delegate void MidiEventHandler(MidiEvent evt);

	/// <summary>
	/// A native MIDI event. One made with the public constructor is owned and deleted on dispose;
	/// one handed to a callback belongs to the native side and is only valid during that callback.
	/// </summary>
	public class MidiEvent : DisposableClass
	{
		internal readonly IntPtr self;

		[DllImport("fluidsynth")]
		static extern IntPtr new_fluid_midi_event();

		[DllImport("fluidsynth")]
		static extern void delete_fluid_midi_event(IntPtr evt);

		[DllImport("fluidsynth")]
		static extern int fluid_midi_event_get_type(IntPtr evt);

		[DllImport("fluidsynth")]
		static extern int fluid_midi_event_set_type(IntPtr evt, int type);

		[DllImport("fluidsynth")]
		static extern int fluid_midi_event_get_channel(IntPtr evt);

		[DllImport("fluidsynth")]
		static extern int fluid_midi_event_set_channel(IntPtr evt, int chan);

		[DllImport("fluidsynth")]
		static extern int fluid_midi_event_get_key(IntPtr evt);

		[DllImport("fluidsynth")]
		static extern int fluid_midi_event_set_key(IntPtr evt, int key);

		[DllImport("fluidsynth")]
		static extern int fluid_midi_event_get_velocity(IntPtr evt);

		[DllImport("fluidsynth")]
		static extern int fluid_midi_event_set_velocity(IntPtr evt, int vel);

		public MidiEvent()
		{
			self = new_fluid_midi_event();
		}

		internal MidiEvent(IntPtr evt)
		{
			self = evt;
			NeedsDisposing = false;
		}

		protected override void Dispose(bool disposeManaged)
		{
			delete_fluid_midi_event(self);
		}

		/// <summary>
		/// The MIDI status without the channel, e.g. 0x90 for a note on.
		/// </summary>
		public int Type {
			get {
				return fluid_midi_event_get_type(self);
			}
			set {
				fluid_midi_event_set_type(self, value);
			}
		}

		public int Channel {
			get {
				return fluid_midi_event_get_channel(self);
			}
			set {
				fluid_midi_event_set_channel(self, value);
			}
		}

		public int Key {
			get {
				return fluid_midi_event_get_key(self);
			}
			set {
				fluid_midi_event_set_key(self, value);
			}
		}

		public int Velocity {
			get {
				return fluid_midi_event_get_velocity(self);
			}
			set {
				fluid_midi_event_set_velocity(self, value);
			}
		}
	}
}
