/*
 * Converts every event of the test song into FluidSynth sequencer events and checks which kinds
 * come out. The native fields of those events are read through libfluidsynth's own getters. Native
 * takes the private handle of each managed event by reflection and passes it to the
 * fluid_event_get_* imports.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using FluidSynth.Event;
using PrinoZa.Conversion;
using Toub.Sound.Midi;
using Xunit;

namespace PrinoZa.Tests
{
    public class MidiToFluidSynthTests
    {
        [DllImport("fluidsynth")]
        static extern int fluid_event_get_channel(IntPtr evt);
        [DllImport("fluidsynth")]
        static extern int fluid_event_get_pitch(IntPtr evt);
        [DllImport("fluidsynth")]
        static extern short fluid_event_get_key(IntPtr evt);

        /// <summary>
        /// Reads the non-public instance field named self. If that field were renamed, GetField
        /// would return null and this line would throw.
        /// </summary>
        static IntPtr Native(SequencerEvent e)
        {
            return (IntPtr)typeof(SequencerEvent).GetField("self", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(e);
        }

        [Fact]
        public void EveryEventOfTheFileConverts()
        {
            MidiSequence ms = MidiSequence.Import(TestSong.Write());
            // Every channel event in the test song uses channel 2, and this map sends it to
            // channel 20, which the assertion after the loop checks.
            var channels = new Dictionary<int, int> { { 2, 20 } };
            var converted = new List<SequencerEvent>();
            foreach (MidiTrack t in ms.GetTracks())
                foreach (MidiEvent e in t.Events)
                {
                    int note;
                    SequencerEvent se = MidiToFluidSynth.midiEventToPlayEvent(0, e, channels, out note);
                    // The out value carries the note number for a NoteOn and -1 for every other
                    // kind of event, whether or not an event is produced.
                    Assert.Equal(e is NoteOn ? ((NoteOn)e).Note : -1, note);
                    if (se != null)
                        converted.Add(se);
                }

            // Meta, sysex, aftertouch and channel pressure give no event; the rest go to the
            // mapped channel.
            Assert.Equal(new[] { "ProgramChangeEvent", "ControlChangeEvent", "NoteOnEvent", "PitchBendEvent", "NoteOffEvent",
                "NoteOnEvent", "NoteOffEvent", "NoteOnEvent", "NoteOffEvent" }, converted.Select(x => x.GetType().Name));
            Assert.All(converted, x => Assert.Equal(20, fluid_event_get_channel(Native(x))));
            // Index 2 is the first NoteOn, which is note 60 at tick 0 in the song.
            Assert.Equal(60, fluid_event_get_key(Native(converted[2])));
            // Upper bits 0x40 and lower bits 0x01 make the 14-bit bend 0x2001.
            Assert.Equal(0x2001, fluid_event_get_pitch(Native(converted[3])));
        }
    }
}
