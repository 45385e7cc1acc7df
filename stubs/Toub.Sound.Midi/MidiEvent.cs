// Stand-in for the unavailable Toub.Sound.Midi library, written from this repo's callers.
using NA = NAudio.Midi;

namespace Toub.Sound.Midi
{
    /// <summary>
    /// One event of a track. DeltaTime is in ticks since the previous event of the same track;
    /// absolute times exist only while a file is read or written.
    /// </summary>
    public abstract class MidiEvent
    {
        protected MidiEvent(long deltaTime)
        {
            DeltaTime = deltaTime;
        }

        public long DeltaTime { get; set; }

        /// <summary>
        /// A copy that can be changed without touching this event. Events holding a byte array
        /// copy the array too.
        /// </summary>
        public virtual MidiEvent Clone()
        {
            return (MidiEvent)MemberwiseClone();
        }

        /// <summary>
        /// The NAudio event written to a file for this event at the given absolute tick.
        /// </summary>
        internal abstract NA.MidiEvent ToNAudio(long absoluteTime);
    }

    /// <summary>
    /// A channel voice message. Channel is 0 to 15 here; NAudio numbers channels 1 to 16, so the
    /// conversion happens only at the file boundary.
    /// </summary>
    public abstract class VoiceMidiEvent : MidiEvent
    {
        protected VoiceMidiEvent(long deltaTime, byte category, byte channel)
            : base(deltaTime)
        {
            Category = category;
            Channel = channel;
        }

        /// <summary>
        /// High nibble of the status byte, for example 0x90 for a note on.
        /// </summary>
        public byte Category { get; }

        public byte Channel { get; set; }

        /// <summary>
        /// The full status byte: Category with the channel in the low nibble.
        /// </summary>
        public byte Status
        {
            get { return (byte)(Category | (Channel & 0x0F)); }
        }

        internal int NAudioChannel
        {
            get { return Channel + 1; }
        }
    }

    /// <summary>
    /// A voice message that names a note: NoteOn, NoteOff and Aftertouch.
    /// </summary>
    public abstract class NoteVoiceMidiEvent : VoiceMidiEvent
    {
        protected NoteVoiceMidiEvent(long deltaTime, byte category, byte channel, byte note)
            : base(deltaTime, category, channel)
        {
            Note = note;
        }

        public byte Note { get; }
    }

    /// <summary>
    /// A meta event (status 0xFF); MetaEventID is its type byte.
    /// </summary>
    public abstract class MetaMidiEvent : MidiEvent
    {
        protected MetaMidiEvent(long deltaTime, byte metaEventID)
            : base(deltaTime)
        {
            MetaEventID = metaEventID;
        }

        public byte MetaEventID { get; }
    }

    /// <summary>
    /// A meta event whose data is text (types 0x01 to 0x09).
    /// </summary>
    public abstract class TextMetaMidiEvent : MetaMidiEvent
    {
        protected TextMetaMidiEvent(long deltaTime, byte metaEventID, string text)
            : base(deltaTime, metaEventID)
        {
            Text = text;
        }

        public string Text { get; }

        internal override NA.MidiEvent ToNAudio(long absoluteTime)
        {
            return new NA.TextEvent(Text, (NA.MetaEventType)MetaEventID, absoluteTime);
        }
    }
}
