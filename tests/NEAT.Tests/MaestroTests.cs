using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using IntervalTreeLib;
using MaestroLibrary.FunctionEvaluation;
using MaestroLibrary.MidiImport;
using MaestroLibrary.Settings;
using MaestroLibrary.TimelessData;
using MidiLibrary.Helpers;
using MidiLibrary.MusicalInfo;
using NEAT.Enums;
using PrinoZa;
using Toub.Sound.Midi;
using Xunit;

namespace NEAT.Tests
{
    public class MaestroTests
    {
        // Saves the sequence to a .mid file and imports it again.
        static MidiSequence ThroughFile(MidiSequence ms)
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".mid");
            ms.Save(path);
            try { return MidiSequence.Import(path); }
            finally { File.Delete(path); }
        }

        static MidiTrack Track(params MidiEvent[] events)
        {
            MidiTrack track = new MidiTrack();
            foreach (MidiEvent e in events)
                track.Events.Add(e);
            track.Events.Add(new EndOfTrack(0));
            return track;
        }

        // (absolute tick, event) for every event of a track.
        static List<KeyValuePair<long, MidiEvent>> Absolute(MidiTrack track)
        {
            long time = 0;
            List<KeyValuePair<long, MidiEvent>> list = new List<KeyValuePair<long, MidiEvent>>();
            foreach (MidiEvent e in track.Events)
            {
                time += e.DeltaTime;
                list.Add(new KeyValuePair<long, MidiEvent>(time, e));
            }
            return list;
        }

        // A shipped demo song (the Quickstart screen starts on it) is imported as
        // MasterMidiTrack does it, its key detected, and the key handed to the output settings
        // as masterTrackChanged does.
        [Fact]
        public void ImportedMelodyKeyBecomesTheOutputKey()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!Directory.Exists(Path.Combine(dir, "003_NEATVisuals")))
                dir = Path.GetDirectoryName(dir);
            MidiSequence imported = DecomposedMidiSequence.attemptAbsoluteConversion(
                MidiSequence.Import(Path.Combine(dir, "003_NEATVisuals", "Songs", "BadGirlsLament.mid")));
            Assert.Single(imported.GetTracks());
            string key = new KeyDetection(imported).KeyDetected;

            Assert.Equal("G Major", key);
            // A melody of six pitch classes, D E F# G A C#, fits D major alone.
            MidiSequence simple = new MidiSequence(1, 96);
            simple.AddTrack(Track(new byte[] { 62, 64, 66, 67, 69, 73 }
                .SelectMany(n => new MidiEvent[] { new NoteOn(0, 0, n, 100), new NoteOff(96, 0, n, 0) }).ToArray()));
            Assert.Equal("D Major", new KeyDetection(simple).KeyDetected);
            OutputTrackSettings ots = OutputTrackSettings.DefaultOutputSettings();
            ots.KeyConstraint = key;
            Assert.Equal(7, ots.TonicIndex);
            Assert.Equal(new[] { "G", "A", "B", "C", "D", "E", "F#" },
                Enumerable.Range(0, 7).Select(i => BinSettings.defaultBinSettings().noteForIndex(key, i)));
        }

        // Every name key detection can give is a key of MusicalKeys, with its tonic at the
        // detected index.
        [Fact]
        public void DetectedKeyNamesAreKnownKeys()
        {
            KeyDetection kd = new KeyDetection(new MidiSequence(1, 96));
            foreach (KeyDetection.SharpFlatPreference pref in new[] { KeyDetection.SharpFlatPreference.Flat, KeyDetection.SharpFlatPreference.Sharp })
            {
                kd.SFPreference = pref;
                for (int i = 0; i < 12; i++)
                    Assert.Equal(i, MusicalKeys.GetTonicIndex(kd.ReturnKeyName(i)));
            }
        }

        // A format 1 file, tempo map on track 0 (halving at beat 1) and notes on track 1,
        // flattened into one track at the first tempo. Wall-clock times must survive.
        [Fact]
        public void AbsoluteConversionKeepsTimesAcrossTempoChangeAndTracks()
        {
            MidiSequence ms = new MidiSequence(1, 384);
            ms.AddTrack(Track(new Tempo(0, 500000), new Tempo(384, 250000)));
            ms.AddTrack(Track(new NoteOn(0, 0, 60, 100), new NoteOff(384, 0, 60, 0),
                new NoteOn(384, 0, 62, 100), new NoteOff(384, 0, 62, 0)));
            MidiSequence imported = ThroughFile(ms);
            Assert.Equal(1152, MidiConstants.GetSongLength(imported));

            MidiSequence flat = DecomposedMidiSequence.attemptAbsoluteConversion(imported);

            Assert.Single(flat.GetTracks());
            var all = Absolute(flat.GetTracks()[0]);
            Assert.Equal(new long[] { 500000 }, all.Where(x => x.Value is Tempo).Select(x => (long)((Tempo)x.Value).Value));
            // After the change a beat lasts half as long: 384 ticks become 192 at the first tempo.
            Assert.Equal(new long[] { 0, 384, 576, 768 }, all.Where(x => x.Value is NoteVoiceMidiEvent).Select(x => x.Key));
            Assert.Equal(768, MidiConstants.GetSongLength(flat));

            // The two other flatteners, at division 496, where the 31-tick grid that they snap to
            // is a 64th note. The simple cleanse merges the tracks. Removing the tempo objects
            // keeps them apart, and the notes' track, which holds no tempo, still follows the
            // tempo map; in one track, a dropped tempo's own delta still counts.
            MidiSequence song = new MidiSequence(1, 496);
            song.AddTrack(Track(new Tempo(0, 500000), new Tempo(496, 250000)));
            song.AddTrack(Track(new NoteOn(0, 0, 60, 100), new NoteOff(496, 0, 60, 0),
                new NoteOn(496, 0, 62, 100), new NoteOff(496, 0, 62, 0)));
            MidiSequence oneTrack = new MidiSequence(0, 496);
            oneTrack.AddTrack(Track(new Tempo(0, 500000), new NoteOn(0, 0, 60, 100), new Tempo(496, 250000),
                new NoteOff(0, 0, 60, 0), new NoteOn(496, 0, 62, 100), new NoteOff(496, 0, 62, 0)));
            foreach (MidiTrack track in new[] { DecomposedMidiSequence.SimpleCleanseMidi(song).GetTracks()[0],
                DecomposedMidiSequence.RemoveTempoObjects(song).GetTracks()[1], DecomposedMidiSequence.RemoveTempoObjects(oneTrack).GetTracks()[0] })
                Assert.Equal(new long[] { 0, 496, 744, 992 }, Absolute(track).Where(x => x.Value is NoteVoiceMidiEvent).Select(x => x.Key));
            // A song without tempo plays at the MIDI default, so its ticks stay as they are.
            MidiSequence noTempo = new MidiSequence(0, 496);
            noTempo.AddTrack(Track(new NoteOn(0, 0, 60, 100), new NoteOff(496, 0, 60, 0)));
            foreach (MidiSequence flattened in new[] { DecomposedMidiSequence.attemptAbsoluteConversion(noTempo),
                DecomposedMidiSequence.SimpleCleanseMidi(noTempo), DecomposedMidiSequence.RemoveTempoObjects(noTempo) })
                Assert.Equal(new long[] { 0, 496 }, Absolute(flattened.GetTracks()[0]).Where(x => x.Value is NoteVoiceMidiEvent).Select(x => x.Key));
        }

        // The instrument an output picks by index must have a program (OutputTimelessData) and
        // a range (GenotypeActivator, OutputTimelessData) under the very same name.
        [Fact]
        public void EveryOfferedInstrumentHasProgramAndRange()
        {
            Assert.NotEmpty(GeneratorConfiguration.InstrumentNames);
            foreach (string name in GeneratorConfiguration.InstrumentNames)
            {
                Assert.InRange(GeneratorConfiguration.ProgramIndexFromInstrument(name), 0, 127);
                int[] range = GeneratorConfiguration.NoteRanges[name];
                Assert.Equal(24, range[1] - range[0]);
            }
            Assert.Equal(32, GeneratorConfiguration.ProgramIndexFromInstrument("Bass: Acoustic Bass "));
        }

        // Playback settings are saved and read back as MasterSettingsManager does it, and in
        // the attribute form of GetXML and FromXML.
        [Fact]
        public void PlaybackSettingsXmlRoundTrip()
        {
            PlaybackSettings ps = PlaybackSettings.DefaultPlaybackSettings();
            ps.midiSettings.NumberOfMeasures = 8;
            ps.midiSettings.BeatsPerMinute = 120;
            ps.baseTrackSettings.SilenceType = PitchSilenceTreatment.asTonic;
            ps.baseTrackSettings.RhythmSilenceType = RhythmSilenceTreatment.spikedRest;
            ps.outTrackSettings.KeyConstraint = "Eb Major";
            ps.outTrackSettings.VolumeThreshold = 0.5;
            ps.binSettings = new BinSettings(new List<double> { 0.25, 0.75 });
            // A new evolution's settings are a copy of the defaults, switch included.
            ps.outTrackSettings.AutodetectKey = false;
            Assert.False(ps.Clone().outTrackSettings.AutodetectKey);

            // A decimal-comma culture, as on a German desktop.
            CultureInfo culture = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            PlaybackSettings back = PlaybackSettings.DefaultPlaybackSettings(), fromAttributes;
            try
            {
                ReadBack("PlaybackSettings", ps.WriteXml, back.ReadXml);
                XElement config = new XElement("PlaybackSettings");
                ps.GetXML(config);
                fromAttributes = PlaybackSettings.FromXML(config);
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }

            foreach (PlaybackSettings read in new[] { back, fromAttributes })
            {
                Assert.Equal(8u, read.midiSettings.NumberOfMeasures);
                Assert.Equal(120u, read.midiSettings.BeatsPerMinute);
                Assert.Equal(PitchSilenceTreatment.asTonic, read.baseTrackSettings.SilenceType);
                Assert.Equal(RhythmSilenceTreatment.spikedRest, read.baseTrackSettings.RhythmSilenceType);
                Assert.Equal("Eb Major", read.outTrackSettings.KeyConstraint);
                Assert.Equal(3, read.outTrackSettings.TonicIndex);
                Assert.Equal(0.5, read.outTrackSettings.VolumeThreshold);
                Assert.Equal(new List<double> { 0.25, 0.75 }, read.binSettings.BinProportions);
            }
        }

        // SetupInitialNetwork asks an output for the nodes of a network by the
        // network's own type; a pitch output gives the pitch net its Note node and the rhythm net
        // its NewNote and OnOff nodes, a percussion output one PercVolume node.
        [Fact]
        public void OutputsGiveNodesToTheNetworkOfTheirType()
        {
            Func<string, GenotypeNetworkType, PitchNodePurpose[]> nodes = (type, net) =>
            {
                OutputTimelessData otd = new OutputTimelessData();
                ReadBack("OutputTimelessData", w =>
                {
                    w.WriteStartElement("OutputTimelessData");
                    foreach (string a in new[] { "UniqueKey", "SingleEvolutionKey", "MultiEvolutionKey" })
                        w.WriteAttributeString(a, "7");
                    w.WriteAttributeString("OutputType", type);
                    w.WriteAttributeString("DataIdentifier", "x");
                    w.WriteEndElement();
                }, otd.ReadXml);
                return otd.GetNodesForNetwork(net).Select(n => n.PitchNodePurpose).ToArray();
            };

            Assert.Equal(new[] { PitchNodePurpose.Note }, nodes("Pitch", GenotypeNetworkType.Pitch));
            Assert.Equal(new[] { PitchNodePurpose.NewNote, PitchNodePurpose.OnOff }, nodes("Pitch", GenotypeNetworkType.Rhythm));
            Assert.Equal(new[] { PitchNodePurpose.PercVolume }, nodes("Percussion", GenotypeNetworkType.Rhythm));
            Assert.Empty(nodes("Percussion", GenotypeNetworkType.Pitch));
        }

        static void ReadBack(string element, Action<XmlWriter> write, Action<XmlReader> read)
        {
            StringWriter sw = new StringWriter();
            using (XmlWriter w = XmlWriter.Create(sw))
            {
                w.WriteStartElement("Root");
                write(w);
                w.WriteEndElement();
            }
            using (XmlReader r = XmlReader.Create(new StringReader(sw.ToString())))
            {
                Assert.True(r.ReadToFollowing(element));
                read(r);
            }
        }

        // Conductor values reach the sensors unchanged, while MIDI pitch is folded
        // into [-1, 1] relative to the tonic.
        [Fact]
        public void ConductorValuesPassToSensorsUnchanged()
        {
            PlaybackSettings ps = PlaybackSettings.DefaultPlaybackSettings();
            Func<DataType, double, double> sensor = (dt, note) => GenotypeActivator.NoteData(5, GenotypeNetworkType.Pitch, ps, 2,
                new Interval<NoteEvent, double>(0, 10, new NoteEvent(note, 1) { DataType = dt }));

            Assert.Equal(2.7, sensor(DataType.Conductor, 2.7));
            // MIDI note 50 (D) with tonic D is step 0 of 24, the bottom of the range.
            Assert.Equal(-1.0, sensor(DataType.Midi, 50 / 127.0), 9);
        }
    }
}
