using System;
using System.Runtime.InteropServices;
using System.Threading;

namespace FluidSynth
{
	/// <summary>
	/// Router for MIDI event going through a channel.
	/// You can use them to cut, split or transform events on different channels
	/// for example, adjusting volume, pitch bend or key pressure values on
	/// chords performed by a MIDI keyboard.
	/// </summary>
	public class MidiRouter : DisposableClass
	{
		internal IntPtr self;

		Settings settings;

		[DllImport("fluidsynth")]
		extern static IntPtr new_fluid_midi_router (IntPtr settings, handle_midi_event_func_t handler, IntPtr event_handler_data);
		[DllImport("fluidsynth")]
		extern static int delete_fluid_midi_router (IntPtr router);
		[DllImport("fluidsynth")]
		extern static int fluid_midi_router_set_default_rules (IntPtr router);
		[DllImport("fluidsynth")]
		extern static int fluid_midi_router_clear_rules (IntPtr router);
        [DllImport("fluidsynth")]
		extern static int fluid_midi_router_add_rule (IntPtr router, IntPtr rule, int type);
		[
		 DllImport("fluidsynth")]
		extern internal static int fluid_midi_router_handle_midi_event (IntPtr router, IntPtr evt);

		/// <summary>
		/// Held in static readonly fields so the delegates stay reachable. The native router keeps
		/// their function pointers, and a collected delegate would leave those pointers dangling.
		/// </summary>
		static readonly handle_midi_event_func_t ownHandler = HandleMidiEvent;
		static readonly handle_midi_event_func_t synthHandler = Synthesizer.fluid_synth_handle_midi_event;
		static readonly handle_midi_event_func_t sequencerHandler = Sequencer.fluid_sequencer_add_midi_event_to_buffer;

        /// <summary>
        /// Set only by the constructor that takes just settings. It keeps this router alive while
        /// native code holds the handle, and it is how HandleMidiEvent finds the router again.
        /// </summary>
        GCHandle callbackHandle;
        bool hasCallback = false;

		MidiEventHandler acceptedMidiEvent;
		/// <summary>
		/// add and remove retry a compare-exchange until no other thread has changed acceptedMidiEvent in between.
		/// This keeps the handler list consistent without taking a lock.
		/// </summary>
		public event MidiEventHandler AcceptedMidiEvent {
			add {
				MidiEventHandler handler = acceptedMidiEvent;
				MidiEventHandler assumedHandler;
				do {
					assumedHandler = handler;
					MidiEventHandler newHandler = (MidiEventHandler)Delegate.Combine (assumedHandler, value);
					handler = Interlocked.CompareExchange (ref acceptedMidiEvent, newHandler, assumedHandler);
				}
				while (handler != assumedHandler);
			}
			remove {
				MidiEventHandler handler = acceptedMidiEvent;
				MidiEventHandler assumedHandler;
				do {
					assumedHandler = handler;
					MidiEventHandler newHandler = (MidiEventHandler)Delegate.Remove (assumedHandler, value);
					handler = Interlocked.CompareExchange (ref acceptedMidiEvent, newHandler, assumedHandler);
				}
				while (handler != assumedHandler);
			}
		}

		public MidiRouter (Settings settings) {
            // The handle is allocated before the native router is created, because it is passed in
            // as the callback data.
            callbackHandle = GCHandle.Alloc(this);
            hasCallback = true;
            self = new_fluid_midi_router (settings.self, ownHandler, (IntPtr)callbackHandle);
			this.settings = settings;
		}

        /// <summary>
        /// Native callback for routers built with settings only. data is the GCHandle from the
        /// constructor, and the handle must not be freed while the router can still deliver events.
        /// The return value is always 0.
        /// </summary>
        static int HandleMidiEvent (IntPtr data, IntPtr evt) {
            MidiRouter r = (((GCHandle)data).Target as MidiRouter);
            MidiEventHandler h = r.acceptedMidiEvent;
            if (h != null)
                h(new MidiEvent(evt));
            return 0;
        }

