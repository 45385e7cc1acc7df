/*
 * Converts MIDI events read by the Toub library into FluidSynth sequencer events.
 * midiEventToPlayEvent chooses a private handler from the event's runtime type name. The note,
 * controller, pitch-wheel and program-change handlers build a FluidSynth event on the channel
 * found by looking up the MIDI channel in channelMap. Every other recognised type returns null, so
 * callers must expect a null result. An unrecognised type throws.
 */
using System;
using System.Collections.Generic;
using Toub.Sound.Midi;
using FluidSynth.Event;

namespace PrinoZa.Conversion {
	public class MidiToFluidSynth {

		/// <summary>
		/// Returns the converted event, or null for types without a conversion. notePlayed stays -1
		/// unless the event is a NoteOn, in which case it holds that event's note number. Channel
		/// events look up their channel in channelMap with the Dictionary indexer, so an unmapped
		/// channel throws KeyNotFoundException.
		/// </summary>
		public static SequencerEvent midiEventToPlayEvent (int synthID, MidiEvent me, Dictionary<int, int> channelMap, out int notePlayed) {
			// Matching uses the exact runtime type's full name, so a subclass of any listed type
			// does not match and falls through to the default branch.
			string type = me.GetType ().ToString ();
			notePlayed = -1;
			SequencerEvent result;
			switch (type) {
			case "Toub.Sound.Midi.NoteOn":
				result = noteOn (me, channelMap);
				// Assigned after conversion, so if the channel lookup throws the caller sees the
				// exception rather than a note.
				notePlayed = ((NoteOn)me).Note;
				break;
			case "Toub.Sound.Midi.NoteOff":
				result = noteOff (me, channelMap);
				break;
			case "Toub.Sound.Midi.Aftertouch":
				result = afterTouch (me);
				break;
			case "Toub.Sound.Midi.Controller":
				result = controller (me, channelMap);
				break;
			case "Toub.Sound.Midi.PitchWheel":
				result = pitchWheel (me, channelMap);
				break;
			case "Toub.Sound.Midi.ProgramChange":
				result = programChange (me, channelMap);
				break;
			case "Toub.Sound.Midi.ChannelPressure":
				result = channelPressure (me);
				break;
			case "Toub.Sound.Midi.Copyright":
				result = copyright (me);
				break;
			case "Toub.Sound.Midi.CuePoint":
				result = cuePoint (me);
				break;
			case "Toub.Sound.Midi.DeviceName":
				result = deviceName (me);
				break;
			case "Toub.Sound.Midi.SequenceTrackName":
				result = sequenceTrackName (me);
				break;

			case "Toub.Sound.Midi.Lyric":
				result = lyric (me);
				break;
			case "Toub.Sound.Midi.Marker":
				result = marker (me);
				break;
			case "Toub.Sound.Midi.Text":
				result = text (me);
				break;
			case "Toub.Sound.Midi.ChannelPrefix":
				result = channelPrefix (me);
				break;
			case "Toub.Sound.Midi.EndOfTrack":
				result = endOfTrack (me);
				break;
			case "Toub.Sound.Midi.Instrument":
				result = instrument (me);
				break;
			case "Toub.Sound.Midi.KeySignature":
				result = keySignature (me);
				break;
			case "Toub.Sound.Midi.MidiPort":
				result = midiPort (me);
				break;
			case "Toub.Sound.Midi.Proprietary":
				result = proprietary (me);
				break;
			case "Toub.Sound.Midi.ProgramName":
				result = programName (me);
				break;
			case "Toub.Sound.Midi.SequenceNumber":
				result = sequenceNumber (me);
				break;
			case "Toub.Sound.Midi.SMPTEOffset":
				result = sMPTEOffset (me);
				break;
			case "Toub.Sound.Midi.Tempo":
				result = tempo (me);
				break;
			case "Toub.Sound.Midi.TimeSignature":
				result = timeSignature (me);
				break;
			case "Toub.Sound.Midi.UnknownMetaMidiEvent":
				result = unknownMetaMidiEvent (me);
				break;
			case "Toub.Sound.Midi.SystemExclusiveMidiEvent":
				result = systemExclusive (me);
				break;
			default:
				// Any MIDI type without a case lands here, so conversion stops on the first
				// unknown event.
				throw new Exception ("Error: Unknown Midi Event in XML Transformation");
			}
			return result;
		}

		/// <summary>
		/// Returns null, as each non-channel handler below does; the dispatcher passes that null
		/// straight back to the caller.
		/// </summary>
		private static SequencerEvent channelPrefix (MidiEvent me) {
			return null;
		}

		private static SequencerEvent endOfTrack (MidiEvent me) {
			return null;
		}

		private static SequencerEvent keySignature (MidiEvent me) {
			return null;
		}

