using Toub.Sound.Midi;

namespace PrinoZa.Playback {
	// custom event used for "General" events
	public enum EventTypes { // corresponds to fluidsynth values (Not the same as midi events!)
		ControlChange,
		NoteOff,
		NoteOn,
		NoteOnOff,
		Pan,
		PitchBend,
		ProgramChange,
		Volume
	}
}