		/// <summary>
		/// Initializes a new instance of the <see cref="FluidSynth.MidiRouter"/> class
		/// with a synthesizer for handling events.
		/// So the synthesizer is the sender of the events
		/// as well as the one to receive them;
		/// therefore it is possible to build loops when using different rules
		/// when creating the router object.
		/// </summary>
		/// <param name="settings">
		/// Synthesizer settings for creating a default driver the router
		/// uses for event polling and handling from a MIDI device.
		/// </param>
		/// <param name="synth">
		/// The synthesizer to send and receive events from.
		/// </param>
		public MidiRouter (Settings settings, Synthesizer synth) {
			// Routed events go straight to the synthesizer. No GCHandle is allocated, so Dispose
			// frees nothing extra.
			self = new_fluid_midi_router (settings.self, synthHandler, synth.self);
			this.settings = settings;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="FluidSynth.MidiRouter"/> class
		/// with a Sequencer. When handling events, the sequencer just adds the events
		/// to its queue, where as synthesizer directly handles the events.
		/// </summary>
		/// <param name="settings">
		/// Synthesizer settings for creating a default driver the router
		/// uses for event polling and handling from a MIDI device.
		/// </param>
		/// <param name="sequencer">
		/// the sequencer to send and receive events from.
		/// </param>
		public MidiRouter (Settings settings, Sequencer sequencer) {
			self = new_fluid_midi_router (settings.self, sequencerHandler, sequencer.self);
			this.settings = settings;
		}

		/// <summary>
		/// The native router is deleted before the handle is freed. Freeing the handle first would
		/// let an in-flight callback see a handle that is no longer valid.
		/// </summary>
		protected override void Dispose (bool disposeManaged) {
			delete_fluid_midi_router (this.self);
            if (hasCallback) {
                callbackHandle.Free();
            }
		}

		/// <summary>
		/// Types of rules to use with <see cref="AddRule"/>
		/// </summary>
		public enum RuleType
		{
			/// <summary>
			/// Rule for note events.
			/// </summary>
			Note = 0,
			CC = 1,
			ProgChange = 2,
			PitchBend = 3,
			ChannelPressure = 4,
			KeyPressure = 5,
			Count = 6
		}

		/// <summary>
		/// Sets the default rules for mapping all available channels 1:1 to the synthesizer.
		/// </summary>
		public void SetDefaultRules ()
		{
			CheckDisposed();
			fluid_midi_router_set_default_rules (this.self);
		}

		/// <summary>
		/// Clears all rules.
		/// Use this before applying default rules to get rid of
		/// rules applied by default
		/// </summary>
		public void ClearRules ()
		{
			CheckDisposed();
			fluid_midi_router_clear_rules (this.self);
		}

		/// <summary>
		/// Adds a new rule to the router.
		/// The rule object will be disposed at this point.
		/// </summary>
		/// <param name="rule">The rule to add to the router</param>
		/// <param name="type">
		/// The <see cref="RuleType"/> defining the particular events
		/// this rule handles.
		/// </param>
		public void AddRule (MidiRouterRule rule, RuleType type)
		{
			CheckDisposed();
			// The native router takes ownership of the rule. The native result is ignored, so the
			// rule is handed over even if adding it fails.
			fluid_midi_router_add_rule (this.self, rule.self, (int)type);

			// As the MidiRouter takes the ownership
			// of the rule, don't let the wrapper delete
			// the native rule
			rule.NeedsDisposing = false;
			rule.Dispose();
		}

		/// <summary>
		/// Handles the specified MIDI <see cref="FluidSynth.MidiEvent"/> .
		/// </summary>
		/// <param name='evt'>
		/// Event.
		/// </param>
		public void HandleMidiEvent (MidiEvent evt){
			CheckDisposed();
			fluid_midi_router_handle_midi_event(this.self, evt.self);
		}
	}

	/// <summary>
	/// Classes representing rules to handle MIDI events.
	/// </summary>
	public class MidiRouterRule : DisposableClass
	{
		internal IntPtr self;

		[DllImport("fluidsynth")]
		extern static IntPtr new_fluid_midi_router_rule ();
		[DllImport("fluidsynth")]
		extern static void delete_fluid_midi_router_rule (IntPtr rule);
		[DllImport("fluidsynth")]
		extern static void fluid_midi_router_rule_set_chan (IntPtr rule, int min, int max, float mul, int add);
		[DllImport("fluidsynth")]
		extern static void fluid_midi_router_rule_set_param1 (IntPtr rule, int min, int max, float mul, int add);
		[DllImport("fluidsynth")]
		extern static void fluid_midi_router_rule_set_param2 (IntPtr rule, int min, int max, float mul, int add);

		/// <summary>
		/// Initializes a new instance of the <see cref="FluidSynth.MidiRouterRule"/> class
		/// </summary>
		public MidiRouterRule () {
			self = new_fluid_midi_router_rule();
		}

		protected override void Dispose (bool disposeManaged) {
			delete_fluid_midi_router_rule (this.self);
		}

		/// <summary>
		/// Specifies criteria for the selection of MIDI channel values that will be passed
		/// on by this rule.
		/// </summary>
		/// <param name="min">Minimum MIDI channel value to pass on (inclusive)</param>
		/// <param name="max">Maximum MIDI channel value to pass on (inclusive)</param>
		/// <param name="multVal">Multiplicative adjustment value</param>
		/// <param name="addVal">Additive adjustment value</param>
		public void SetChannel (int min, int max, float multVal, int addVal) {
			// A passing value is transformed as value * multVal + addVal. For example, mul 1 and
			// add 1 shift channel 0 to channel 1.
			CheckDisposed();
			fluid_midi_router_rule_set_chan (self, min, max, multVal, addVal);
		}
		/// <summary>
		/// Specifies criteria for the first event data field (i.e. the note number for note events
		/// or controller number for CC events) of MIDI events that will be passed on by this rule.
		/// </summary>
		/// <param name="min">Minimum field value to pass on (inclusive)</param>
		/// <param name="max">Maximum field value to pass on (inclusive)</param>
		/// <param name="multVal">Multiplicative adjustment value</param>
		/// <param name="addVal">Additive adjustment value</param>
		public void SetParam1 (int min, int max, float multVal, int addVal) {
			CheckDisposed();
			fluid_midi_router_rule_set_param1 (self, min, max, multVal, addVal);
		}

		/// <summary>
		/// Specifies criteria for the second event data field (i.e. the note velocity value for
		/// note events or CC value of CC events) of MIDI events that will be passed on by this rule.
		/// </summary>
		/// <param name="min">Minimum field value to pass on (inclusive)</param>
		/// <param name="max">Maximum field value to pass on (inclusive)</param>
		/// <param name="multVal">Multiplicative adjustment value</param>
		/// <param name="addVal">Additive adjustment value</param>
		public void SetParam2 (int min, int max, float multVal, int addVal) {
			CheckDisposed();
			fluid_midi_router_rule_set_param2 (self, min, max, multVal, addVal);
		}
	}
}
