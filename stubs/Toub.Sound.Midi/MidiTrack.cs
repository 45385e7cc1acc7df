// Stand-in for the unavailable Toub.Sound.Midi library, written from this repo's callers.
namespace Toub.Sound.Midi
{
    public class MidiTrack
    {
        private readonly MidiEventCollection events = new MidiEventCollection();

        public MidiTrack()
        {
            RequireEndOfTrack = true;
        }

        public MidiEventCollection Events
        {
            get { return events; }
        }

        /// <summary>
        /// When true, saving writes an end of track after the last event if the track does not
        /// already end with one. When false the track is written as it is.
        /// </summary>
        public bool RequireEndOfTrack { get; set; }

        /// <summary>
        /// True when the last event is an EndOfTrack.
        /// </summary>
        public bool HasEndOfTrack
        {
            get { return events.Count > 0 && events[events.Count - 1] is EndOfTrack; }
        }
    }
}
