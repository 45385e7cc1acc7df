/*
 * Round-trips the test song through both XML forms of MidiToXML, the streaming XmlWriter/XmlReader
 * form and the XElement form. Each event is compared property by property through
 * TestSong.Describe. The streaming test wraps the sequence in a Save element followed by an After
 * element, to check where the reader stops. A third test feeds in an event whose type names no
 * known class and expects both readers to throw.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Linq;
using PrinoZa.Conversion;
using Toub.Sound.Midi;
using Xunit;

namespace PrinoZa.Tests
{
    public class MidiToXmlTests
    {
        [Fact]
        public void XmlWriterAndXmlReaderKeepEveryEvent()
        {
            string path = TestSong.Write();
            MidiSequence ms = MidiSequence.Import(path);

            var text = new StringWriter();
            using (XmlWriter writer = XmlWriter.Create(text))
            {
                writer.WriteStartElement("Save");
                // The Name attribute checked after reading is "song", the file name of this path
                // without its extension.
                MidiToXML.midiToXML(writer, ms, path);
                writer.WriteElementString("After", "x");
                writer.WriteEndElement();
            }

            MidiSequence back;
            using (XmlReader reader = XmlReader.Create(new StringReader(text.ToString())))
            {
                reader.ReadToFollowing("MidiSequence");
                Assert.Equal("song", reader.GetAttribute("Name"));
                back = MidiToXML.midiFromXML(reader);
                // The reader stops on the sequence's end, so what follows is still there.
                Assert.True(reader.ReadToFollowing("After"));
            }

            // The two tracks and the 480-tick division come from TestSong.Write.
            Assert.Equal(2, back.NumberOfTracks);
            Assert.Equal(480, back.Division);
            Assert.Equal(TestSong.Describe(ms), TestSong.Describe(back));
        }

        [Fact]
        public void XElementFormKeepsEveryEvent()
        {
            string path = TestSong.Write();
            MidiSequence ms = MidiSequence.Import(path);

            XElement written = MidiToXML.midiToXML(ms, path);
            // Parsing the output's text, rather than reusing the object, makes the round trip go
            // through serialized XML.
            MidiSequence back = MidiToXML.midiFromXML(XElement.Parse(written.ToString()));

            Assert.Equal("song", written.Attribute("Name").Value);
            Assert.Equal(1, back.Format);
            Assert.Equal(TestSong.Describe(ms), TestSong.Describe(back));
        }

        [Fact]
        public void UnknownEventTypeStopsBothReaders()
        {
            // In this input the Track element is nested inside a Tracks element. The reader input
            // below puts Track directly under MidiSequence.
            var element = XElement.Parse("<MidiSequence Format='1' Division='96'><Tracks><Track RequireEndOfTrack='True'>" +
                "<MidiEvent type='Toub.Sound.Midi.Bogus' DeltaTime='0' /></Track></Tracks></MidiSequence>");
            // xUnit's Assert.Throws passes only for exactly System.Exception, not for a subclass
            // of it.
            Assert.Throws<Exception>(() => MidiToXML.midiFromXML(element));

            using (XmlReader reader = XmlReader.Create(new StringReader("<MidiSequence Format='1' Division='96'><Track>" +
                "<MidiEvent type='Toub.Sound.Midi.Bogus' DeltaTime='0' /></Track></MidiSequence>")))
            {
                // MoveToContent leaves the reader on the MidiSequence start element, the same
                // position ReadToFollowing gives in the first test.
                reader.MoveToContent();
                Assert.Throws<Exception>(() => MidiToXML.midiFromXML(reader));
            }
        }
    }
}
