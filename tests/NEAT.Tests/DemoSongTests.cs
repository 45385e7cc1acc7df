using System;
using System.IO;
using System.Linq;
using MaestroLibrary.MidiImport;
using Toub.Sound.Midi;
using Xunit;

namespace NEAT.Tests
{
    public class DemoSongTests
    {
        // The Quickstart screen starts an evolution on these files; MasterMidiTrack first turns
        // each into one absolute-time track, which needs a tempo and the melody's notes.
        [Theory]
        [InlineData("ScarboroughFair.mid", 35)]
        [InlineData("NancyWhiskey.mid", 36)]
        [InlineData("BadGirlsLament.mid", 41)]
        public void DemoSongConvertsToOneMelodyTrack(string song, int notes)
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!Directory.Exists(Path.Combine(dir, "003_NEATVisuals")))
                dir = Path.GetDirectoryName(dir);
            MidiSequence ms = DecomposedMidiSequence.attemptAbsoluteConversion(
                MidiSequence.Import(Path.Combine(dir, "003_NEATVisuals", "Songs", song)));
            Assert.Single(ms.GetTracks());
            Assert.Equal(notes, ms.GetTracks()[0].Events.OfType<NoteOn>().Count(n => n.Velocity > 0));
        }
    }
}
