using System;
using System.Collections.Generic;
using System.Linq;
using Toub.Sound.Midi;
using PrinoZa.Midi;
using NEAT.Enums;

namespace MidiLibrary.Helpers
{
    /*      This class just defines some constants that are needed for various midi generation modules.
     */
    public static class MidiConstants
    {
        /*      SilenceValue is just what the value of a silence would be in the generator.  Since it is in the range 
         *      of -1..1 the lowest notes are normally -.95238, so choices of -2 or -1 work well for this.
         *      
         *      The rhythm silence value (R) has to be positive.  RhythmSilenceValue is defined as zero, but can be
         *      anything between there and 1.
         */
        public static double SilenceValue = -1;
        /// <summary>
        /// Not used by the silence conversion below, which checks only SilenceValue.
        /// </summary>
        public static double TonicValue = -2;
        public static double RhythmSilenceValue = 0;
        
        /*      InvalidByte is the value that represents a bad note.
         *      
         *      SilenceNoteValue is the value given to a silence.  NonVoiceValue is the MidiNote given
         *      for .. well, non-voice midi events.  
         */
        public static Byte InvalidByte = 128;           // note - impossible value
        /// <summary>
        /// Notes run 0 to 127, so 128 to 130 can never clash with a real note.
        /// </summary>
        public static Byte SilenceNoteValue = 129;      // impossible value
        public static Byte NonVoiceValue = 130;     // impossible value
        /*      GetNumberOfMeasures returns the number of measures in a specific MIDI file.
         */

        public static uint GetNumberOfMeasures(MidiSequence ms, MaestroLibrary.Settings.MidiSettings midiS)
        {
            // Rounds up, so a partial last measure counts as a whole one. Example: 17 ticks with 4
            // beats of 4 ticks gives ceil(17/16) = 2.
            return (uint) Math.Ceiling((double)MidiTickCount(ms, midiS) / ((double)(midiS.BeatsPerMeasure * midiS.TicksPerBeat)));
        }
        public static int MidiTickCount(MidiSequence midi, MaestroLibrary.Settings.MidiSettings midiSettings)
        {
            long songLength = GetSongLength(midi); // returns the length in the Midi file's divisions...
            // Converts file divisions to generator ticks. Example: 1920 divisions at Division 480
            // with TicksPerBeat 4 gives 16 ticks. The multiply runs before the divide, so the
            // integer division drops only the final remainder.
            return (int)(songLength * midiSettings.TicksPerBeat / midi.Division);
        }
        public static double MidiTicksFromLength(double songLength, double midiDivision, double tickPerBeat)
        {
            // Same conversion as MidiTickCount, but in doubles with no truncation.
            return songLength * tickPerBeat / midiDivision;
        }
        private static Dictionary<MidiSequence, long> songLengthCache = new Dictionary<MidiSequence, long>();
        public static long GetSongLength(MidiSequence ms)
        {
            // Results are cached by sequence reference and are never evicted. A sequence changed
            // after its first call keeps returning its old length.
            if (songLengthCache.ContainsKey(ms))
                return songLengthCache[ms];
            long result = 0;
            long time;
            bool noEvents;
            foreach (MidiTrack track in ms.GetTracks())
            {
                time = 0;
                noEvents = false;
                foreach(MidiEvent e in track.Events)
                {
                    // Only tracks holding at least one NoteOn or NoteOff count, so a track of meta
                    // events alone cannot set the length. When no track qualifies, the result is
                    // 0.
                    if (e is NoteOn || e is NoteOff)
                        noEvents = true;
                    time += e.DeltaTime;
                }
                if (noEvents)
                    result = Math.Max(result, time);
            }
            return result;
        }
  
