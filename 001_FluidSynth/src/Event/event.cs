/*
 * Wraps native fluidsynth sequencer events in managed classes, one subclass per event kind. Each
 * public subclass constructor first runs the base constructor, which allocates an empty native
 * event, and then calls one native setter that gives that event its kind and fields. Each internal
 * constructor instead wraps a pointer that already exists, and NewEvent picks among these wrappers
 * by reading the native type code. Every wrapper deletes its native event on disposal, whichever
 * constructor made it.
 */
using System;
using System.Runtime.InteropServices;

namespace FluidSynth.Event
{
	public abstract class SequencerEvent : DisposableClass
	{
		/// <summary>
		/// Native event handle, assigned once by either constructor; the Source and Destination
		/// properties and every subclass setter act on it.
		/// </summary>
		internal readonly IntPtr self;

		[DllImport("fluidsynth")]
		extern static IntPtr new_fluid_event ();
		[DllImport("fluidsynth")]
		extern static void delete_fluid_event (IntPtr evt);
		[DllImport("fluidsynth")]
		extern static short fluid_event_get_source (IntPtr evt);
		[DllImport("fluidsynth")]
		extern static short fluid_event_get_dest (IntPtr evt);
		[DllImport("fluidsynth")]
		extern static void fluid_event_set_source (IntPtr evt, short src);
		[DllImport("fluidsynth")]
		extern static void fluid_event_set_dest (IntPtr evt, short dest);
		[DllImport("fluidsynth")]
		extern static int fluid_event_get_type (IntPtr evt);

		/// <summary>
		/// Members take the values 0 to 23 in declared order; NewEvent casts the native int
		/// straight to this enum, so inserting or reordering a member shifts every mapping after
		/// it.
		/// </summary>
		protected internal enum EventType
		{
			Note,
			NoteOn,
			NoteOff,
			AllSoundOff,
			AllNotesOff,
			BankSelect,
			ProgramChange,
			ProgramSelect,
			PitchBend,
			PitchWheelSens,
			Modulation,
			Sustain,
			ControlChange,
			Pan,
			Volume,
			ReverbSend,
			ChorusSend,
			Timer,
			ChannelPressure,
			KeyPressure,
			SystemReset,
			Unregistering,
			Scale,
			LastEvent
		}

		/// <summary>
		/// The base constructor runs before any subclass constructor body, so self already holds a
		/// fresh native event when the subclass fills it in.
		/// </summary>
		protected internal SequencerEvent() { 
			self = new_fluid_event ();
		}

		/// <summary>
		/// Takes over an existing native event; disposing this wrapper deletes that pointer as
		/// well.
		/// </summary>
		internal SequencerEvent (IntPtr evt) {
			self = evt;
		}

		/// <summary>
		/// disposeManaged is not consulted; the native event is deleted on both the explicit and
		/// finalizer paths.
		/// </summary>
		protected override void Dispose (bool disposeManaged) {
			delete_fluid_event (self);
		}

		/// <summary>
		/// Short values go straight to and from the native event, with no conversion or range check
		/// here.
		/// </summary>
		internal short Source {
			get {
				return fluid_event_get_source (self);
			}
			set {
				fluid_event_set_source (self, value);
			}
		}

		internal short Destination {
			get {
				return fluid_event_get_dest (self);
			}
			set {
				fluid_event_set_dest (self, value);
			}
		}

		/// <summary>
		/// Builds the matching wrapper for a native event pointer, based on its native type. Timer,
		/// KeyPressure, Scale, LastEvent and any unknown value return null. When that happens, no
		/// wrapper owns the pointer.
		/// </summary>
		internal static SequencerEvent NewEvent(IntPtr evt){
			// A native value outside 0 to 23 still casts to the enum without error and falls
			// through to the default branch.
			EventType t = (EventType)fluid_event_get_type(evt);
			switch(t){
				case EventType.Note:
					return new NoteEvent(evt);
				case EventType.NoteOn:
					return new NoteOnEvent(evt);
				case EventType.NoteOff:
					return new NoteOffEvent(evt);
				case EventType.AllSoundOff:
					return new AllSoundsOffEvent(evt);
				case EventType.AllNotesOff:
					return new AllNotesOffEvent(evt);
				case EventType.BankSelect:
					return new BankSelectEvent(evt);
				case EventType.ProgramChange:
					return new ProgramChangeEvent(evt);
				case EventType.ProgramSelect:
					return new ProgramSelectEvent(evt);
				case EventType.PitchBend:
					return new PitchBendEvent(evt);
				case EventType.PitchWheelSens:
					return new PitchWheelSensEvent(evt);
				case EventType.Modulation:
					return new ModulationEvent(evt);
				case EventType.Sustain:
					return new SustainEvent(evt);
				case EventType.ControlChange:
					return new ControlChangeEvent(evt);
				case EventType.Pan:
					return new PanEvent(evt);
				case EventType.Volume:
					return new VolumeEvent(evt);
				case EventType.ReverbSend:
					return new ReverbSendEvent(evt);
				case EventType.ChorusSend:
					return new ChorusSendEvent(evt);
				case EventType.ChannelPressure:
					return new ChannelPressureEvent(evt);
				case EventType.SystemReset:
					return new SystemResetEvent(evt);
				case EventType.Unregistering:
					return new UnregisterEvent(evt);
				default:
					return null;
			}
		}
	}

