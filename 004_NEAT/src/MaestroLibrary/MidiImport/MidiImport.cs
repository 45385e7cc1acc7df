/*
 * Supports MIDI import by keeping events with absolute positions and indexing them in an interval
 * tree that records the furthest end added. It also groups notes with their durations under
 * virtual-channel numbers, and stores per-item data in dictionaries nested by track, channel and
 * virtual channel. ChordObject numbers virtual channels in insertion order unless one is given,
 * and SortVirtualChannels renumbers them by ascending pitch. MidiInfoDictionary returns the
 * default value when any nesting level is absent, and MidiTimelessDictionary gathers the unique
 * key of every stored entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Toub.Sound.Midi;
using MidiLibrary.Helpers;
using IntervalTreeLib;
using MaestroLibrary;
using MaestroLibrary.TimelessData;
using MIDI = PrinoZa.Midi;

namespace MaestroLibrary.MidiImport
{
    public class AbsoluteMidiEvent
    {
        public MidiEvent OriginalEvent;
        public int TrackIndex;
        public int TrackEventIndex;
        public int ChannelIndex;
        public double AbsPosition;

        /// <summary>
        /// Clones the wrapped event through its own Clone and copies the index and position fields
        /// unchanged.
        /// </summary>
        public AbsoluteMidiEvent Clone()
        {
            return new AbsoluteMidiEvent() { OriginalEvent = this.OriginalEvent.Clone(), TrackIndex = this.TrackIndex, TrackEventIndex = this.TrackEventIndex, ChannelIndex = this.ChannelIndex, AbsPosition = this.AbsPosition };
        }
    }
    public class AbsoluteEventTree : IntervalTree<AbsoluteMidiEvent, double>
    {
        /// <summary>
        /// Largest End passed to AddInterval. It starts at 0, so intervals ending at or below 0
        /// leave it at 0. The public setter can overwrite it.
        /// </summary>
        private double _MaxIntervalAdded = 0;
        public double MaxIntervalAdded
        {
            get { return _MaxIntervalAdded; }
            set { _MaxIntervalAdded = value; }
        }

        public AbsoluteEventTree() : base() { }

        /// <summary>
        /// The maximum only grows here. For example, adding [0,4] and then [2,3] leaves it at 4.
        /// </summary>
        public override void AddInterval(Interval<AbsoluteMidiEvent, double> interval)
        {
            base.AddInterval(interval);
            if (interval.End > MaxIntervalAdded)
                MaxIntervalAdded = interval.End;
        }
    }

    public class ChordObject
    {
        /// <summary>
        /// Maps a virtual channel to a (pitch, duration) pair, while notes keeps the pitches in
        /// insertion order.
        /// </summary>
        public Dictionary<int, KeyValuePair<int, double>> notesAndDurations = new Dictionary<int, KeyValuePair<int, double>>();
        public List<int> notes = new List<int>();

        public void addNote(int note, AbsoluteMidiEvent ame, double duration, int virtualChannel = -1)
        {
            // Without an explicit channel, the note count becomes the channel, so three plain
            // calls give 0, 1 and 2. Mixing in explicit channels can repeat a key, and
            // Dictionary.Add then throws ArgumentException.
            int virtChan = notes.Count;
            if (virtualChannel != -1)
                virtChan = virtualChannel;
            notesAndDurations.Add(virtChan, new KeyValuePair<int, double>(note, duration));
            notes.Add(note);
        }

        /// <summary>
        /// Sorts the pitches, then rewrites channels 0 to Count-1 from a snapshot, taking the first
        /// entry whose pitch matches. For example, {0:(64,1.0), 1:(60,0.5)} becomes {0:(60,0.5),
        /// 1:(64,1.0)}. Repeated pitches all receive the first match's duration.
        /// </summary>
        public void SortVirtualChannels(ChordObject lastChord)
        {
            notes.Sort();
            var oldNoteDurs = new Dictionary<int, KeyValuePair<int, double>>(notesAndDurations);
            KeyValuePair<int, double> k;
            for (int i = 0; i < notes.Count; i++)
            {
                k = oldNoteDurs.First(x => x.Value.Key == notes[i]).Value;
                notesAndDurations[i] = new KeyValuePair<int, double>(k.Key, k.Value);
            }
        }

        /// <summary>
        /// Returns the pitch on a virtual channel, or MidiConstants.InvalidByte when that channel
        /// is absent.
        /// </summary>
        public int this[int c]
        {
            get
            {
                if (!notesAndDurations.ContainsKey(c))
                    return MidiConstants.InvalidByte;
                return notesAndDurations[c].Key;
            }
        }

        /// <summary>
        /// Rebuilt on every access by grouping channels under their duration. For example,
        /// {0:(60,1.0), 1:(64,1.0), 2:(67,0.5)} gives {1.0:[0,1], 0.5:[2]}.
        /// </summary>
        public Dictionary<double, List<int>> UniqueDurations
        {
            get
            {
                Dictionary<double, List<int>> dur = new Dictionary<double, List<int>>();
                foreach (var i in notesAndDurations)
                {
                    double durVal = i.Value.Value;
                    int channel = i.Key;
                    if (!dur.ContainsKey(durVal))
                        dur.Add(durVal, new List<int>());

                    dur[durVal].Add(channel);
                }

                return dur;
            }
        }

        public int UniqueDurationCount { get { return UniqueDurations.Count; } }

        /// <summary>
        /// Unlike the indexer, this throws KeyNotFoundException for an absent channel.
        /// </summary>
        public double duration(int c)
        {
            return notesAndDurations[c].Value;
        }

        public int Count { get { return notes.Count; } }
    }
    public class MidiInfoDictionary<T> : Dictionary<int, Dictionary<int, Dictionary<int, T>>>
    {
        /// <summary>
        /// Only the MidiInfo overload of Add sets this, and the last call wins. AllMidiInfo stamps
        /// this value on every MidiInfo it returns.
        /// </summary>
        private string sourceName;

        /// <summary>
        /// Checks each level in turn and returns default(T) instead of throwing when any key is
        /// absent.
        /// </summary>
        public T this[int t, int c, int vc]
        {
            get
            {
                if (ContainsKey(t) && this[t].ContainsKey(c) && this[t][c].ContainsKey(vc))
                    return this[t][c][vc];
                else
                    return default(T);
            }
        }

        public T this[MIDI.MidiInfo minfo]
        {
            get
            {
                return this[minfo.MidiTrack, minfo.MidiChannel, minfo.VirtualChannel];
            }
        }

        public int VirtualCount(int t, int c)
        {
            if (ContainsKey(t) && this[t].ContainsKey(c))
            {
                return this[t][c].Count;
            }
            else return 0;
        }

        public void Add(MIDI.MidiInfo mInfo, T data)
        {
            Add(mInfo.MidiTrack, mInfo.MidiChannel, mInfo.VirtualChannel, data);
            sourceName = mInfo.MidiSource;
        }

        /// <summary>
        /// Creates missing track and channel levels first. A repeated virtual channel under the
        /// same track and channel throws ArgumentException.
        /// </summary>
        public void Add(int t, int c, int vc, T data)
        {

            if (!ContainsKey(t))
            {
                Add(t, new Dictionary<int, Dictionary<int, T>>());
            }
            if (!this[t].ContainsKey(c))
            {
                this[t].Add(c, new Dictionary<int, T>());
            }
            this[t][c].Add(vc, data);
        }

        /// <summary>
        /// Follows dictionary enumeration order, not sorted order.
        /// </summary>
        protected List<T> AllData
        {
            get
            {
                List<T> allData = new List<T>();
                foreach (var t in Keys)
                {
                    foreach (var c in this[t].Keys)
                    {
                        foreach (var vc in this[t][c].Keys)
                        {
                            allData.Add(this[t][c][vc]);
                        }
                    }
                }
                return allData;
            }
        }

        public List<MIDI.MidiInfo> AllMidiInfo
        {
            get
            {
                List<MIDI.MidiInfo> mInfos = new List<MIDI.MidiInfo>();
                // Sorts keys ascending at every level, so results go by track, then channel, then
                // virtual channel.
                foreach (int t in Keys.OrderBy(x => x))
                {
                    foreach (int c in this[t].Keys.OrderBy(x => x))
                    {
                        foreach (int vc in this[t][c].Keys.OrderBy(x => x))
                        {
                            mInfos.Add(new MIDI.MidiInfo(t, c, vc, sourceName));
                        }
                    }
                }
                return mInfos;
            }
        }
    }

    public class MidiTimelessDictionary : MidiInfoDictionary<MidiTimelessData>
    {
        /// <summary>
        /// Holds one key per stored entry, in AllData order.
        /// </summary>
        public List<int> UniqueTimelessKeys
        {
            get
            {
                List<int> keys = new List<int>();
                foreach (var i in AllData)
                {
                    keys.Add(i.UniqueKey);
                }
                return keys;
            }
        }
    }
}
