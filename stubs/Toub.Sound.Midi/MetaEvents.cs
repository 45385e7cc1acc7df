// Stand-in for the unavailable Toub.Sound.Midi library, written from this repo's callers.
using NA = NAudio.Midi;

namespace Toub.Sound.Midi
{
    public class Text : TextMetaMidiEvent
    {
        public Text(long deltaTime, string text) : base(deltaTime, 0x01, text) { }
    }

    public class Copyright : TextMetaMidiEvent
    {
        public Copyright(long deltaTime, string text) : base(deltaTime, 0x02, text) { }
    }

    public class SequenceTrackName : TextMetaMidiEvent
    {
        public SequenceTrackName(long deltaTime, string text) : base(deltaTime, 0x03, text) { }
    }

    public class Instrument : TextMetaMidiEvent
    {
        public Instrument(long deltaTime, string text) : base(deltaTime, 0x04, text) { }
    }

    public class Lyric : TextMetaMidiEvent
    {
        public Lyric(long deltaTime, string text) : base(deltaTime, 0x05, text) { }
    }

    public class Marker : TextMetaMidiEvent
    {
        public Marker(long deltaTime, string text) : base(deltaTime, 0x06, text) { }
    }

    public class CuePoint : TextMetaMidiEvent
    {
        public CuePoint(long deltaTime, string text) : base(deltaTime, 0x07, text) { }
    }

    public class ProgramName : TextMetaMidiEvent
    {
        public ProgramName(long deltaTime, string text) : base(deltaTime, 0x08, text) { }
    }

    public class DeviceName : TextMetaMidiEvent
    {
        public DeviceName(long deltaTime, string text) : base(deltaTime, 0x09, text) { }
    }

    public class SequenceNumber : MetaMidiEvent
    {
        public SequenceNumber(long deltaTime, int number)
            : base(deltaTime, 0x00)
        {
            Number = number;
        }

        /// <summary>
        /// Stored in the file as two bytes, so only 0 to 65535 survives saving.
        /// </summary>
        public int Number { get; }

        internal override NA.MidiEvent ToNAudio(long absoluteTime)
        {
            // NAudio's TrackSequenceNumberEvent writes a zero length, so the raw form is used.
            return new NA.RawMetaEvent(NA.MetaEventType.TrackSequenceNumber, absoluteTime,
                new byte[] { (byte)(Number >> 8), (byte)Number });
        }
    }

    /// <summary>
    /// Channel (0 to 15) that the following meta and sysex events refer to.
    /// </summary>
    public class ChannelPrefix : MetaMidiEvent
    {
        public ChannelPrefix(long deltaTime, byte prefix)
            : base(deltaTime, 0x20)
        {
            Prefix = prefix;
        }

        public byte Prefix { get; }

        internal override NA.MidiEvent ToNAudio(long absoluteTime)
        {
            return new NA.RawMetaEvent(NA.MetaEventType.MidiChannel, absoluteTime, new byte[] { Prefix });
        }
    }

    /// <summary>
    /// Output port that the track plays on.
    /// </summary>
    public class MidiPort : MetaMidiEvent
    {
        public MidiPort(long deltaTime, byte port)
            : base(deltaTime, 0x21)
        {
            Port = port;
        }

        public byte Port { get; }

        internal override NA.MidiEvent ToNAudio(long absoluteTime)
        {
            return new NA.RawMetaEvent(NA.MetaEventType.MidiPort, absoluteTime, new byte[] { Port });
        }
    }

    public class EndOfTrack : MetaMidiEvent
    {
        public EndOfTrack(long deltaTime) : base(deltaTime, 0x2F) { }

        internal override NA.MidiEvent ToNAudio(long absoluteTime)
        {
            return new NA.MetaEvent(NA.MetaEventType.EndTrack, 0, absoluteTime);
        }
    }

    public class Tempo : MetaMidiEvent
    {
        public Tempo(long deltaTime, int value)
            : base(deltaTime, 0x51)
        {
            Value = value;
        }

        /// <summary>
        /// Microseconds per quarter note; 500000 is 120 beats per minute.
        /// </summary>
        public int Value { get; }

