/*
 * Test helpers for the other test classes. Write saves a two-track, format-1 .mid file to a fresh
 * temporary folder. InCommaCulture runs code under a German culture and then restores the previous
 * one. Describe flattens events and tracks into strings that can be compared. Notes pairs note-ons
 * with note-offs to form NoteEvent intervals. Describe and Notes both walk the tracks from
 * GetTracks, and Notes adds up delta times per track.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using IntervalTreeLib;
using PrinoZa;
using Toub.Sound.Midi;

namespace PrinoZa.Tests
{
    /// <summary>
    /// A .mid file written through Toub.Sound.Midi with every event kind the program reads.
    /// </summary>
    static class TestSong
    {
        public static string Write()
        {
            // A new GUID folder on each call keeps separate tests from sharing or overwriting the
            // same file, while the file name stays "song".
            string dir = Path.Combine(Path.GetTempPath(), "prinoza-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            string path = Path.Combine(dir, "song.mid");

            MidiTrack meta = new MidiTrack();
            meta.Events.Add(new SequenceNumber(0, 3));
            // The name includes XML-special characters, so the round-trip comparison covers
            // escaping too.
            meta.Events.Add(new SequenceTrackName(0, "Song <&>"));
            meta.Events.Add(new Copyright(0, "(c)"));
            meta.Events.Add(new Text(0, "text"));
            meta.Events.Add(new Tempo(0, 500000));
            meta.Events.Add(new TimeSignature(0, 3, 2, 24, 8));
            meta.Events.Add(new KeySignature(0, Key.EFlat, Tonality.Minor));
            meta.Events.Add(new SMPTEOffset(0, 1, 2, 3, 4, 5));
            // The Marker sits at tick 10, so the later Tempo, with delta 950, lands at tick 960.
            meta.Events.Add(new Marker(10, "marker"));
            meta.Events.Add(new CuePoint(0, "cue"));
            meta.Events.Add(new Proprietary(0, new byte[] { 1, 2, 3 }));
            meta.Events.Add(new UnknownMetaMidiEvent(0, 0x60, new byte[] { 9, 8 }));
            meta.Events.Add(new Tempo(950, 250000));
            meta.Events.Add(new EndOfTrack(0));

            MidiTrack notes = new MidiTrack();
            notes.Events.Add(new ChannelPrefix(0, 2));
            notes.Events.Add(new MidiPort(0, 1));
            notes.Events.Add(new Instrument(0, "piano"));
            notes.Events.Add(new ProgramName(0, "prog"));
            notes.Events.Add(new DeviceName(0, "dev"));
            notes.Events.Add(new Lyric(0, "la"));
            notes.Events.Add(new SystemExclusiveMidiEvent(0, new byte[] { 0xF0, 0x43, 0x10, 0xF7 }));
            notes.Events.Add(new ProgramChange(0, 2, 40));
            notes.Events.Add(new Controller(0, 2, 7, 100));
            notes.Events.Add(new NoteOn(0, 2, 60, 90));
            notes.Events.Add(new Aftertouch(100, 2, 60, 50));
            notes.Events.Add(new ChannelPressure(20, 2, 40));
            notes.Events.Add(new PitchWheel(30, 2, 0x40, 0x01));
            // The deltas 100 + 20 + 30 + 330 put this NoteOff at tick 480. The three notes then
            // span 0–480 (note 60), 480–960 (note 67) and 960–1920 (note 55).
            notes.Events.Add(new NoteOff(330, 2, 60, 64));
            notes.Events.Add(new NoteOn(0, 2, 67, 80));
            notes.Events.Add(new NoteOff(480, 2, 67, 0));
            notes.Events.Add(new NoteOn(0, 2, 55, 70));
            notes.Events.Add(new NoteOff(960, 2, 55, 0));
            notes.Events.Add(new EndOfTrack(0));

            // Format 1, with 480 ticks per quarter note.
            MidiSequence ms = new MidiSequence(1, 480);
            ms.AddTrack(meta);
            ms.AddTrack(notes);
            ms.Save(path);
            return path;
        }

        /// <summary>
        /// Runs the action under a culture that writes decimal commas, as on a German system.
        /// </summary>
        public static void InCommaCulture(Action action)
        {
            var thread = System.Threading.Thread.CurrentThread;
            var old = thread.CurrentCulture;
            thread.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
            // The finally block restores the previous culture even when the action throws, so
            // later code on the thread keeps its culture.
            try { action(); }
            finally { thread.CurrentCulture = old; }
        }

        /// <summary>
        /// Type and every public property of an event, to compare events field by field.
        /// </summary>
        public static string Describe(MidiEvent e)
        {
            // Sorting the properties by name gives the same order for both sides of a comparison.
            // Byte arrays are joined element by element because Convert.ToString on an array gives
            // only its type name.
            var parts = e.GetType().GetProperties().OrderBy(p => p.Name).Select(p =>
            {
                object v = p.GetValue(e, null);
                return p.Name + "=" + (v is byte[] ? string.Join(",", (byte[])v) : Convert.ToString(v));
            });
            return e.GetType().FullName + " " + string.Join(" ", parts);
        }

        public static List<string> Describe(MidiSequence ms)
        {
            var r = new List<string>();
            foreach (MidiTrack t in ms.GetTracks())
            {
                // Each track adds its own line with the RequireEndOfTrack flag, so differences in
                // that flag or in track boundaries also show.
                r.Add("Track RequireEndOfTrack=" + t.RequireEndOfTrack);
                foreach (MidiEvent e in t.Events)
                    r.Add(Describe(e));
            }
            return r;
        }

        /// <summary>
        /// The notes of a sequence as NoteEvent intervals in ticks, NoteOn to NoteOff.
        /// </summary>
        public static EventIntervalList Notes(MidiSequence ms)
        {
            EventIntervalList r = new EventIntervalList();
            foreach (MidiTrack t in ms.GetTracks())
            {
                // Absolute time starts again at 0 for each track.
                long time = 0;
                var open = new Dictionary<int, Interval<MidiEvent, double>>();
                foreach (MidiEvent e in t.Events)
                {
                    time += e.DeltaTime;
                    // A NoteOn with velocity 0 falls through to the else branch, where it is
                    // treated as a note-off. A second NoteOn on the same note before its off
                    // replaces the open interval.
                    if (e is NoteOn && ((NoteOn)e).Velocity > 0)
                        open[((NoteOn)e).Note] = new Interval<MidiEvent, double>(time, time, e);
                    else if (e is NoteOff || e is NoteOn)
                    {
                        // A note-off with no matching earlier NoteOn on that note throws
                        // KeyNotFoundException.
                        var begin = open[((NoteVoiceMidiEvent)e).Note];
                        // Velocity is scaled to the range 0–1: for example, 90 / 127.0 is about
                        // 0.709.
                        var ne = new NoteEvent(((NoteVoiceMidiEvent)e).Note, ((NoteOn)begin.Data).Velocity / 127.0)
                        {
                            BeginEventInterval = begin,
                            FinishEventInterval = new Interval<MidiEvent, double>(time, time, e)
                        };
                        r.AddInterval(new Interval<NoteEvent, double>(begin.Start, time, ne));
                    }
                }
            }
            return r;
        }
    }
}
