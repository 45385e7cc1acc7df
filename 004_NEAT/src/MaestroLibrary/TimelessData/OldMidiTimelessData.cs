/*
 * Turns one MIDI track into per-channel lists of note, chord and rest events, keyed by start
 * position as a fraction of the song length, and then samples them as pitch and rhythm curves or
 * rebuilds the track with chosen notes muted. The constructor does all the parsing: loadMidiTrack
 * pairs note-ons with their endings, groups notes that start within a few ticks into chords, and
 * inserts rest events in the gaps. Every captured MIDI event is stored with its index in
 * totalReconstructedTrack, which holds a clone of each input event in order. The muting methods
 * use those indexes to decide which events to replace. The pitch and rhythm methods read only
 * eventsInMidi.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Toub.Sound.Midi;


using Newtonsoft.Json.Linq;


using NEAT.Enums;
using NEAT.Networks;

using MidiLibrary.MusicalInfo;
using MidiLibrary.Helpers;

namespace MaestroLibrary.TimelessData
{
    public class OldMidiTimelessData
    {

        /// <summary>
        /// Per MIDI channel, the finished note, chord and rest events, keyed by Start / songLength.
        /// A key of 0.25 is an event starting a quarter of the way into the song.
        /// </summary>
        protected Dictionary<byte, SortedDictionary<float, EventInfo>> eventsInMidi = new Dictionary<byte, SortedDictionary<float, EventInfo>>();

        protected List<int> nonVoiceEventsIxs = new List<int>();
        /// <summary>
        /// A clone of every event of the input track, in input order. The integer keys stored in
        /// each EventInfo.CapturedEvents are indexes into this list.
        /// </summary>
        protected List<MidiEvent> totalReconstructedTrack = new List<MidiEvent>();
        private MidiTrack midiTrack;
        private long songLength;
        private long maximumSilenceDuration;

        private int uKey;
        public int UniqueKey
        {
            get
            {
                return uKey;
            }
            set
            {
                uKey = value;
            }
        }

        /// <summary>
        /// Per channel, the largest chord Count seen while merging. A channel gets 0 here if none
        /// of its notes were ever closed.
        /// </summary>
        private Dictionary<byte, int> maxVirtuals = new Dictionary<byte, int>();
        public OldMidiTimelessData(MidiTrack mt, long songLength, int midiDivision)
        {

            // Longest rest that a generated silence event may last. For example, songLength 1920
            // and midiDivision 480 give round(4 * 1920 / 480) = 16.
            maximumSilenceDuration = (long)Math.Round((float)(4 * songLength) / (float)midiDivision );
            midiTrack = mt;
            // songLength must be set before loadMidiTrack runs, because it divides every start
            // tick to form the dictionary keys.
            this.songLength = songLength;
            loadMidiTrack(mt);

        }

        public IEnumerable<byte> AllChannels { get { return eventsInMidi.Keys; } }

        public int TotalChannelCount { get { return eventsInMidi.Keys.Count; } }

        /// <summary>
        /// Both bounds are inclusive and are fractions of the song, like the keys. An end of -1
        /// removes the upper bound. The Where result is lazy, so it reflects the dictionary at the
        /// time it is enumerated. A channel with no events makes the indexer throw.
        /// </summary>
        public IEnumerable<KeyValuePair<float, EventInfo>> EventsWithinTimeFrame(byte channel, float start, float end = -1)
        {
            SortedDictionary<float, EventInfo> noteStarts = eventsInMidi[channel];
            if (end == -1)
                return noteStarts.Where(x => x.Key >= start);
            else
                return noteStarts.Where(x => x.Key >= start && x.Key <= end);
        }

        public KeyValuePair<byte, byte> TrackNoteRange
        {
            // Returns (127, 0) when there are no voiced events, so min above max means empty. Only
            // each event's own Note is compared; other notes merged into its Chord are not
            // examined.
            get
            {
                byte minNote = 127;
                byte maxNote = 0;
                foreach (SortedDictionary<float, EventInfo> ns in eventsInMidi.Values)
                {
                    foreach (EventInfo ei in ns.Values)
                    {
                        if (ei.Note == MidiConstants.SilenceNoteValue || ei.Note == MidiConstants.NonVoiceValue)
                            continue;

                        if (ei.Note < minNote) minNote = ei.Note;
                        if (ei.Note > maxNote) maxNote = ei.Note;
                    }
                }

                return new KeyValuePair<byte, byte>(minNote, maxNote);
            }
        }

        /// <summary>
        /// Works in two passes. The first walks the events, accumulating delta times into absolute
        /// ticks, and closes notes per channel and pitch. The second, per channel, sorts the closed
        /// notes, folds close starts into chords, adds rest events in the gaps and stores the
        /// result by fractional position.
        /// </summary>
        private void loadMidiTrack(MidiTrack midi)
        {

            // Despite its name, this holds notes whose ending has been seen, per channel. Notes
            // still open when the track ends stay in currentEvents and are not added to it.
            Dictionary<byte, List<EventInfo>> unfinishedNoteList = new Dictionary<byte, List<EventInfo>>();
            List<EventInfo> tmpNotesList;

            // Per channel, the note currently sounding for each pitch, so that a later on or off
            // for the same pitch can close it.
            Dictionary<byte, Dictionary<byte, EventInfo>> currentEvents = new Dictionary<byte, Dictionary<byte, EventInfo>>();
            Dictionary<byte, EventInfo> tmpEvents;

            long totalDuration = 0;
            int midiEventIx = 0;
            foreach (MidiEvent me in midi.Events)
            {
                MidiEvent orig = me;
                // The clone goes into totalReconstructedTrack, and the original goes into
                // CapturedEvents. Because both use the same midiEventIx, captured indexes line up
                // with positions in the reconstructed list.
                MidiEvent cop = me.Clone();
                totalDuration += me.DeltaTime;

                if (me is NoteVoiceMidiEvent)
                {

                    NoteVoiceMidiEvent nme = (NoteVoiceMidiEvent)me;

                    if (!eventsInMidi.ContainsKey(nme.Channel))
                    {
                        eventsInMidi.Add(nme.Channel, new SortedDictionary<float, EventInfo>());
                        currentEvents.Add(nme.Channel, new Dictionary<byte, EventInfo>());
                        unfinishedNoteList.Add(nme.Channel, new List<EventInfo>());
                    }

                    tmpNotesList = unfinishedNoteList[nme.Channel];
                    tmpEvents = currentEvents[nme.Channel];

                    if (nme is NoteOn)
                    {
                        NoteOn nOn = (NoteOn)nme;
                        // A new note-on for a pitch that is already sounding first closes the
                        // earlier note at this tick. This also happens when the note-on has
                        // velocity 0.
                        if (tmpEvents.ContainsKey(nme.Note))
                        {
                            tmpEvents[nme.Note].CapturedEvents[nme.Note].Add(new KeyValuePair<int, MidiEvent>(midiEventIx, orig));
                            tmpEvents[nme.Note].Duration = totalDuration - tmpEvents[nme.Note].Start;
                            tmpNotesList.Add(tmpEvents[nme.Note]);
                            tmpEvents.Remove(nme.Note);
                        }

                        // A note-on with velocity 0 only closes a note, as a note-off would, and
                        // opens nothing new.
                        if (nOn.Velocity != 0)
                        {
                            EventInfo ei = new EventInfo();
                            ei.Channel = nOn.Channel;
                            ei.Duration = 0;
                            ei.Start = totalDuration;
                            ei.Note = nOn.Note;
                            ei.Velocity = nOn.Velocity;
                            if (!ei.CapturedEvents.ContainsKey(nOn.Note))
                                ei.CapturedEvents.Add(nOn.Note, new List<KeyValuePair<int, MidiEvent>>());
                            ei.CapturedEvents[nOn.Note].Add(new KeyValuePair<int, MidiEvent>(midiEventIx, orig));

                            tmpEvents[nme.Note] = ei;
                        }

                    }
                    else if (nme is NoteOff)
                    {
                        // A note-off with no open note of that pitch is ignored for note tracking,
                        // though it is still copied into the reconstructed track.
                        if (tmpEvents.ContainsKey(nme.Note))
                        {
                            tmpEvents[nme.Note].CapturedEvents[nme.Note].Add(new KeyValuePair<int, MidiEvent>(midiEventIx, orig));
                            tmpEvents[nme.Note].Duration = totalDuration - tmpEvents[nme.Note].Start;
                            tmpNotesList.Add(tmpEvents[nme.Note]);
                            tmpEvents.Remove(nme.Note);
                        }

                    }
                }

                // Every event, voiced or not, is copied, which keeps midiEventIx equal to the
                // copy's index.
                totalReconstructedTrack.Add(cop);
                midiEventIx++;
            }

            foreach (byte chan in unfinishedNoteList.Keys)
            {
                tmpNotesList = unfinishedNoteList[chan];
                SortedDictionary<float, EventInfo> eventCollection = eventsInMidi[chan];

                if (!maxVirtuals.ContainsKey(chan))
                    maxVirtuals.Add(chan, 0);

                tmpNotesList.Sort(new EventInfoComparer());

                List<EventInfo> finishedNoteCollection = new List<EventInfo>();
                // The start value sits far below any real tick, so the first note never counts as
                // part of a chord. Shifting right by 2 keeps Start - prevStart from overflowing,
                // which subtracting Int64.MinValue itself would do.
                long prevStart = Int64.MinValue >> 2;
                // Notes whose starts are less than 6 ticks after the previous note's start join
                // that note's chord.
                long chordThreshold = 6;
                int totalFinishedCounter = 0;
                EventInfo prevLastEvent = null;
                EventInfo prevFirstEvent = null;
                long latestEndingChordTime = 0;
                for (int i = 0; i < tmpNotesList.Count; i++)
                {
                    if (totalFinishedCounter != 0)
                    {
                        // The last finished entry is always a real note or chord, never a rest,
                        // because rests are appended before the note that follows them.
                        prevLastEvent = finishedNoteCollection[totalFinishedCounter - 1];
                        maxVirtuals[chan] = Math.Max(maxVirtuals[chan], prevLastEvent.Chord.Count);
                        latestEndingChordTime = prevLastEvent.Start + prevLastEvent.Duration;
                    }

                    if (totalFinishedCounter > 1)
                    {
                        prevFirstEvent = finishedNoteCollection[totalFinishedCounter - 2];
                    }

                    // prevStart is updated for merged notes too, so the merging chains. Starts at
                    // 100, 105 and 110 all join one chord although 110 - 100 = 10. On the first
                    // note, prevLastEvent is null, but the branch cannot be taken because of the
                    // start value set above.
                    if (tmpNotesList[i].Start - prevStart < chordThreshold)
                    {
                        prevLastEvent.Chord.addNote(tmpNotesList[i].Note, tmpNotesList[i].Duration);
                        maxVirtuals[chan] = Math.Max(maxVirtuals[chan], prevLastEvent.Chord.Count);
                        if (!prevLastEvent.CapturedEvents.ContainsKey(tmpNotesList[i].Note))
                        {
                            prevLastEvent.CapturedEvents.Add(tmpNotesList[i].Note, new List<KeyValuePair<int, MidiEvent>>());
                        }
                        prevLastEvent.CapturedEvents[tmpNotesList[i].Note].AddRange(tmpNotesList[i].CapturedEvents[tmpNotesList[i].Note]);
                        // The chord lasts as long as its longest member. The merged note's
                        // captured events move to the chord under that note's pitch, which is why
                        // nonVoiceMidiTrack can find them through the chord.
                        prevLastEvent.Duration = Math.Max(prevLastEvent.Duration, tmpNotesList[i].Duration);

                    }
                    else
                    {
                        tmpNotesList[i].Chord = new ChordInfo();
                        tmpNotesList[i].Chord.addNote(tmpNotesList[i].Note, tmpNotesList[i].Duration);//simple chord - one pitch with an integer duration

                        if (totalFinishedCounter > 0)
                        {
                            if (prevLastEvent.Chord.Count > 1)
                            {
                                // A chord is final only once a note outside it arrives, so its
                                // virtual channels are sorted now. The chord before it, which may
                                // be a rest event, is passed, or null if there is none.
                                prevLastEvent.Chord.SortVirtualChannels((prevFirstEvent == null ? null : prevFirstEvent.Chord));
                            }
                        }

                        // A rest is needed only when the new note starts after the previous
                        // chord's end tick (Start + Duration), with a strict gap.
                        if (totalFinishedCounter != 0 && (tmpNotesList[i].Start - latestEndingChordTime > 0))
                        {
                            Dictionary<long, List<int>> uniqueSilences = prevLastEvent.Chord.UniqueDurations;
                            foreach (long duration in uniqueSilences.Keys)
                            {
                                // One rest event is made for each distinct member duration. It
                                // starts where those members stop and lasts until the new note or
                                // maximumSilenceDuration, whichever is shorter. With a chord at 0
                                // whose durations are 10 and 20, a next note at 50 and a cap of
                                // 16, the rests are (10, 16) and (20, 16).
                                long startPos = prevLastEvent.Start + duration;
                                EventInfo ei = MidiConstants.SilentChordEventInformation(startPos, Math.Min(tmpNotesList[i].Start - startPos, maximumSilenceDuration), prevLastEvent.Velocity, uniqueSilences[duration]);
                                totalFinishedCounter++;
                                finishedNoteCollection.Add(ei);
                            }

                        }
                        totalFinishedCounter++;
                        finishedNoteCollection.Add(tmpNotesList[i]);
                    }
                    prevStart = tmpNotesList[i].Start;
                }

                tmpNotesList = finishedNoteCollection;
                foreach (EventInfo ne in tmpNotesList)
                {
                    // Keys are fractions of the song. A second event at the same fraction is
                    // shifted by one tick's worth, 1 / songLength. If that key is also taken,
                    // SortedDictionary.Add throws.
                    float pos = (float)ne.Start / (float)songLength;

                    if (!eventCollection.ContainsKey(pos))
                        eventCollection.Add(pos, ne);
                    else
                        eventCollection.Add(pos + (1f / (float)songLength), ne);
                }
            }
        }

        /// <summary>
        /// Builds a copy of the track in which every note-on that belongs to a stored chord, on any
        /// channel, becomes a velocity-0 note-on. Other events keep their timing. Events that are
        /// not replaced are the same objects held in totalReconstructedTrack, not new copies.
        /// </summary>
        public MidiTrack nonVoiceMidiTrack()
        {
            MidiTrack nonVoiceTrack = new MidiTrack();

            List<int> allEvents = new List<int>();
            byte notev;
            foreach (SortedDictionary<float, EventInfo> eis in eventsInMidi.Values)
            {
                foreach (EventInfo ei in eis.Values)
                {
                    foreach (KeyValuePair<int, KeyValuePair<byte, long>> notes in ei.Chord.notesAndDurations)
                    {
                        // Chord slots holding InvalidByte or the rest value have no captured
                        // events to mute, so they are skipped.
                        if ((notev = notes.Value.Key) == MidiConstants.InvalidByte || (notev = notes.Value.Key) == MidiConstants.SilenceNoteValue)
                            continue;
                        foreach (KeyValuePair<int, MidiEvent> ve in ei.CapturedEvents[notev])
                            allEvents.Add(ve.Key);
                    }
                }
            }

            for (int i = 0; i < totalReconstructedTrack.Count; i++)
            {
                // List.Contains scans the whole index list for each event in the track.
                if (allEvents.Contains(i))
                {
                    MidiEvent me = returnSilencedEvent(totalReconstructedTrack[i]);
                    nonVoiceTrack.Events.Add(me);
                }
                else
                {
                    nonVoiceTrack.Events.Add(totalReconstructedTrack[i]);
                }
            }

            return nonVoiceTrack;
        }

        /// <summary>
        /// The keys choose channels. For each key, the Count of its list sets how many virtual
        /// channels, from 0 upward, are muted in every non-rest event; the list's values are not
        /// read here. An empty dictionary returns every reconstructed event unchanged, without
        /// applying nonVoiceEventsIxs.
        /// </summary>
        public MidiTrack midiTrackWithSilencedDictionary(Dictionary<byte, List<int>> silencedTrackDictionary)
        {
            MidiTrack silencedMidiTrack = new MidiTrack();
            List<int> silenceCandidates = new List<int>();

            silenceCandidates.AddRange(nonVoiceEventsIxs);

            if (silencedTrackDictionary.Count == 0)
            {
                for (int j = 0; j < totalReconstructedTrack.Count; j++)
                    silencedMidiTrack.Events.Add(totalReconstructedTrack[j]);
                return silencedMidiTrack;
            }

            byte notev;
            foreach (byte channelKeys in silencedTrackDictionary.Keys)
            {
                // A channel key that has no events in eventsInMidi makes this indexer throw.
                SortedDictionary<float, EventInfo> noteCollection = eventsInMidi[channelKeys];
                List<int> silentNoteEvents = silencedTrackDictionary[channelKeys];

                foreach (EventInfo ei in noteCollection.Values)
                {
                    if (ei.Note == MidiConstants.SilenceNoteValue)//this is a rest so no events within it
                        continue;
                    for (int vix = 0; vix < silentNoteEvents.Count; vix++)
                    {

                        // The chord indexer yields InvalidByte for a slot that holds no note, and
                        // that slot is left alone.
                        if ((notev = ei.Chord[vix]) == MidiConstants.InvalidByte) //this channel wasn't silenced
                            continue;

                        foreach (KeyValuePair<int, MidiEvent> ve in ei.CapturedEvents[notev])
                            silenceCandidates.Add(ve.Key);
                    }
                }
            }
            for (int i = 0; i < totalReconstructedTrack.Count; i++)
            {
                if (silenceCandidates.Contains(i))
                {
                    MidiEvent me = returnSilencedEvent(totalReconstructedTrack[i]);
                    silencedMidiTrack.Events.Add(me);
                }
                else
                {
                    silencedMidiTrack.Events.Add(totalReconstructedTrack[i]);
                }
            }
            return silencedMidiTrack;
        }

        /// <summary>
        /// A NoteOn comes back as a copy with velocity 0, so it keeps its time but sounds nothing;
        /// any other event comes back as it is.
        /// </summary>
        MidiEvent returnSilencedEvent(MidiEvent me)
        {
            NoteOn noteOn = me as NoteOn;
            if (noteOn == null)
                return me;
            return new NoteOn(noteOn.DeltaTime, noteOn.Channel, noteOn.Note, 0);
        }

        /// <summary>
        /// Writes each event to the console: rests and non-voice markers on one line, and real
        /// notes with their chord slots and captured events. The cast to NoteVoiceMidiEvent holds
        /// because loadMidiTrack captures only note-on and note-off events. The printed time is
        /// each event's delta time, not its absolute tick.
        /// </summary>
        void printEventItems(List<EventInfo> eventItems)
        {
            foreach (EventInfo ei in eventItems)
            {
                if (ei.Note == MidiConstants.SilenceNoteValue)
                {

                    Console.WriteLine("Silence Event: " + ei.Note + " start: " + ei.Start + " velocity:" + ei.Velocity + "  duration: " + ei.Duration + " chordCount: " + ei.Chord.Count);
                }
                else if (ei.Note == MidiConstants.NonVoiceValue)
                {
                    Console.WriteLine("NonVoice Event: " + ei.Note + " start: " + ei.Start);

                }
                else
                {
                    Console.WriteLine("Note Event: " + ei.Note + " start: " + ei.Start + " velocity:" + ei.Velocity + "  duration: " + ei.Duration + " chordCount: " + ei.Chord.Count);
                    Console.Write("Chord Events: ");
                    foreach (KeyValuePair<int, KeyValuePair<byte, long>> itr in ei.Chord.notesAndDurations)
                    {
                        Console.Write("VC: " + itr.Key + " note: " + itr.Value.Key + " Dur: " + itr.Value.Value);
                    }

                    Console.WriteLine("");
                    Console.Write("Captured Events: ");
                    foreach (KeyValuePair<byte, List<KeyValuePair<int, MidiEvent>>> itr in ei.CapturedEvents)
                    {
                        int ix = 0;
                        Console.Write("note: " + itr.Key);
                        foreach (KeyValuePair<int, MidiEvent> kp in itr.Value)
                        {
                            NoteVoiceMidiEvent nv = (NoteVoiceMidiEvent)kp.Value;
                            Console.Write((nv is NoteOn ? " On" : " Off") + "Event." + (ix++) + ".time: " + nv.DeltaTime);
                        }
                    }
                    Console.WriteLine("");

                }
            }
        }

        /// <summary>
        /// Returns true when stop falls before the channel's first event, or when no non-rest event
        /// starts strictly between start and stop. Bounds are song fractions. virtualChannel takes
        /// no part in the test.
        /// </summary>
        public bool constantWithinTimeframe(byte channel, int virtualChannel, float start, float stop)
        {
            // FirstOrDefault gives 0 on an empty channel, so any non-negative stop falls through
            // to the range check.
            float firstAppearance = eventsInMidi[channel].Keys.FirstOrDefault();
            if (stop < firstAppearance)
            {
                return true;
            }
            else
            {
                SortedDictionary<float, EventInfo> associatedEvents = eventsInMidi[channel];
                IEnumerable<KeyValuePair<float, EventInfo>> triads = associatedEvents.Where(x => x.Key > start && x.Key < stop && !(x.Value.Note == MidiConstants.SilenceNoteValue));
                if (triads.Count() == 0)
                    return true;
                else
                    return false;
            }
        }

        /* public methods */


        public double[] pitchOutputValues(int startTick, int endTick, int tickCount, bool displayingNetworkInputs, byte channel, int virtualTrack = 0, params object[] extraParameters)
        {
            // With displayingNetworkInputs set, extraParameters must hold a PitchSilenceTreatment
            // at index 0 and a key string at index 1. Otherwise defaults apply: asZero and an
            // empty key.
            if (displayingNetworkInputs && extraParameters.Length <= 1)
                throw new Exception("Error! If calculating the pitch values, you need to send in the pitch SilenceTreatment type, followed by the key");

            SortedDictionary<float, EventInfo> associatedEvents = eventsInMidi[channel];

            PitchSilenceTreatment pst = PitchSilenceTreatment.asZero;
            string key = "";

            if (displayingNetworkInputs)
            {
                pst = (PitchSilenceTreatment)extraParameters[0];
                key = (string)extraParameters[1];
            }

            int range = endTick - startTick;

            // Width of one tick as a song fraction. With tickCount 100, a note covering 0.25 to
            // 0.35 of the song fills ticks 25 to 34 with its pitch / 127.
            float idealStep = 1.0f / (float)tickCount;

            double[] outputValues = new double[range];
            // The fill value for ticks that no event covers. asZero gives 0 for network inputs and
            // MidiConstants.SilenceValue otherwise. Any other treatment gives the tonic of key /
            // 127.
            double silenceValue = pst == PitchSilenceTreatment.asZero ? (displayingNetworkInputs ? 0 : MidiConstants.SilenceValue) : MusicalKeys.GetTonicIndex(key) / 127.0;
            for (int i = 0; i < outputValues.Length; i++) outputValues[i] = silenceValue;

            float noteStart = 0;
            float noteEnd = 0;

            double lastPitch = MidiConstants.TonicValue;
            foreach (EventInfo ei in associatedEvents.Values)
            {
                byte curVert;
                // Events where this virtual track has no note are skipped and leave lastPitch
                // unchanged.
                if ((curVert = ei.Chord[virtualTrack]) == MidiConstants.InvalidByte)
                    continue;

                //find out where the changes occur
                noteStart = (float)ei.Start / (float)songLength;//time of note beginning
                noteEnd = (float)(ei.Start + ei.Chord.duration(virtualTrack)) / (float)songLength; //time of note ending

                //convert mapping to only 1-127 for silence - replaced below with the silenve value
                int b = (int)Math.Floor(noteStart / idealStep); //start tick
                int e = (int)Math.Floor(noteEnd / idealStep); //end tick

                // Events wholly outside the window are skipped. The inner loop still checks each
                // tick, because an event can straddle a window edge.
                if (b > endTick || e < startTick)
                {
                    continue;
                }

                bool isSilence = curVert == MidiConstants.SilenceNoteValue;

                // Events are visited in key order, so a later event overwrites any ticks it shares
                // with an earlier one. The end tick is exclusive.
                for (int eachTick = b; eachTick < e; eachTick++)
                {
                    if (eachTick < startTick || eachTick >= endTick)
                    {
                    }
                    else if (isSilence)
                    {
                        switch (pst)
                        {
                            case PitchSilenceTreatment.asZero:
                                outputValues[eachTick - startTick] = silenceValue;
                                break;
                            case PitchSilenceTreatment.asTonic:
                                outputValues[eachTick - startTick] = MusicalKeys.GetTonicIndex(key) / 127.0;
                                break;
                            case PitchSilenceTreatment.asLastNote:
                                // asLastNote repeats the pitch of the event just before, but only
                                // if that event was a note. After another rest, lastPitch holds
                                // the TonicValue sentinel, so the tonic is used.
                                outputValues[eachTick - startTick] = (lastPitch == MidiConstants.TonicValue ? MusicalKeys.GetTonicIndex(key) / 127.0 : lastPitch);
                                break;
                        }
                    }
                    else
                        outputValues[eachTick - startTick] = (double)curVert / 127.0;
                }

                if (curVert != MidiConstants.SilenceNoteValue)
                    lastPitch = (double)curVert / 127.0;
                else
                    lastPitch = MidiConstants.TonicValue;
            }

            return outputValues;
        }

        /// <summary>
        /// Samples the whole song at resolution evenly spaced ticks, from tick 0 to resolution.
        /// </summary>
        public double[] pitchOutputValues(int resolution, bool displayingNetworkInputs, byte channel, int virtualTrack = 0, params object[] extraParameters)
        {
            return pitchOutputValues(0, resolution, resolution, displayingNetworkInputs, channel, virtualTrack, extraParameters);
        }

        /// <summary>
        /// Samples each given song fraction separately through pitchOutputAt, so the positions need
        /// not be sorted or evenly spaced.
        /// </summary>
        public double[] pitchOutputValues(List<float> locations, bool displayingNetworkInputs, byte channel, int virtualTrack = 0, params object[] extraParameters)
        {
            int c = locations.Count;
            double[] results = new double[c];
            for (int i = 0; i < c; i++)
            {
                results[i] = pitchOutputAt(locations[i], displayingNetworkInputs, channel, virtualTrack, extraParameters);
            }
            return results;
        }

        /// <summary>
        /// Finds the last event starting at or before pos and reports its pitch / 127 while pos is
        /// inside that event's duration for this virtual track. Past that end, it reports the
        /// silence value. Rests are handled according to the PitchSilenceTreatment in
        /// extraParameters.
        /// </summary>
        public double pitchOutputAt(float pos, bool displayingNetworkInputs, byte channel, int virtualTrack = 0, params object[] extraParameters)
        {
            if (displayingNetworkInputs && extraParameters.Length <= 1)
                throw new Exception("Error! If calculating the pitch values, you need to send in the pitch SilenceTreatment type, followed by the key");

            SortedDictionary<float, EventInfo> associatedEvents = eventsInMidi[channel];

            float firstNoteMightBeFromAChannelOtherThanOne = associatedEvents.Keys.FirstOrDefault();

            PitchSilenceTreatment pst = PitchSilenceTreatment.asZero;
            string key = "";

            if (displayingNetworkInputs)
            {
                pst = (PitchSilenceTreatment)extraParameters[0];
                key = (string)extraParameters[1];
            }

            double silenceValue = (pst == PitchSilenceTreatment.asZero ? (displayingNetworkInputs ? 0 : MidiConstants.SilenceValue) : MusicalKeys.GetTonicIndex(key) / 127.0);

            // FirstOrDefault yields 0 on an empty channel. In that case this test passes for any
            // pos of 0 or more, and the Last call below is reached.
            if (pos < firstNoteMightBeFromAChannelOtherThanOne)
            {
                return silenceValue;
            }

            float noteStart = 0;
            float noteEnd = 0;

            // Throws InvalidOperationException if no event key is at or before pos.
            KeyValuePair<float, EventInfo> res = associatedEvents.Last(x => x.Key <= pos);

            noteStart = res.Key;
            EventInfo ei = res.Value;
            byte note = ei.Chord[virtualTrack];
            // The end uses the chord's duration for this virtual track, which can be shorter than
            // the event's overall Duration.
            noteEnd = (ei.Start + ei.Chord.duration(virtualTrack)) / (float)(songLength);


            if (pos < noteEnd && note == MidiConstants.SilenceNoteValue)//then we are in a rest/silent moment (we were last at a note)
            {
                double lastPitch = MidiConstants.TonicValue;
                if (pst == PitchSilenceTreatment.asLastNote)
                {
                    //determine the last pitch
                    float lastKey = 0;
                    // Walks the earlier keys in order and stops at this event. noteStart was taken
                    // from the same key set, so exact float equality finds it. Each earlier
                    // event's own Note sets lastPitch, and a rest resets it to the TonicValue
                    // sentinel.
                    foreach (float key2 in associatedEvents.Keys)
                    {
                        lastKey = key2;
                        if (lastKey == noteStart) //hacky: should probably use ReferenceEquals but it doesn't seem correct
                            break;
                        if (associatedEvents[lastKey].Note != MidiConstants.SilenceNoteValue)
                            lastPitch = (double)associatedEvents[lastKey].Note / 127.0;
                        else
                            lastPitch = MidiConstants.TonicValue;

                    }
                }

                switch (pst)
                {
                    case PitchSilenceTreatment.asZero:
                        return silenceValue;
                    case PitchSilenceTreatment.asTonic:
                        return MusicalKeys.GetTonicIndex(key) / 127.0;
                    case PitchSilenceTreatment.asLastNote:
                        return lastPitch == MidiConstants.TonicValue ? MusicalKeys.GetTonicIndex(key) / 127.0 : lastPitch;
                }
                // Reached only for a treatment value not handled by the switch.
                return MidiConstants.SilenceValue;
            }
            else if (pos < noteEnd)
            {
                return (double)note / 127.0;
            }
            else
            {
                return silenceValue;
            }
        }

        /// <summary>
        /// Builds a decaying spike per note: at each covered tick, the value is (1 - fraction of
        /// the note elapsed) * velocity * MaxConnectionWeight / 127. A note of velocity 100 starts
        /// at 100 * MaxConnectionWeight / 127 and is half that at its midpoint. Uncovered ticks
        /// keep RhythmSilenceValue.
        /// </summary>
        public double[] rhythmOutputValues(int startTick, int endTick, int tickCount, bool displayingNetworkInputs, byte channel, int virtualTrack = 0, params object[] extraParameters)
        {
            // Only the RhythmSilenceTreatment at index 0 is required here. Without network inputs,
            // noSpike applies.
            if (displayingNetworkInputs && extraParameters.Length < 1)
                throw new Exception("Error! If calculating the rhythm values, you need to send in the rhythm SilenceTreatment type");

            SortedDictionary<float, EventInfo> associatedEvents = eventsInMidi[channel];

            RhythmSilenceTreatment rst = RhythmSilenceTreatment.noSpike;

            if (displayingNetworkInputs)
            {
                rst = (RhythmSilenceTreatment)extraParameters[0];
            }

            int range = endTick - startTick;

            float idealStep = 1.0f / tickCount;

            double[] outputValues = new double[range];

            for (int i = 0; i < outputValues.Length; i++) outputValues[i] = MidiConstants.RhythmSilenceValue;

            float noteStart = 0;
            float noteEnd = 0;

            foreach (EventInfo ei in associatedEvents.Values)
            {
                byte curVert;
                if ((curVert = ei.Chord[virtualTrack]) == MidiConstants.InvalidByte)
                    continue;

                //find out where the changes occur
                noteStart = (float)ei.Start / (float)songLength;//time of note beginning
                noteEnd = (float)(ei.Start + ei.Chord.duration(virtualTrack)) / (float)songLength; //time of note ending

                //convert mapping to only 1-127 for silence
                int b = (int)Math.Floor(noteStart / idealStep); //start tick
                int e = (int)Math.Floor(noteEnd / idealStep); //end tick

                if (b > endTick || e < startTick)
                {
                    continue;
                }

                float noteDuration = (float)ei.Chord.duration(virtualTrack) / (float)songLength;

                bool isSilence = curVert == MidiConstants.SilenceNoteValue;

                double maxIdea = NetworkConstants.MaxConnectionWeight / 127.0;
                for (int eachTick = b; eachTick < e; eachTick++)
                {
                    if (eachTick < startTick || eachTick >= endTick)
                    {
                    }
                    else
                    {

                        // stepPos is the tick's absolute song fraction, with tickCount as the
                        // divisor, not a position relative to startTick. distPast therefore
                        // measures from the real note start even inside a window.
                        float stepPos = (float)eachTick / (float)tickCount;
                        float distPast = (stepPos - noteStart) / noteDuration;//value between 0-1
                        // starts spiking at highest volume, then gradually decreases in volume
                        if (isSilence)
                        {
                            switch (rst)
                            {
                                case RhythmSilenceTreatment.noSpike:
                                    outputValues[eachTick - startTick] = MidiConstants.RhythmSilenceValue; // no spike - really bad idea
                                    break;
                                // A spiked rest uses the rest event's own velocity, which
                                // loadMidiTrack copied from the chord the rest follows.
                                case RhythmSilenceTreatment.spikedRest:
                                    outputValues[eachTick - startTick] = (1f - distPast) * ((double)ei.Velocity) * maxIdea;
                                    break;
                            }
                        }
                        else
                        {
                            outputValues[eachTick - startTick] = (1f - distPast) * ((double)ei.Velocity) * maxIdea;
                        }
                    }


                }
            }

            return outputValues;
        }

        /// <summary>
        /// Covers the whole song at resolution ticks, from tick 0 to resolution.
        /// </summary>
        public double[] rhythmOutputValues(int resolution, bool displayingNetworkInputs, byte channel, int virtualTrack = 0, params object[] extraParameters)
        {
            return rhythmOutputValues(0, resolution, resolution, displayingNetworkInputs, channel, virtualTrack, extraParameters);
        }

        /// <summary>
        /// Each location is evaluated on its own through rhythmOutputAt.
        /// </summary>
        public double[] rhythmOutputValues(List<float> locations, bool displayingNetworkInputs, byte channel, int virtualTrack = 0, params object[] extraParameters)
        {
            int c = locations.Count;
            double[] results = new double[c];
            for (int i = 0; i < c; i++)
            {
                results[i] = rhythmOutputAt(locations[i], displayingNetworkInputs, channel, virtualTrack, extraParameters);
            }
            return results;
        }

        /// <summary>
        /// Single-position version of the rhythm spike. It uses the last event starting at or
        /// before pos and returns RhythmSilenceValue before the channel's first event or after the
        /// event ends.
        /// </summary>
        public double rhythmOutputAt(float pos, bool displayingNetworkInputs, byte channel, int virtualTrack = 0, params object[] extraParameters)
        {
            if (displayingNetworkInputs && extraParameters.Length < 1)
                throw new Exception("Error! If calculating the rhythm values, you need to send in the rhythm SilenceTreatment type");

            SortedDictionary<float, EventInfo> associatedEvents = eventsInMidi[channel];

            RhythmSilenceTreatment rst = RhythmSilenceTreatment.noSpike;

            if (displayingNetworkInputs)
            {
                rst = (RhythmSilenceTreatment)extraParameters[0];
            }

            float firstNoteMightBeFromAChannelOtherThanOne = associatedEvents.Keys.FirstOrDefault();

            if (pos < firstNoteMightBeFromAChannelOtherThanOne)
            {
                return MidiConstants.RhythmSilenceValue;
            }
            KeyValuePair<float, EventInfo> res = associatedEvents.Last(x => x.Key <= pos);
            float noteStart = res.Key;
            EventInfo ei = res.Value;
            byte note = ei.Chord[virtualTrack];
            float noteEnd = (ei.Start + ei.Chord.duration(virtualTrack)) / (float)songLength;
            // The decay is measured against the event's overall Duration, while the end test above
            // uses this virtual track's duration. For a chord member shorter than the chord, the
            // value therefore has not decayed to zero when it stops.
            float distPast = (pos - ((float)ei.Start / (float)songLength)) / (ei.Duration / (float)songLength);
            double maxIdea = NetworkConstants.MaxConnectionWeight / 127.0;
            if (pos < noteEnd && note == MidiConstants.SilenceNoteValue)//then we are in a rest/silent moment (we were last at a note)
            {
                if (rst == RhythmSilenceTreatment.spikedRest)
                    return ((1 - distPast) * ((float)ei.Velocity)) * maxIdea;
                else
                    return MidiConstants.RhythmSilenceValue;
            }
            else if (pos < noteEnd)
            {
                return ((1 - distPast) * ((float)ei.Velocity)) * maxIdea;
            }
            else
            {
                return MidiConstants.RhythmSilenceValue;
            }
        }

        /// <summary>
        /// The widest chord on the channel, found during loading. A channel that never had a note
        /// event throws KeyNotFoundException.
        /// </summary>
        public int MaxVirtualTrackCount(byte channel)
        {
            return maxVirtuals[channel];
        }
    }
}