		private static SequencerEvent midiPort (MidiEvent me) {
			return null;
		}

		private static SequencerEvent proprietary (MidiEvent me) {
			return null;
		}

		private static SequencerEvent sequenceNumber (MidiEvent me) {
			return null;
		}

		private static SequencerEvent sMPTEOffset (MidiEvent me) {
			return null;
		}

		private static SequencerEvent tempo (MidiEvent me) {
			return null;
		}

		private static SequencerEvent timeSignature (MidiEvent me) {
			return null;
		}

		private static SequencerEvent unknownMetaMidiEvent (MidiEvent me) {
			return null;
		}

		private static SequencerEvent text(MidiEvent me) {
			return null;
		}
		private static SequencerEvent instrument (MidiEvent me) {
			return null;
		}

		private static SequencerEvent programName (MidiEvent me) {
			return null;
		}

		private static SequencerEvent copyright (MidiEvent me) {
			return null;
		}

		private static SequencerEvent cuePoint (MidiEvent me) {
			return null;
		}

		private static SequencerEvent deviceName(MidiEvent me) {
			return null;
		}

		private static SequencerEvent sequenceTrackName (MidiEvent me) {
			return null;
		}

		private static SequencerEvent lyric (MidiEvent me) {
			return null;
		}

		private static SequencerEvent marker (MidiEvent me) {
			return null;
		}

		/// <summary>
		/// Builds a 14-bit MIDI value from two 7-bit parts, with Second as the high part. For
		/// example, First=0 and Second=64 gives 64&lt;&lt;7 = 8192, and First=127 with Second=127
		/// gives 16256|127 = 16383. Both inputs must be 0–127; a larger First would overlap
		/// Second's bits.
		/// </summary>
		private static ushort CombineBytes (char First, char Second) {
			// very important - second byte comes FIRST
			// see just below
			ushort cb = (ushort)Second;
			// shuffle it left a full 7 bits - as per standard midi
			cb <<= 7;
			// now just add the first byte (as per standard midi)
			cb |= First;
			return cb;
		}

		/// <summary>
		/// Sends the bend to the mapped synth channel rather than the raw MIDI channel.
		/// </summary>
		private static SequencerEvent pitchWheel (MidiEvent me, Dictionary<int, int> channelMap) {
			PitchWheel pe = me as PitchWheel;
			// LowerBits goes in as First (low bits) and UpperBits as Second (high bits), giving
			// fluidsynth's 14-bit bend value.
			return new FluidSynth.Event.PitchBendEvent (channelMap[pe.Channel], CombineBytes ((char)pe.LowerBits, (char)pe.UpperBits));
		}

		/// <summary>
		/// The program number is narrowed to short unchanged. The channel goes through channelMap
		/// like the other channel events.
		/// </summary>
		private static SequencerEvent programChange (MidiEvent me, Dictionary<int, int> channelMap) {
			Toub.Sound.Midi.ProgramChange pc = me as ProgramChange;
			return new FluidSynth.Event.ProgramChangeEvent (channelMap[pc.Channel], (short)pc.Number);
		}

		private static SequencerEvent channelPressure (MidiEvent me) {
			return null;
		}

		private static SequencerEvent afterTouch (MidiEvent me) {
			return null;
		}

		/// <summary>
		/// Note and velocity are copied as they are. A NoteOn with velocity 0 is sent as a note-on
		/// with velocity 0 and is not turned into a note-off here.
		/// </summary>
		private static SequencerEvent noteOn (MidiEvent me, Dictionary<int, int> channelMap) {
			NoteOn no = me as NoteOn;
			FluidSynth.Event.NoteOnEvent noon = new FluidSynth.Event.NoteOnEvent (channelMap[no.Channel], (short)no.Note, (short)no.Velocity);
			return noon;
		}


		/// <summary>
		/// Only the note number is carried over. The NoteOff velocity is dropped because the
		/// FluidSynth event is built without it.
		/// </summary>
		private static SequencerEvent noteOff(MidiEvent me, Dictionary<int, int> channelMap) {
			NoteOff no = me as NoteOff;
			FluidSynth.Event.NoteOffEvent noff = new FluidSynth.Event.NoteOffEvent (channelMap[no.Channel], (short)no.Note);
			return noff;
		}

		private static SequencerEvent systemExclusive (MidiEvent me) {
			return null;
		}

		/// <summary>
		/// Controller number and value are passed through as shorts on the mapped channel.
		/// </summary>
		private static SequencerEvent controller (MidiEvent me, Dictionary<int, int> channelMap) {
			Controller ce = me as Controller;
			return new FluidSynth.Event.ControlChangeEvent (channelMap[ce.Channel], (short)ce.Number, (short)ce.Value);
		}
			
	}
}