        internal override NA.MidiEvent ToNAudio(long absoluteTime)
        {
            return new NA.TempoEvent(Value, absoluteTime);
        }
    }

    public class SMPTEOffset : MetaMidiEvent
    {
        public SMPTEOffset(long deltaTime, byte hours, byte minutes, byte seconds, byte frames, byte fractionalFrames)
            : base(deltaTime, 0x54)
        {
            Hours = hours;
            Minutes = minutes;
            Seconds = seconds;
            Frames = frames;
            FractionalFrames = fractionalFrames;
        }

        public byte Hours { get; }
        public byte Minutes { get; }
        public byte Seconds { get; }
        public byte Frames { get; }
        public byte FractionalFrames { get; }

        internal override NA.MidiEvent ToNAudio(long absoluteTime)
        {
            // NAudio's SmpteOffsetEvent constructor writes a zero length, so the raw form is used.
            return new NA.RawMetaEvent(NA.MetaEventType.SmpteOffset, absoluteTime,
                new byte[] { Hours, Minutes, Seconds, Frames, FractionalFrames });
        }
    }

    /// <summary>
    /// The bytes as the file holds them: Denominator is the power of two (2 means quarter notes).
    /// </summary>
    public class TimeSignature : MetaMidiEvent
    {
        public TimeSignature(long deltaTime, byte numerator, byte denominator, byte midiClocksPerClick, byte numberOfNotated32nds)
            : base(deltaTime, 0x58)
        {
            Numerator = numerator;
            Denominator = denominator;
            MidiClocksPerClick = midiClocksPerClick;
            NumberOfNotated32nds = numberOfNotated32nds;
        }

        public byte Numerator { get; }
        public byte Denominator { get; }
        public byte MidiClocksPerClick { get; }
        public byte NumberOfNotated32nds { get; }

        internal override NA.MidiEvent ToNAudio(long absoluteTime)
        {
            return new NA.TimeSignatureEvent(absoluteTime, Numerator, Denominator, MidiClocksPerClick, NumberOfNotated32nds);
        }
    }

    /// <summary>
    /// Key signature by its major key; the value is the number of sharps (positive) or flats
    /// (negative), as the file stores it.
    /// </summary>
    public enum Key : sbyte
    {
        CFlat = -7,
        GFlat = -6,
        DFlat = -5,
        AFlat = -4,
        EFlat = -3,
        BFlat = -2,
        F = -1,
        C = 0,
        G = 1,
        D = 2,
        A = 3,
        E = 4,
        B = 5,
        FSharp = 6,
        CSharp = 7
    }

    public enum Tonality : byte
    {
        Major = 0,
        Minor = 1
    }

    public class KeySignature : MetaMidiEvent
    {
        public KeySignature(long deltaTime, Key key, Tonality tonality)
            : base(deltaTime, 0x59)
        {
            Key = key;
            Tonality = tonality;
        }

        public Key Key { get; }

        public Tonality Tonality { get; }

        internal override NA.MidiEvent ToNAudio(long absoluteTime)
        {
            return new NA.KeySignatureEvent((int)Key, (int)Tonality, absoluteTime);
        }
    }

    /// <summary>
    /// Sequencer-specific meta event (type 0x7F).
    /// </summary>
    public class Proprietary : MetaMidiEvent
    {
        public Proprietary(long deltaTime, byte[] data)
            : base(deltaTime, 0x7F)
        {
            Data = data;
        }

        public byte[] Data { get; private set; }

        internal override NA.MidiEvent ToNAudio(long absoluteTime)
        {
            return new NA.SequencerSpecificEvent(Data, absoluteTime);
        }
    }

    /// <summary>
    /// Any other meta event, kept as its type byte and data so that it can be written back.
    /// </summary>
    public class UnknownMetaMidiEvent : MetaMidiEvent
    {
        public UnknownMetaMidiEvent(long deltaTime, byte metaEventID, byte[] data)
            : base(deltaTime, metaEventID)
        {
            Data = data;
        }

        public byte[] Data { get; private set; }

        internal override NA.MidiEvent ToNAudio(long absoluteTime)
        {
            return new NA.RawMetaEvent((NA.MetaEventType)MetaEventID, absoluteTime, Data);
        }
    }
}