        public static long GetTempoSongLength(MidiSequence ms)
        {
            long time;
            double ticks = 1;
            // Starts at long.MinValue, so a sequence with no NoteOn or NoteOff in any track
            // returns long.MinValue rather than 0.
            long result = long.MinValue;
            bool noEvents;
            foreach (MidiTrack track in ms.GetTracks())
            {
                time = 0;
                noEvents = false;
                foreach (MidiEvent e in track.Events)
                {
                    // The delta is scaled by the factor in force before this event, so a Tempo
                    // change only affects the events after it. The cast truncates every scaled
                    // delta, so the error can add up over many events.
                    time += ((long)(e.DeltaTime * ticks));
                    if (e is NoteOff || e is NoteOn)
                        noEvents = true;

                    if (e is Tempo)
                    {
                        double d = ((Tempo)e).Value;     // aha - new microsec per midi division..
                        // The factor starts at 1 and is replaced, not multiplied, at each Tempo
                        // event. Example: Tempo 500000 with Division 480 gives 500000 / 480 / 1000
                        // ≈ 1.0417.
                        ticks = d / ms.Division / 1000.0;
                    }
                }
                if (noEvents)
                    result = Math.Max(time, result);
            }
            return result;
        }
        
       
        /*      midiTrackChannelVCDict takes a list of MIDI information and returns a Dictionary of Dictionarys of Lists
         *      of Ints.  In thsi case, this is used to define the mapping from midi channels to virtual channels.
         */

        public static Dictionary<int, Dictionary<byte, List<int>>> midiTrackChannelVCDict( List<MidiInfo> mInfoList)
        {
            Dictionary<int, Dictionary<byte, List<int>>> mcvcDict = new Dictionary<int, Dictionary<byte, List<int>>>();

            foreach (MidiInfo mInfo in mInfoList)
            {
                 // Grouped first by track, then by channel. A virtual channel listed twice for the
                 // same pair is added twice.
                 if (!mcvcDict.ContainsKey(mInfo.MidiTrack))
                 {
                    mcvcDict.Add(mInfo.MidiTrack, new Dictionary<byte, List<int>>());
                 }
                 // The channel is cast to byte, so only values 0 to 255 map to separate keys.
                 if (!mcvcDict[mInfo.MidiTrack].ContainsKey((byte)mInfo.MidiChannel))
                 {
                     mcvcDict[mInfo.MidiTrack].Add((byte) mInfo.MidiChannel, new List<int>());
                 }
                 mcvcDict[mInfo.MidiTrack][(byte)mInfo.MidiChannel].Add(mInfo.VirtualChannel);
            }
            return mcvcDict;
        }
        
        /*      trueTrackChannels goes through a midisequence and determines the track and channel numbers.  Note that
         *      some MIDI formats, like .mxl, don't have these defined, or have all tracks = 0 and use the channel number
         *      to differentiate the tracks and channels.  The format is an attempt to take the explicitly defined tracks and
         *      channels and, where not defined, to convert channel to track AND channel.
         */

        public static List<MidiInfo> trueTrackChannels(MidiSequence ms, string midiSource)
        {
            List<MidiInfo> mInfoList = new List<MidiInfo>();

            MidiTrack[] tracks = ms.GetTracks();
            List<int> channels;
            MidiInfo mInfo;
            int newT = 0;
            int startTime;
            foreach (MidiTrack track in tracks)
            {
                startTime = 0;
                channels = new List<int>();
                foreach (MidiEvent e in track.Events)
                {
                    startTime += (int)e.DeltaTime;
                    if (e is NoteVoiceMidiEvent)
                    {
                        NoteVoiceMidiEvent nvme = (NoteVoiceMidiEvent)e;
                        if (!channels.Contains((int)nvme.Channel))
                        {
                            channels.Add((int) nvme.Channel);
                        }
                    }
                    
                }
                // Sorting makes the entries come out in channel order, whatever order the channels
                // first appear in.
                channels.Sort();
                foreach (int chan in channels)
                {
                     // The track number is this track's position among all tracks, and each
                     // distinct channel in it becomes one entry. Virtual channel is always 0 here.
                     // Tracks with no note voice events add no entries but still advance the track
                     // number.
                     mInfo = new MidiInfo(newT, chan, 0, midiSource);
                     mInfoList.Add(mInfo);     
                }
                newT++;
           }
           return mInfoList;
        }

        /*      The next methods are used to generate events into the output pattern list */

        public static EventInfo SilentEventInformation(Int64 start, Int64 duration, int previousVelocity, int virtualChannel = -1)
        {
            EventInfo evInf = new EventInfo();
 
            evInf.Note = MidiConstants.SilenceNoteValue;
            evInf.Chord = new ChordInfo();
            // The chord holds one silent note on the given virtual channel. The default of -1 is
            // passed through unchanged.
            evInf.Chord.addNote(MidiConstants.SilenceNoteValue, duration, virtualChannel);
            evInf.Duration = duration;
            evInf.Start = start;
            evInf.Velocity = previousVelocity;
            return evInf;
        }