	public class NoteEvent : SequencerEvent
	{
		[DllImport("fluidsynth")]
		extern static void fluid_event_note (IntPtr evt, int channel, short key, short vel, uint duration);

		/// <summary>
		/// A single native call stores channel, key, velocity and duration; duration is unsigned,
		/// so negative lengths cannot be passed.
		/// </summary>
		public NoteEvent (int channel, short key, short velocity, uint duration) {
			fluid_event_note (self, channel, key, velocity, duration);
		}
		/// <summary>
		/// Used by NewEvent when wrapping a native event whose type is Note.
		/// </summary>
		internal NoteEvent (IntPtr evt) : base (evt) {}
	}

	public class NoteOnEvent : SequencerEvent
	{
		[DllImport("fluidsynth")]
		extern static void fluid_event_noteon (IntPtr evt, int channel, short key, short vel);

		/// <summary>
		/// Same as NoteEvent but without a duration, so the note stays on until a matching note-off
		/// arrives.
		/// </summary>
		public NoteOnEvent (int channel, short key, short velocity) {
			fluid_event_noteon (self, channel, key, velocity);
		}
		internal NoteOnEvent (IntPtr evt) : base (evt) {}
	}

	public class NoteOffEvent : SequencerEvent
	{
		[DllImport("fluidsynth")]
		extern static void fluid_event_noteoff (IntPtr evt, int channel, short key);

		/// <summary>
		/// Only channel and key are stored; a note-off here carries no velocity.
		/// </summary>
		public NoteOffEvent (int channel, short key) {
			fluid_event_noteoff (self, channel, key);
		}
		internal NoteOffEvent (IntPtr evt) : base (evt) {}
	}

	public class AllSoundsOffEvent : SequencerEvent
	{
		[DllImport("fluidsynth")]
		extern static void fluid_event_all_sounds_off (IntPtr evt, int channel);

		/// <summary>
		/// Needs only the channel; every channel-wide event below follows the same pattern of one
		/// native call after allocation.
		/// </summary>
		public AllSoundsOffEvent (int channel) {
			fluid_event_all_sounds_off (self, channel);
		}
		internal AllSoundsOffEvent (IntPtr evt) : base (evt) {}
	}

	public class AllNotesOffEvent : SequencerEvent
	{
		[DllImport("fluidsynth")]
		extern static void fluid_event_all_notes_off (IntPtr evt, int channel);
		
		public AllNotesOffEvent (int channel) {
			fluid_event_all_notes_off (self, channel);
		}
		internal AllNotesOffEvent (IntPtr evt) : base (evt) {}
	}

	public class BankSelectEvent : SequencerEvent
	{
		[DllImport("fluidsynth")]
		extern static void fluid_event_bank_select (IntPtr evt, int channel, short bank_num);
		/// <summary>
		/// The bank number is stored on its own; ProgramSelectEvent instead sets soundfont, bank
		/// and preset in one event.
		/// </summary>
		public BankSelectEvent(int channel, short bankNumber){
			fluid_event_bank_select(self, channel, bankNumber);
		}
		internal BankSelectEvent (IntPtr evt) : base (evt) {}
	}

	public class ProgramChangeEvent : SequencerEvent
	{
		[DllImport("fluidsynth")]
		extern static void fluid_event_program_change (IntPtr evt, int channel, short preset_num);

		public ProgramChangeEvent (int channel, short presetNumber){
			fluid_event_program_change(self, channel, presetNumber);
		}
		internal ProgramChangeEvent (IntPtr evt) : base (evt) {}
	}

	public class ProgramSelectEvent : SequencerEvent
	{
		[DllImport("fluidsynth")]
		extern static void fluid_event_program_select (IntPtr evt, int channel, uint sfont_id, short bank_num, short preset_num);

		/// <summary>
		/// sfont must be non-null because its id is read; the int id is cast to the native unsigned
		/// parameter.
		/// </summary>
		public ProgramSelectEvent (int channel, Soundfont sfont, short bankNumber, short presetNumber){
			fluid_event_program_select(self, channel, (uint)sfont.id, bankNumber, presetNumber);
		}
		internal ProgramSelectEvent (IntPtr evt) : base (evt) {}
	}

	public class ControlChangeEvent : SequencerEvent
	{
		[DllImport("fluidsynth")]
		extern static void fluid_event_control_change (IntPtr evt, int channel, short control, short val);

		/// <summary>
		/// control picks the controller number and val its new value; both are passed as short.
		/// </summary>
		public ControlChangeEvent (int channel, short control, short val) {
			fluid_event_control_change (self, channel, control, val);
		}
		internal ControlChangeEvent (IntPtr evt) : base (evt) {}
	}

	public class PitchBendEvent : SequencerEvent
	{
		[DllImport("fluidsynth")]
		extern static void fluid_event_pitch_bend (IntPtr evt, int channel, int val);

