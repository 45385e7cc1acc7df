using System;
using IntervalTreeLib;
using Toub.Sound.Midi;

namespace PrinoZa
{
    /// <summary>
    /// One entry of a note timeline: the pitch and volume of a note, and the MIDI events that begin
    /// and finish it with their times. Non-voice events have only a begin event.
    /// </summary>
    public class NoteEvent
    {
        bool rearticulate;

        public NoteEvent() { }

        public NoteEvent(double note, double volume)
            : this(note, volume, false) { }

        /// <summary>
        /// newNote marks a note that is struck again rather than held on from the note before.
        /// </summary>
        public NoteEvent(double note, double volume, bool newNote)
        {
            Note = note;
            Volume = volume;
            NoteType = NoteType.Voice;
            rearticulate = newNote;
        }

        public double Note { get; set; }
        public double Volume { get; set; }
        public int IntNote { get; set; }
        public int IntVolume { get; set; }
        public int StartTrackIndex { get; set; }
        public int EndTrackIndex { get; set; }
        public NoteType NoteType { get; set; }
        public DataType DataType { get; set; }

        public Interval<MidiEvent, double> BeginEventInterval { get; set; }
        public Interval<MidiEvent, double> FinishEventInterval { get; set; }

        public bool Rearticulate
        {
            get { return rearticulate; }
        }

        public double BeginEventStart
        {
            get { return BeginEventInterval.Start; }
        }

        public double BeginEventEnd
        {
            get { return BeginEventInterval.End; }
        }

        /// <summary>
        /// An event without a finish event ends where it begins.
        /// </summary>
        public double FinishEventStart
        {
            get { return FinishEventInterval != null ? FinishEventInterval.Start : BeginEventStart; }
        }

        public double FinishEventEnd
        {
            get { return FinishEventInterval != null ? FinishEventInterval.End : BeginEventEnd; }
        }

        /// <summary>
        /// The inner intervals and their MIDI events are copied, so the clone can be moved or its
        /// events changed without touching the original.
        /// </summary>
        public NoteEvent Clone()
        {
            NoteEvent r = (NoteEvent)MemberwiseClone();
            r.BeginEventInterval = cloneInterval(BeginEventInterval);
            r.FinishEventInterval = cloneInterval(FinishEventInterval);
            return r;
        }

        static Interval<MidiEvent, double> cloneInterval(Interval<MidiEvent, double> i)
        {
            if (i == null) return null;
            return new Interval<MidiEvent, double>(i.Start, i.End, i.Data == null ? null : i.Data.Clone());
        }
    }
}
