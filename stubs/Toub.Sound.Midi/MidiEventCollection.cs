// Stand-in for the unavailable Toub.Sound.Midi library, written from this repo's callers.
using System.Collections;
using System.Collections.Generic;

namespace Toub.Sound.Midi
{
    /// <summary>
    /// The events of a track in playing order.
    /// </summary>
    public class MidiEventCollection : IEnumerable
    {
        private readonly List<MidiEvent> events = new List<MidiEvent>();

        public MidiEvent this[int index]
        {
            get { return events[index]; }
        }

        internal int Count
        {
            get { return events.Count; }
        }

        public void Add(MidiEvent midiEvent)
        {
            events.Add(midiEvent);
        }

        /// <summary>
        /// Appends the events of another collection (the same instances, not copies).
        /// </summary>
        public void Add(MidiEventCollection midiEvents)
        {
            events.AddRange(midiEvents.events);
        }

        public IEnumerator GetEnumerator()
        {
            return events.GetEnumerator();
        }
    }
}
