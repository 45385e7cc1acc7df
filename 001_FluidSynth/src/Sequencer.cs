using System;
using System.Runtime.InteropServices;
using FluidSynth.Event;

namespace FluidSynth
{
	/// <summary>
	/// Owns one native sequencer, which plays the events sent to it on the synthesizer registered
	/// as its destination. Ticks are milliseconds of audio rendered by that synth.
	/// </summary>
	public class Sequencer : DisposableClass
	{
		internal readonly IntPtr self;
		// Held so the registered synth lives as long as the sequencer that plays on it.
		Synthesizer synth;
		short synthID = -1;

		[DllImport("fluidsynth")]
		static extern IntPtr new_fluid_sequencer2(int use_system_timer);

		[DllImport("fluidsynth")]
		static extern void delete_fluid_sequencer(IntPtr seq);

		[DllImport("fluidsynth")]
		static extern short fluid_sequencer_register_fluidsynth(IntPtr seq, IntPtr synth);

		[DllImport("fluidsynth")]
		static extern uint fluid_sequencer_get_tick(IntPtr seq);

		[DllImport("fluidsynth")]
		static extern int fluid_sequencer_send_at(IntPtr seq, IntPtr evt, uint time, int absolute);

		[DllImport("fluidsynth")]
		static extern void fluid_sequencer_send_now(IntPtr seq, IntPtr evt);

		[DllImport("fluidsynth")]
		static extern void fluid_sequencer_remove_events(IntPtr seq, short source, short dest, int type);

		[DllImport("fluidsynth")]
		internal static extern int fluid_sequencer_add_midi_event_to_buffer(IntPtr data, IntPtr evt);

		/// <summary>
		/// Since libfluidsynth 2.2 nothing plays the queue of a sequencer on the system timer, so the
		/// native sequencer always follows the sample timer of the registered synth, whose audio
		/// driver plays the queue as it renders; useSystemTimer is not passed on.
		/// </summary>
		public Sequencer(bool useSystemTimer)
		{
			self = new_fluid_sequencer2(0);
		}

		protected override void Dispose(bool disposeManaged)
		{
			delete_fluid_sequencer(self);
		}

		/// <summary>
		/// Registers the synthesizer as the sequencer's destination; SynthID is its client id.
		/// </summary>
		public Synthesizer Synthesizer {
			set {
				CheckDisposed();
				synth = value;
				synthID = fluid_sequencer_register_fluidsynth(self, value.self);
			}
		}

		public int SynthID {
			get {
				return synthID;
			}
		}

		public uint Tick {
			get {
				CheckDisposed();
				return fluid_sequencer_get_tick(self);
			}
		}

		/// <summary>
		/// Schedules the event for the synthesizer at time, in ticks from now or, when absolute is
		/// set, as a tick value. The native queue keeps a copy, so the event is disposed afterwards
		/// when disposeEvent is set.
		/// </summary>
		public void SendAt(SequencerEvent evt, uint time, bool absolute, bool disposeEvent)
		{
			CheckDisposed();
			Address(evt);
			fluid_sequencer_send_at(self, evt.self, time, absolute ? 1 : 0);
			if (disposeEvent)
				evt.Dispose();
		}

		/// <summary>
		/// Cuts every sound on the channel at once, without waiting for the queue.
		/// </summary>
		public void SilenceNotes(int channel)
		{
			CheckDisposed();
			using (var evt = new AllSoundsOffEvent(channel)) {
				Address(evt);
				fluid_sequencer_send_now(self, evt.self);
			}
		}

		/// <summary>
		/// Drops every event still waiting in the queue.
		/// </summary>
		public void RemoveEvents()
		{
			CheckDisposed();
			fluid_sequencer_remove_events(self, -1, -1, -1);
		}

		void Address(SequencerEvent evt)
		{
			evt.Source = -1;
			evt.Destination = synthID;
		}
	}
}
