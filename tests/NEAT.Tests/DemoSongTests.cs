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
        [Fact]
        public void DemoSongsConvertToOneMelodyTrack()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!Directory.Exists(Path.Combine(dir, "003_NEATVisuals")))
                dir = Path.GetDirectoryName(dir);
            string[] songs = Directory.GetFiles(Path.Combine(dir, "003_NEATVisuals", "Songs"), "*.mid");
            Assert.Equal(3, songs.Length);
            foreach (string song in songs) {
                MidiSequence ms = DecomposedMidiSequence.attemptAbsoluteConversion(MidiSequence.Import(song));
                Assert.Single(ms.GetTracks());
                Assert.True(ms.GetTracks()[0].Events.OfType<NoteOn>().Count(n => n.Velocity > 0) > 30);
            }
        }
    }
}