        public static EventInfo SilentChordEventInformation(Int64 start, Int64 duration, int previousVelocity, List<int> virtualChannels)
        {
            EventInfo evInf = new EventInfo();

            evInf.Note = MidiConstants.SilenceNoteValue;
            evInf.Chord = new ChordInfo();
            // Adds one silent note per virtual channel. An empty list leaves the chord empty.
            for (int i = 0; i < virtualChannels.Count; i++)
            {
                evInf.Chord.addNote(MidiConstants.SilenceNoteValue, duration, virtualChannels[i]);
            }    
            evInf.Duration = duration;
            evInf.Start = start;
            evInf.Velocity = previousVelocity;
            return evInf;
        }

        public static EventInfo NonVoiceEventInformation (Int64 start, List<KeyValuePair<int, MidiEvent>> capturedEvents)
        {
            EventInfo evInf = new EventInfo();

            evInf.Note = MidiConstants.NonVoiceValue;
            // This throws if CapturedEvents already has a NonVoiceValue key. Duration is not set
            // here.
            evInf.CapturedEvents.Add(MidiConstants.NonVoiceValue, new List<KeyValuePair<int, MidiEvent>>());
            evInf.CapturedEvents[MidiConstants.NonVoiceValue].AddRange(capturedEvents);
            evInf.Chord = new ChordInfo();
          
            evInf.Start = start;
            return evInf;
        }

        public static double SingleConvertSilence(PitchSilenceTreatment st, string key, int index, ref double[] outputs, double lastNote)
        {
            // Only an exact match with SilenceValue is replaced. Other values, including other
            // negatives, pass through unchanged.
            if (outputs[index] != SilenceValue)
            {
                return outputs[index];
            }
            switch (st)
            {
                case PitchSilenceTreatment.asZero:
                    return 0;
                case PitchSilenceTreatment.asTonic:
                    // Scales the tonic note index to 0..1 by dividing by 127.
                    return MusicalInfo.MusicalKeys.GetTonicIndex(key) / 127.0;
                case PitchSilenceTreatment.asLastNote:
                    return lastNote;
            }
            // Any other treatment leaves the silence value as it is.
            return outputs[index];
        }
        public static double[] ConvertSilenceInOutputs(PitchSilenceTreatment st, double[] outputs)
        {
            double[] newOutputs;
            int num = outputs.Length;
            int index;
            // Silences before the first real note become 0.
            double prevNote = 0;
            double o;
            string key = MaestroLibrary.MidiImport.GeneratorConfiguration.keyConstraint;
            // Worked out once, before the switch, whatever the treatment.
            double keyValue = MusicalInfo.MusicalKeys.GetTonicIndex(key) / 127.0;
            switch (st)
            {
                case PitchSilenceTreatment.asZero:
                    newOutputs = new double[outputs.Length];
                    index = 0;
                    while (index < num)
                    {
                        if (outputs[index] == SilenceValue)
                        {
                            newOutputs[index] = 0;
                        }
                        else
                            newOutputs[index] = outputs[index];
                        ++index;
                    }
                    return newOutputs;


                case PitchSilenceTreatment.asTonic:
                    newOutputs = new double[outputs.Length];
                    index = 0;
                    while (index < num)
                    {
                        if (outputs[index] == SilenceValue)
                        {
                            newOutputs[index] = keyValue;
                        }
                        else
                            newOutputs[index] = outputs[index];
                        ++index;
                    }
                    return newOutputs;


               case PitchSilenceTreatment.asLastNote:
                    newOutputs = new double[outputs.Length];
                    index = 0;
                    while (index < num)
                    {
                        o = outputs[index];
                        if (o == SilenceValue)
                        {
                            newOutputs[index] = prevNote;
                        }
                        else
                        {
                            // Only real notes update prevNote, so a run of silences all repeat the
                            // last real note.
                            prevNote = o;
                            newOutputs[index] = o;
                        }
                        ++index;
                    }
                    return newOutputs;
            }
            // Any other treatment returns the same array instance, not a copy. In the handled
            // cases the input array is never changed.
            return outputs;
        }
    }
}