		/// <summary>
		/// Unlike the other value events here, the bend value is passed as int rather than short.
		/// </summary>
		public PitchBendEvent (int channel, int val) {
			fluid_event_pitch_bend (self, channel, val);
		}
		internal PitchBendEvent (IntPtr evt) : base (evt) {}
	}

	public class PitchWheelSensEvent : SequencerEvent
	{
		[DllImport("fluidsynth")]
		extern static void fluid_event_pitch_wheelsens (IntPtr evt, int channel, short val);
		/// <summary>
		/// Sets the pitch-wheel sensitivity for the channel, as a short value.
		/// </summary>
		public PitchWheelSensEvent (int channel, short val) {
			fluid_event_pitch_wheelsens (self, channel, val);
		}
		internal PitchWheelSensEvent (IntPtr evt) : base (evt) {}
	}

	public class ModulationEvent : SequencerEvent
	{
		[DllImport("fluidsynth")]
		extern static void fluid_event_modulation (IntPtr evt, int channel, short val);
		
		/// <summary>
		/// Stores a modulation value for the channel in one native call.
		/// </summary>
		public ModulationEvent (int channel, short val) {
			fluid_event_modulation (self, channel, val);
		}
		internal ModulationEvent (IntPtr evt) : base (evt) {}
	}

	public class SustainEvent : SequencerEvent
	{
		[DllImport("fluidsynth")]
		extern static void fluid_event_sustain (IntPtr evt, int channel, short val);

		/// <summary>
		/// Stores a sustain value for the channel; the value is passed through unchanged.
		/// </summary>
		public SustainEvent (int channel, short val) {
			fluid_event_sustain (self, channel, val);
		}
		internal SustainEvent (IntPtr evt) : base (evt) {}
	}

	public class PanEvent : SequencerEvent
	{
		[DllImport("fluidsynth")]
		extern static void fluid_event_pan (IntPtr evt, int channel, short val);
		
		/// <summary>
		/// Stores a pan value for the channel.
		/// </summary>
		public PanEvent (int channel, short val) {
			fluid_event_pan (self, channel, val);
		}
		internal PanEvent (IntPtr evt) : base (evt) {}
	}

	public class VolumeEvent : SequencerEvent
	{
		[DllImport("fluidsynth")]
		extern static void fluid_event_volume (IntPtr evt, int channel, short val);

		/// <summary>
		/// Stores a volume value for the channel.
		/// </summary>
		public VolumeEvent (int channel, short val) {
			fluid_event_volume (self, channel, val);
		}
		internal VolumeEvent (IntPtr evt) : base (evt) {}
	}

	public class ReverbSendEvent : SequencerEvent
	{
		[DllImport("fluidsynth")]
		extern static void fluid_event_reverb_send (IntPtr evt, int channel, short val);
		
		/// <summary>
		/// Stores the reverb send level for the channel.
		/// </summary>
		public ReverbSendEvent (int channel, short val) {
			fluid_event_reverb_send (self, channel, val);
		}
		internal ReverbSendEvent (IntPtr evt) : base (evt) {}
	}

	public class ChorusSendEvent : SequencerEvent
	{
		[DllImport("fluidsynth")]
		extern static void fluid_event_chorus_send (IntPtr evt, int channel, short val);

		/// <summary>
		/// Stores the chorus send level for the channel.
		/// </summary>
		public ChorusSendEvent (int channel, short val) {
			fluid_event_chorus_send (self, channel, val);
		}
		internal ChorusSendEvent (IntPtr evt) : base (evt) {}
	}

	public class ChannelPressureEvent : SequencerEvent
	{
		[DllImport("fluidsynth")]
		extern static void fluid_event_channel_pressure (IntPtr evt, int channel, short val);
		
		/// <summary>
		/// Stores a channel-wide pressure value; NewEvent builds no wrapper for per-key pressure
		/// events.
		/// </summary>
		public ChannelPressureEvent (int channel, short val) {
			fluid_event_channel_pressure (self, channel, val);
		}

		internal ChannelPressureEvent (IntPtr evt) : base (evt) {}
	}

	public class SystemResetEvent : SequencerEvent
	{
		[DllImport("fluidsynth")]
		extern static void fluid_event_system_reset (IntPtr evt);
		
		/// <summary>
		/// Takes no channel or value; the one native call marks the freshly allocated event as a
		/// system reset.
		/// </summary>
		public SystemResetEvent () {
			fluid_event_system_reset (self);
		}
		internal SystemResetEvent (IntPtr evt) : base (evt) {}
	}

	public class UnregisterEvent : SequencerEvent
	{
		[DllImport("fluidsynth")]
		extern static void fluid_event_unregistering (IntPtr evt);
		
		/// <summary>
		/// Like SystemResetEvent, it takes no arguments; NewEvent maps the native Unregistering
		/// type back to this class.
		/// </summary>
		public UnregisterEvent () {
			fluid_event_unregistering (self);
		}
		internal UnregisterEvent (IntPtr evt) : base (evt) {}
	}

}
