// Stand-in for the unavailable Toub.Sound.Midi library, written from this repo's callers.
using NA = NAudio.Midi;

namespace Toub.Sound.Midi
{
    public class NoteOn : NoteVoiceMidiEvent
    {
        public NoteOn(long deltaTime, byte channel, byte note, byte velocity)
            : base(deltaTime, 0x90, channel, note)
        {
            Velocity = velocity;
        }

        /// <summary>
        /// 0 means the note ends, as the MIDI standard allows.
        /// </summary>
        public byte Velocity { get; set; }

        internal override NA.MidiEvent ToNAudio(long absoluteTime)
        {
            return new NA.NoteEvent(absoluteTime, NAudioChannel, NA.MidiCommandCode.NoteOn, Note, Velocity);
        }
    }

    public class NoteOff : NoteVoiceMidiEvent
    {
        public NoteOff(long deltaTime, byte channel, byte note, byte velocity)
            : base(deltaTime, 0x80, channel, note)
        {
            Velocity = velocity;
        }

        public byte Velocity { get; set; }

        internal override NA.MidiEvent ToNAudio(long absoluteTime)
        {
            return new NA.NoteEvent(absoluteTime, NAudioChannel, NA.MidiCommandCode.NoteOff, Note, Velocity);
        }
    }

    /// <summary>
    /// Polyphonic key pressure: the pressure on one held note.
    /// </summary>
    public class Aftertouch : NoteVoiceMidiEvent
    {
        public Aftertouch(long deltaTime, byte channel, byte note, byte pressure)
            : base(deltaTime, 0xA0, channel, note)
        {
            Pressure = pressure;
        }

        public byte Pressure { get; }

        internal override NA.MidiEvent ToNAudio(long absoluteTime)
        {
            return new NA.NoteEvent(absoluteTime, NAudioChannel, NA.MidiCommandCode.KeyAfterTouch, Note, Pressure);
        }
    }

    public class Controller : VoiceMidiEvent
    {
        public Controller(long deltaTime, byte channel, byte number, byte value)
            : base(deltaTime, 0xB0, channel)
        {
            Number = number;
            Value = value;
        }

        /// <summary>
        /// The controller number, for example 7 for channel volume.
        /// </summary>
        public byte Number { get; }

        public byte Value { get; }

        internal override NA.MidiEvent ToNAudio(long absoluteTime)
        {
            return new NA.ControlChangeEvent(absoluteTime, NAudioChannel, (NA.MidiController)Number, Value);
        }
    }

    public class ProgramChange : VoiceMidiEvent
    {
        public ProgramChange(long deltaTime, byte channel, byte number)
            : base(deltaTime, 0xC0, channel)
        {
            Number = number;
        }

        /// <summary>
        /// The program (instrument) number, 0 to 127.
        /// </summary>
        public byte Number { get; }

        internal override NA.MidiEvent ToNAudio(long absoluteTime)
        {
            return new NA.PatchChangeEvent(absoluteTime, NAudioChannel, Number);
        }
    }

    /// <summary>
    /// Pressure for the whole channel, not for one note.
    /// </summary>
    public class ChannelPressure : VoiceMidiEvent
    {
        public ChannelPressure(long deltaTime, byte channel, byte pressure)
            : base(deltaTime, 0xD0, channel)
        {
            Pressure = pressure;
        }

        public byte Pressure { get; }

        internal override NA.MidiEvent ToNAudio(long absoluteTime)
        {
            return new NA.ChannelAfterTouchEvent(absoluteTime, NAudioChannel, Pressure);
        }
    }

    /// <summary>
    /// UpperBits are the high 7 bits of the 14-bit bend and LowerBits the low 7 bits, so
    /// Position is (UpperBits &lt;&lt; 7) | LowerBits and 8192 is the centre.
    /// </summary>
    public class PitchWheel : VoiceMidiEvent
    {
        public PitchWheel(long deltaTime, byte channel, byte upperBits, byte lowerBits)
            : base(deltaTime, 0xE0, channel)
        {
            UpperBits = upperBits;
            LowerBits = lowerBits;
        }

        public byte UpperBits { get; }

        public byte LowerBits { get; }

        public int Position
        {
            get { return ((UpperBits & 0x7F) << 7) | (LowerBits & 0x7F); }
        }

        internal override NA.MidiEvent ToNAudio(long absoluteTime)
        {
            return new NA.PitchWheelChangeEvent(absoluteTime, NAudioChannel, Position);
        }
    }
}
