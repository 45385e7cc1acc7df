using System;
using System.Runtime.InteropServices;
using System.Threading;

namespace FluidSynth {

	/// <summary>
	/// A class for handling of MIDI events.
	/// Depending on how you initialize this, this track can
	/// work as a sequencer track or as a player right away.
	/// 
	/// For an example of how to use midi drivers to get events from hardware
	/// devices, take a look at http://sourceforge.net/p/fluidsynth/wiki/FluidSynthMIDIInterfaces.
	/// </summary>
	///<remarks>
	/// MIDI drivers are different from MIDI routers. MIDI routers route MIDI events from
	/// MIDI track onto synthesizers or sequencers (not devices).
	/// So if you are targeting hardware based MIDI devices using MIDI tracks, you will
	/// have to use a MIDI driver getting and sending events onto the MIDI driver.
	///</remarks>
	public class MidiDriver : DisposableClass {

		/// <summary>
		/// Each constructor routes incoming device events to one target. Only the constructor
		/// taking just settings raises ReceivedMidiEvent.
		/// </summary>
		IntPtr self;

        GCHandle callbackHandle;
        bool hasCallback = false;

		Settings settings;

		[DllImport("fluidsynth")]
		extern static IntPtr new_fluid_midi_driver (IntPtr settings, handle_midi_event_func_t handler, IntPtr event_handler_data);
		[DllImport("fluidsynth")]
		extern static void delete_fluid_midi_driver (IntPtr driver);

		/// <summary>
		/// Static fields keep these delegates reachable for as long as the native drivers hold
		/// their function pointers.
		/// </summary>
		static readonly handle_midi_event_func_t ownHandler = HandleMidiEvent;
		static readonly handle_midi_event_func_t routerHandler = MidiRouter.fluid_midi_router_handle_midi_event;
		static readonly handle_midi_event_func_t synthHandler = Synthesizer.fluid_synth_handle_midi_event;
		static readonly handle_midi_event_func_t sequencerHandler = Sequencer.fluid_sequencer_add_midi_event_to_buffer;

		/// <summary>
		/// Initializes a new instance of the <see cref="FluidSynth.MidiDriver"/> class.
		/// The instance will handle midi events coming from the specified <see cref="MidiRouter"/>.
		/// How exactly this happens is configured through <see cref="MidiRouterRule"/>s inside the router.
		/// </summary>
		/// <param name='settings'>
		/// Settings.
		/// </param>
		/// <param name='router'>
		/// Router.
		/// </param>
		public MidiDriver(Settings settings, MidiRouter router){
			self = new_fluid_midi_driver(settings.self, routerHandler, router.self);
			this.settings = settings;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="FluidSynth.MidiDriver"/> class.
		/// The instance will directly handle midi events and send them to a specific
		/// <see cref="Synthesizer"/> instance.
		/// This is a specialized way bypassing the MIDI router for simple or fast direct event handling.
		/// </summary>
		/// <param name='settings'>
		/// Settings.
		/// </param>
		/// <param name='synth'>
		/// Synth.
		/// </param>
		public MidiDriver(Settings settings, Synthesizer synth){
			self = new_fluid_midi_driver(settings.self, synthHandler, synth.self);
			this.settings = settings;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="FluidSynth.MidiDriver"/> class.
		/// The instance will directly handle midi events and add them to the specified
		/// <see cref="Sequencer"/> instance.
		/// This is a specialized way bypassing the MIDI router for simple or fast direct event handling.
		/// </summary>
		/// <param name='settings'>
		/// Settings.
		/// </param>
		/// <param name='sequencer'>
		/// Sequencer.
		/// </param>
		public MidiDriver(Settings settings, Sequencer sequencer){
			self = new_fluid_midi_driver(settings.self, sequencerHandler, sequencer.self);
			this.settings = settings;
		}

		MidiEventHandler receivedMidiEvent;

		/// <summary>
		/// Raised when any kind of midi event arrives at the driver.
		/// </summary>
		public event MidiEventHandler ReceivedMidiEvent {
			add {
				MidiEventHandler handler = receivedMidiEvent;
				MidiEventHandler assumedHandler;
				do {
					assumedHandler = handler;
					MidiEventHandler newHandler = (MidiEventHandler)Delegate.Combine (assumedHandler, value);
					handler = Interlocked.CompareExchange (ref receivedMidiEvent, newHandler, assumedHandler);
				} while (handler != assumedHandler);
			}
			remove {
				MidiEventHandler handler = receivedMidiEvent;
				MidiEventHandler assumedHandler;
				do {
					assumedHandler = handler;
					MidiEventHandler newHandler = (MidiEventHandler)Delegate.Remove (assumedHandler, value);
					handler = Interlocked.CompareExchange (ref receivedMidiEvent, newHandler, assumedHandler);
				} while (handler != assumedHandler);
			}
		}


		/// <summary>
		/// Initializes a new instance of the <see cref="MidiDriver"/> class
		/// and hooks up the <see cref="ReceivedMidiEvent"/> in the process.
		/// </summary>
		/// <param name="settings">Settings.</param>
		public MidiDriver(Settings settings){
            // The handle must be created before the native driver, because it is passed to the
            // driver as the callback data. It keeps this instance alive until Dispose frees it.
            callbackHandle = GCHandle.Alloc(this);
            hasCallback = true;
            self = new_fluid_midi_driver(settings.self, ownHandler, (IntPtr)callbackHandle);
			this.settings = settings;
        }

        /// <summary>
        /// Called from the native driver's thread. The handler is read once per event, so it may
        /// see a list just before or just after a concurrent add or remove.
        /// </summary>
        static int HandleMidiEvent (IntPtr data, IntPtr evt) {
            MidiDriver r = (((GCHandle)data).Target as MidiDriver);
            MidiEventHandler h = r.receivedMidiEvent;
            if (h != null)
                h(new MidiEvent(evt));
            return 0;
        }

		protected override void Dispose (bool disposeManaged)
		{
			// The driver is deleted first so that no callback can use the handle after it has been
			// freed.
			delete_fluid_midi_driver(self);
            if (hasCallback) {
                callbackHandle.Free();
            }
		}
	}
}
