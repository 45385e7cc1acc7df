/*
 * Holds plain data records for rebuilding MIDI output: a timed note event, a chord of notes, and a
 * comparer that orders events. ChordInfo keeps a sorted list of pitches alongside a map from
 * virtual channel to pitch and duration. Callers add notes, may renumber channels by pitch, then
 * read pitches, durations or duration groups by channel.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using MidiLibrary.MusicalInfo;
using Toub.Sound.Midi;

namespace MidiLibrary.Helpers
{
    public class EventInfo
    {
        /// <summary>
        /// Start is the only field EventInfoComparer orders by.
        /// </summary>
        public long Start;
        public long Duration;
        public byte Channel;
        public byte Note;
        public int Velocity;
        public ChordInfo Chord;
        /// <summary>
        /// Keyed by byte, each entry keeps a list of int–event pairs; this class never fills it.
        /// </summary>
        public Dictionary<byte, List<KeyValuePair<int, MidiEvent>>> CapturedEvents = new Dictionary<byte, List<KeyValuePair<int, MidiEvent>>>();
    }

    public class ChordInfo
    {
        public void addNote(byte note, long duration, int virtualChannel = -1)
        {
            // With no explicit channel the next free index is used, so three plain adds give
            // channels 0, 1 and 2; Dictionary.Add throws if an explicit channel already holds a
            // note.
            int virtChan = notes.Count;

            if (virtualChannel != -1)
                virtChan = virtualChannel;

            notesAndDurations.Add(virtChan, new KeyValuePair<byte, long>(note, duration));
            notes.Add(note);
        }

        /// <summary>
        /// Sorts the pitches, then rewrites channels 0 to Count-1 so channel i holds the note whose
        /// pitch equals the i-th lowest pitch, keeping its duration; lastChord is not read.
        /// </summary>
        public void SortVirtualChannels(ChordInfo lastChord)
        {
            notes.Sort();

            Dictionary<int, KeyValuePair<byte, long>> originalChord = new Dictionary<int, KeyValuePair<byte, long>>(notesAndDurations);

            for (int i = 0; i < notes.Count; i++)
            {
                KeyValuePair<byte, long> searchedPair = originalChord.First(x => x.Value.Key == notes[i]).Value;
                notesAndDurations[i] = new KeyValuePair<byte,long>(searchedPair.Key, searchedPair.Value);
            }
        }

        public byte this[int c]
        {
            get 
            {
                // A missing channel returns MidiConstants.InvalidByte rather than throwing, unlike
                // duration(c).
                if (!notesAndDurations.ContainsKey(c))
                    return MidiConstants.InvalidByte;
                return notesAndDurations[c].Key;
            }
        }

        /// <summary>
        /// Rebuilt on every read; for example, channels 0 and 1 at 480 and channel 2 at 240 give
        /// {480: [0, 1], 240: [2]}, so UniqueDurationCount is 2.
        /// </summary>
        public Dictionary<long, List<int>> UniqueDurations
        {
            get
            {
                Dictionary<long, List<int>> durationToKey = new Dictionary<long, List<int>>();

                foreach (KeyValuePair<int, KeyValuePair<byte, long>> kvp in notesAndDurations)
                {
                    long duration = kvp.Value.Value;
                    int key = kvp.Key;

                    if (!durationToKey.ContainsKey(duration))
                        durationToKey.Add(duration, new List<int>());
                    durationToKey[duration].Add(key);
                }

                return durationToKey;
            }
        }

        public int UniqueDurationCount
        {
            get { return UniqueDurations.Count; }
        }

        public long duration(int c)
        {
            return notesAndDurations[c].Value;
        }

        public int Count
        {
            get { return notes.Count; }
        }

        public Dictionary<int, KeyValuePair<byte, long>> notesAndDurations = new Dictionary<int, KeyValuePair<byte, long>>();
        public List<byte> notes = new List<byte>();
    }

    public class EventInfoComparer : IComparer<EventInfo>
    {
        public int Compare(EventInfo info1, EventInfo info2)
        {
            // Ties on Start compare as equal, so their relative order is left to the sort that
            // uses this comparer.
            return info1.Start.CompareTo(info2.Start);
        }
    }


}
