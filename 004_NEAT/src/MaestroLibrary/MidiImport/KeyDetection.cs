/*
 * Guesses the major key of a MIDI sequence from how long each of the twelve pitch classes sounds.
 * The constructor pairs note-on and note-off events into EventInfo records and sums their
 * durations per pitch class into a 12-by-1 score array. FindCommonKeys compares that array with
 * the twelve major scales from InitializeKeyList, dropping the quietest classes one at a time
 * until a scale fits. The first fitting scale is named through GetKeyName and ReturnKeyName and
 * stored in KeyDetected. SFPreference only changes how the keys with tonic index 1, 6 or 11 are
 * spelled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Toub.Sound.Midi;
using MidiLibrary.Helpers;

namespace MaestroLibrary.MidiImport
{
    public class KeyDetection
    {
        /// <summary>
        /// Chooses the spelling for keys that have both a sharp and a flat name. The members are
        /// numbered from 1, so an unset property holds 0 and matches neither; ReturnKeyName then
        /// uses the sharp spellings.
        /// </summary>
        public enum SharpFlatPreference { Flat = 1, Sharp = 2 };

        /// <summary>
        /// Set once by the constructor to a name such as "D Major". It is "C Major" when no scale
        /// could be matched.
        /// </summary>
        public string KeyDetected { get; set; }

        public SharpFlatPreference SFPreference { get; set; }

        /// <summary>
        /// Each read rebuilds the twelve scales through InitializeKeyList, so entry i is always the
        /// major scale whose tonic is pitch class i. Assigned values are not stored.
        /// </summary>
        public List<List<int>> KeyList { 
            get { return InitializeKeyList(); }
            set { } 
        }

        /// <summary>
        /// Reads every track, runs the key search and leaves the result in KeyDetected.
        /// SFPreference is still at its default here, so the stored name uses the sharp spellings
        /// for the keys that have two names.
        /// </summary>
        public KeyDetection(MidiSequence midiSequence)
        {
            long[,] noteScore = InitializeNoteScore();
            List<EventInfo> eventList = new List<EventInfo>();
            // Open notes are keyed by MIDI note number alone, so same-pitch notes on different
            // channels share one entry. The dictionary is shared across all tracks, and notes
            // still open when the events run out never reach eventList.
            Dictionary<byte, EventInfo> noteStartList = new Dictionary<byte, EventInfo>();

            // detect key of tracks
            foreach (MidiTrack track in midiSequence.GetTracks())
            {
                // Event times are deltas, so absolute ticks are rebuilt by summing them. The sum
                // restarts at zero for each track.
                long globalTime = 0;
                foreach (MidiEvent midiEvent in track.Events)
                {
                    globalTime = globalTime + midiEvent.DeltaTime;
                    if (midiEvent is NoteVoiceMidiEvent)
                    {
                        NoteVoiceMidiEvent noteEvent = (NoteVoiceMidiEvent)midiEvent;
                        if (noteEvent is NoteOn)
                        {
                            NoteOn noteOn = (NoteOn)noteEvent;
                            // A new note-on for a pitch that is already sounding closes the
                            // earlier note at this tick before the new one is opened.
                            if (noteStartList.ContainsKey(noteEvent.Note))
                            {
                                // set duration
                                noteStartList[noteEvent.Note].Duration = globalTime - noteStartList[noteEvent.Note].Start;

                                // move from noteStartList to eventList
                                eventList.Add(noteStartList[noteEvent.Note]);
                                noteStartList.Remove(noteEvent.Note);
                            }

                            // A note-on with velocity 0 is the usual MIDI way of ending a note, so
                            // it only closes the open note above and opens nothing.
                            if (noteOn.Velocity != 0) // note on
                            {
                                // create event info
                                EventInfo noteInfo = new EventInfo();
                                noteInfo.Channel = noteOn.Channel;
                                noteInfo.Duration = 0;
                                noteInfo.Start = globalTime;
                                noteInfo.Note = noteOn.Note;
                                noteInfo.Velocity = noteOn.Velocity;

                                // save into noteStartList
                                noteStartList[noteEvent.Note] = noteInfo;
                            }
                        }
                        else if (noteEvent is NoteOff)
                        {
                            // A note-off with no matching open note is ignored.
                            if (noteStartList.ContainsKey(noteEvent.Note))
                            {
                                // set duration
                                noteStartList[noteEvent.Note].Duration = globalTime - noteStartList[noteEvent.Note].Start;

                                // move from noteStartList to eventList
                                eventList.Add(noteStartList[noteEvent.Note]);
                                noteStartList.Remove(noteEvent.Note);
                            }
                        }
                    }
                }
            }

            
            // build list
            foreach (EventInfo info in eventList)
            {
                // Folds octaves into pitch classes and weights each class by duration in ticks.
                // For example, note 62 held for 480 ticks adds 480 to index 2.
                noteScore[info.Note % 12, 0] += info.Duration;
            }

            // Candidates come back in KeyList order, that is, by ascending tonic.
            List<List<int>> possibleKeys = FindCommonKeys(noteScore, KeyList);

            if (possibleKeys == null)
                KeyDetected = "C Major";
            else if (possibleKeys.Count == 1)
            {
                KeyDetected = GetKeyName(possibleKeys[0]);
            }
            else
            {
                // When several scales fit equally well, the one with the lowest tonic index is
                // named.
                KeyDetected = GetKeyName(possibleKeys[0]);
            }
            
        }
        /// <summary>
        /// Finds the KeyList scale that contains all seven of the given pitch classes and names it
        /// through ReturnKeyName. The argument must hold at least seven entries, since positions 0
        /// to 6 are read. Order does not matter: {7,9,11,0,2,4,6} matches scale 7 and yields "G
        /// Major". With no full match the result is "C Major".
        /// </summary>
        public string GetKeyName(List<int> baseMIDIintList)
        {
            int matchCount = 0;
            int keyInt = 0;
            string returnedKeyNAme = null;
            keyInt = 0;
            foreach (List<int> baseScaleList in KeyList)
            {
                for (int i = 0; i < baseScaleList.Count; i++)
                {
                    if (baseScaleList.Contains(baseMIDIintList[i]))
                    { matchCount = matchCount + 1;}
                }
                // Seven hits means every given pitch class lies in this scale. The counter is
                // reset before the next scale is tried.
                if (matchCount == 7)
                {
                    returnedKeyNAme = ReturnKeyName(keyInt);
                    return returnedKeyNAme;
                }
                matchCount = 0;
                keyInt++;
            }

            return "C Major";
        }
        
        /// <summary>
        /// Maps a tonic index from 0 to 11, as built by InitializeKeyList, to a major key name. Any
        /// other index gives null.
        /// </summary>
        public string ReturnKeyName(int keyIndex)
        {
            string keyName = null;

            switch (keyIndex)
            {
                case 0: keyName = "C Major"; break;
                case 1:
                    if (SFPreference == SharpFlatPreference.Flat) { keyName = "Db Major"; }
                    else { keyName = "C# Major"; }
                    break;
                case 2: keyName = "D Major"; break;
                case 3: keyName = "Eb Major"; break;
                case 4: keyName = "E Major"; break;
                case 5: keyName = "F Major"; break;
                case 6:
                    if (SFPreference == SharpFlatPreference.Flat) { keyName = "Gb Major"; }
                    else { keyName = "F# Major"; }
                    break;
                case 7:
                    keyName = "G Major"; break;
                case 8: keyName = "Ab Major"; break;
                case 9: keyName = "A Major"; break;
                case 10: keyName = "Bb Major"; break;
                case 11:
                    if (SFPreference == SharpFlatPreference.Flat) { keyName = "Cb Major"; }
                    else { keyName = "B Major"; }
                    break;

                default: break;
            }
            return keyName;
        }

        /// <summary>
        /// Lets a user pick a MIDI file, scores it and shows the candidate scales in a message box,
        /// using its own score array and key list rather than the constructor's.
        /// </summary>
        private void button1_Click(object sender, EventArgs e)
        {
            MidiSequence sequence;
            OpenFileDialog openDialog = new OpenFileDialog();
            openDialog.InitialDirectory = "C:\\Program Files (x86)\\MaestroGenesis\\Sample MIDIs";

            long[,] noteScore = InitializeNoteScore();
            List<List<int>> keyList = InitializeKeyList();

            if (openDialog.ShowDialog() == DialogResult.OK)
            {
                sequence = MidiSequence.Import(openDialog.FileName);
                long totalTime = 0;
                long totalTimeTest = 0;
                long totalTimeTestSave = 0;

                foreach (MidiTrack track in sequence)
                {
                    foreach (MidiEvent midiEvent in track.Events)
                    {
                        if (midiEvent is NoteVoiceMidiEvent)
                        {
                            NoteVoiceMidiEvent noteEvent = (NoteVoiceMidiEvent)midiEvent;
                            if (totalTime == 0)
                            {
                                totalTimeTest = noteEvent.DeltaTime;
                                totalTimeTestSave = noteEvent.DeltaTime;
                            }
                            else
                            {
                                totalTimeTest = totalTime;
                                totalTime = totalTime + noteEvent.DeltaTime;
                                totalTimeTestSave = totalTime;
                                if (totalTimeTest > totalTimeTestSave) MessageBox.Show("Whoops, more ticks than long permits.");
                            }
                        }
                    }
                }
                foreach (MidiTrack track in sequence)
                {
                    foreach (MidiEvent midiEvent in track.Events)
                    {
                        if (midiEvent is NoteVoiceMidiEvent)
                        {
                            NoteVoiceMidiEvent noteEvent = (NoteVoiceMidiEvent)midiEvent;
                            // Adds the delta time before each note-on or note-off to that event's
                            // pitch class, rather than the time the note sounds as the constructor
                            // does.
                            noteScore[noteEvent.Note % 12, 0] += noteEvent.DeltaTime;
                        }
                    }
                }
                List<List<int>> possibleKeys = FindCommonKeys(noteScore, keyList);
                MessageBox.Show(PrintKeys(possibleKeys));
            }
        }

        /// <summary>
        /// Writes each candidate scale as one line of sharp note names in scale order with no
        /// separators, such as "GABCDEF#" for the scale with tonic 7. A null list gives null.
        /// </summary>
        private string PrintKeys(List<List<int>> possibleKeys)
        {
            string outputPrint = null;
            if (possibleKeys != null)
            {
                foreach (List<int> list in possibleKeys)
                {
                    for (int i = 0; i < list.Count; i++)
                    {
                        switch (list[i])
                        {
                            case 0: outputPrint = outputPrint + "C"; break;
                            case 1: outputPrint = outputPrint + "C#"; break;
                            case 2: outputPrint = outputPrint + "D"; break;
                            case 3: outputPrint = outputPrint + "D#"; break;
                            case 4: outputPrint = outputPrint + "E"; break;
                            case 5: outputPrint = outputPrint + "F"; break;
                            case 6: outputPrint = outputPrint + "F#"; break;
                            case 7: outputPrint = outputPrint + "G"; break;
                            case 8: outputPrint = outputPrint + "G#"; break;
                            case 9: outputPrint = outputPrint + "A"; break;
                            case 10: outputPrint = outputPrint + "A#"; break;
                            case 11: outputPrint = outputPrint + "B"; break;
                        }
                    }
                    outputPrint = outputPrint + "\n";
                }
            }
            return outputPrint;

        }

        /// <summary>
        /// Returns a 12-by-1 array of zeros, one row per pitch class, which is then filled with
        /// tick totals.
        /// </summary>
        public long[,] InitializeNoteScore()
        {
            long[,] noteScore = new long[12, 1];
            for (int i = 0; i < 12; i++)
            {
                noteScore[i, 0] = noteScore[i, 0];
            }
            return noteScore;
        }

        /// <summary>
        /// Builds the twelve major scales by shifting the step pattern 0,2,4,5,7,9,11 to each tonic
        /// modulo 12. For tonic 2 this gives {2,4,6,7,9,11,1}, which is D major.
        /// </summary>
        public List<List<int>> InitializeKeyList()
        {
            List<List<int>> keyList = new List<List<int>>();
            int[] baseMajorScale = { 0, 2, 4, 5, 7, 9, 11 };
            for (int i = 0; i < 12; i++)
            {
                List<int> possibleKey = new List<int>();
                for (int j = 0; j < baseMajorScale.Length; j++)
                {
                    possibleKey.Add((i + baseMajorScale[j]) % 12);
                }
                keyList.Add(possibleKey);
            }
            return keyList;
        }

        /// <summary>
        /// Counts the pitch classes with no recorded time. FindCommonKeys uses it both as its loop
        /// bound and to decide when to stop removing notes.
        /// </summary>
        public int ZeroCount(long[,] noteScore)
        {
            int zeroCount = 0;
            for (int i = 0; i < 12; i++)
            {
                if (noteScore[i, 0] == 0)
                    zeroCount++;
            }
            return zeroCount;
        }

        /// <summary>
        /// Searches for scales that fit the most heavily weighted pitch classes, and returns at
        /// least one scale. First it drops the lightest classes until seven remain and keeps every
        /// scale holding all seven. Failing that, for i from 6 down to 1 it restarts from the full
        /// scores and keeps scales holding exactly i of the remaining classes, dropping one class
        /// at a time until i remain. If nothing fits, the C major scale is returned.
        /// </summary>
        public List<List<int>> FindCommonKeys(long[,] noteScore, List<List<int>> keys)
        {
            List<List<int>> possibleKeys = new List<List<int>>();
            long[,] noteScoreForEditing;

            // noteScore.Length counts every element of the 12-by-1 array, which is 12. The scores
            // are copied because RemoveLowestRatedNote zeroes entries in place.
            noteScoreForEditing = new long[noteScore.Length, 1];
            for (int j = 0; j < noteScore.Length; j++)
            {
                noteScoreForEditing[j, 0] = noteScore[j, 0];
            }

            //keep comparing while there are at most 5 zeroes
            while (ZeroCount(noteScoreForEditing) <= 5)
            {
                // KeysMatch also demands at least five zeros, so here a scale can match only when
                // exactly seven classes remain and all of them lie in it. With nine classes
                // sounding, two removals come first.
                foreach (List<int> key in keys)
                {
                    if (KeysMatch(noteScoreForEditing, key, 7))
                    {
                        possibleKeys.Add(key);
                    }
                }
                // The loop stops once five zeros remain. It is skipped entirely when fewer than
                // seven classes sounded at all.
                if (possibleKeys.Count > 0)
                    return possibleKeys;
                else if (ZeroCount(noteScoreForEditing) == 5)
                    break;

                // Reached only with fewer than five zeros, so at least eight classes are nonzero
                // and a lowest one exists to remove.
                if (!(ZeroCount(noteScoreForEditing) == 5))
                    noteScoreForEditing = RemoveLowestRatedNote(noteScoreForEditing);
            }

            // go through number of possible matches
            noteScoreForEditing = new long[noteScore.Length, 1];
            for (int j = 0; j < noteScore.Length; j++)
            {
                noteScoreForEditing[j, 0] = noteScore[j, 0];
            }
            // For i = 6 down to 1, a key counts when i of the sounding pitch classes fall in its
            // scale, which KeysMatch also requires to leave at most seven nonzero classes.
            for (int i = 6; i > 0; i--)
            {
                // reset the notes
                for (int j = 0; j < noteScore.Length; j++)
                {
                    noteScoreForEditing[j, 0] = noteScore[j, 0];
                }

                // With only three classes sounding there are nine zeros, so this loop is skipped
                // for i from 6 to 4. It first runs at i = 3, where any scale holding all three
                // classes matches.
                while (ZeroCount(noteScoreForEditing) <= 12 - i)
                {
                    foreach (List<int> key in keys)
                    {
                        if (KeysMatch(noteScoreForEditing, key, i))
                        {
                            possibleKeys.Add(key);
                        }
                    }
                    if (possibleKeys.Count > 0)
                        return possibleKeys;
                    else if (ZeroCount(noteScoreForEditing) == 12 - i)
                        break;
                    // Runs only while fewer than 12 - i zeros remain, so there is always a nonzero
                    // class to drop.
                    if (!(ZeroCount(noteScoreForEditing) == 12 - i))
                        noteScoreForEditing = RemoveLowestRatedNote(noteScoreForEditing);
                }
            }
            // Reached when every score is zero, for example for a sequence with no notes.
            List<List<int>> outputKey = new List<List<int>>();
            List<int> cmajorList = new List<int>() { 0, 2, 4, 5, 7, 9, 11 };
            outputKey.Add(cmajorList);
            return outputKey;
        }

        /// <summary>
        /// Reports whether any pitch class still has time.
        /// </summary>
        private bool NoteScoresNotAllZero(long[,] noteScoreForEditing)
        {
            for (int i = 0; i < noteScoreForEditing.Length; i++)
            {
                if (!(noteScoreForEditing[i, 0] == 0))
                    return true;    
            }
            return false;
        }

        /// <summary>
        /// Zeroes the smallest nonzero score in the given array itself and returns that same array.
        /// Ties go to the lowest pitch class index, because only a strictly smaller score replaces
        /// the candidate. At least one nonzero entry must exist for an index to be found.
        /// </summary>
        private long[,] RemoveLowestRatedNote(long[,] noteScore)
        {
            long tempScore = long.MaxValue;
            int tempIndex = -1;
            long[,] newNoteScore = noteScore;
            for (int i = 0; i < noteScore.Length; i++)
            {
                if (noteScore[i, 0] < tempScore && noteScore[i, 0] != 0)
                { tempScore = noteScore[i, 0]; tempIndex = i; }
            }
            newNoteScore[tempIndex, 0] = 0;
            return newNoteScore;
        }

        /// <summary>
        /// Counts the sounding pitch classes that lie in the key, the same count KeysMatch compares
        /// against its target.
        /// </summary>
        private int KeysMatchScore(long[,] noteScore, List<int> key)
        {
            int matchCount = 0;
            for (int i = 0; i < noteScore.Length; i++)
            {
                if (noteScore[i, 0] != 0 && key.Contains(i))
                {
                    matchCount++;
                }
            }
            return matchCount;
        }

        /// <summary>
        /// True only when at most seven pitch classes still have time, since ZeroCount must be at
        /// least 5, and matchValue of them lie in the key.
        /// </summary>
        private bool KeysMatch(long[,] noteScore, List<int> key, int matchValue)
        {
            int matchCount = 0;
            for (int i = 0; i < noteScore.Length; i++)
            {
                if (noteScore[i, 0] != 0 && key.Contains(i))
                    matchCount++;
            }
            if ((matchCount == matchValue) && ZeroCount(noteScore) >= 5)
                return true;
            else
                return false;
        }
    }
}
