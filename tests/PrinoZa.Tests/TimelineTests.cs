/*
 * Checks interval structures built from the test song. It covers the note range and sampling of
 * EventIntervalList, clipping in TimelessIntervalTree, and tempo lookup, shortening and the XML
 * round trip of TempoIntervalTree under a decimal-comma culture. It also checks that NonVoice note
 * events stay out of the note range. Tempos builds the tempo tree from the Tempo events of track
 * 0, ending each interval at the next tempo's tick and the last one at the song length.
 */
using System.IO;
using System.Linq;
using System.Xml;
using IntervalTreeLib;
using PrinoZa.IntervalTrees;
using PrinoZa;
using Toub.Sound.Midi;
using Xunit;

namespace PrinoZa.Tests
{
    public class TimelineTests
    {
        /// <summary>
        /// The song's tempo map in ticks: each Tempo event lasts until the next one.
        /// </summary>
        static TempoIntervalTree Tempos(MidiSequence ms, double songLength)
        {
            var tree = new TempoIntervalTree { MidiDivision = ms.Division, SongLength = songLength };
            long time = 0;
            Tempo last = null;
            long lastTime = 0;
            // Only track 0 is scanned, which is where TestSong puts its Tempo events.
            foreach (MidiEvent e in ms.GetTracks()[0].Events)
            {
                time += e.DeltaTime;
                if (!(e is Tempo)) continue;
                // For the test song this adds 0–960 at 500000, and the final line adds 960–1920.5
                // at 250000.
                if (last != null) tree.AddInterval(new DoubleInterval(lastTime, time, last.Value));
                last = (Tempo)e;
                lastTime = time;
            }
            // A track with no Tempo event leaves last null, and this line then throws.
            tree.AddInterval(new DoubleInterval(lastTime, songLength, last.Value));
            return tree;
        }

        [Fact]
        public void NotesOfTheFileGiveRangeAndSamples()
        {
            EventIntervalList notes = TestSong.Notes(MidiSequence.Import(TestSong.Write()));

            Assert.Equal(55, notes.MinNote);
            Assert.Equal(67, notes.MaxNote);
            Assert.Equal(12, notes.ListRange);
            // Four slots of 480 ticks are sampled at 0, 480, 960 and 1440. Where one note ends and
            // the next begins at the same boundary, the expected value is the note that begins.
            Assert.Equal(new double[] { 60, 67, 55, 55 }, notes.ToDouble(0, 1920, 4, -1));
            // Six slots starting at -480: -480 has no note, and 1920 is where note 55 ends, so
            // both give the fill value -1.
            Assert.Equal(new double[] { -1, 60, 67, 55, 55, -1 }, notes.ToDouble(-480, 2400, 6, -1));
            // The slot from 1440 to 1920 is the only one in which no note begins, and it is the
            // one expected at 0.5.
            Assert.Equal(new double[] { 1, 1, 1, 0.5 }, notes.ToSpikedDouble(0, 1920, 4));

            var tree = new TimelessIntervalTree();
            notes.Intervals.ForEach(tree.AddInterval);
            // The window clips intervals without moving them: note 60 becomes 240–480, note 55
            // becomes 960–1200, and note 67 stays 480–960.
            var cut = tree.GetIntervalsShortened(240, 1200).OrderBy(x => x.Start).Select(x => new[] { x.Start, x.End, x.Data.Note });
            Assert.Equal(new[] { new double[] { 240, 480, 60 }, new double[] { 480, 960, 67 }, new double[] { 960, 1200, 55 } }, cut);
        }

        [Fact]
        public void TempoMapAnswersLookupsAndSurvivesXml()
        {
            TempoIntervalTree tempos = Tempos(MidiSequence.Import(TestSong.Write()), 1920.5);

            // Tick 100 falls in the first tempo interval, and tick 1000 falls after the change at
            // tick 960.
            Assert.Equal(500000, tempos.Get(100, StubMode.Est)[0]);
            Assert.Equal(250000, tempos.Get(1000, StubMode.Est)[0]);

            // Shortening keeps the window and moves it to start at 0: 480–960 at 500000 becomes
            // 0–480, and 960–1440 at 250000 becomes 480–960.
            TempoIntervalTree shortened = tempos.ShortenedTempoTree(480, 1440);
            Assert.Equal(new[] { new double[] { 0, 480, 500000 }, new double[] { 480, 960, 250000 } },
                shortened.Intervals.OrderBy(x => x.Start).Select(x => new[] { x.Start, x.End, x.Data }));
            Assert.Equal(480, shortened.MidiDivision);

            var text = new StringWriter();
            TestSong.InCommaCulture(() =>
            {
                using (XmlWriter writer = XmlWriter.Create(text))
                {
                    writer.WriteStartElement("TempoMap");
                    tempos.WriteXml(writer);
                    writer.WriteEndElement();
                }
            });
            // back starts with its defaults, so MidiDivision and SongLength can only come from the
            // XML. The fractional 1920.5 shows that the number survives being written under the
            // comma culture.
            var back = new TempoIntervalTree();
            using (XmlReader reader = XmlReader.Create(new StringReader(text.ToString())))
            {
                reader.MoveToContent();
                back.ReadXml(reader);
            }
            Assert.Equal(480, back.MidiDivision);
            Assert.Equal(1920.5, back.SongLength);
            Assert.Equal(tempos.Intervals.Select(x => new[] { x.Start, x.End, x.Data }), back.Intervals.Select(x => new[] { x.Start, x.End, x.Data }));
        }

        [Fact]
        public void NonVoiceEventsDoNotCountAsNotes()
        {
            EventIntervalList notes = TestSong.Notes(MidiSequence.Import(TestSong.Write()));
            // The program change is given NonVoice type, and NoteEvent's default note number is
            // kept. MinNote stays at 55 only if NonVoice events are excluded from it.
            var program = new NoteEvent { NoteType = NoteType.NonVoice, BeginEventInterval = new Interval<MidiEvent, double>(0, 0, new ProgramChange(0, 2, 40)) };
            notes.AddInterval(new Interval<NoteEvent, double>(0, 0, program));

            Assert.Equal(55, notes.MinNote);
        }
    }
}
