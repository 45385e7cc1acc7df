/*
 * Checks that a library of partial objects, written to XML under a decimal-comma culture, reads
 * back with its key, volume and pieces intact. Two libraries are written one after the other
 * inside one wrapper element, with an After element at the end, and they are read back in the same
 * order. This also shows that each ReadXml stops at its own library's end and leaves the rest of
 * the stream readable.
 */
using System.IO;
using System.Linq;
using System.Xml;
using PrinoZa.Sequencing;
using Xunit;

namespace PrinoZa.Tests
{
    /// <summary>
    /// LComponent registers its DependencyProperty with UIPropertyMetadata (PresentationCore),
    /// which Mono lacks, so no component can be made here: these tests cover the pieces around it.
    /// </summary>
    public class ArrangementTests
    {
        [Fact]
        public void LibraryOfPiecesSurvivesXml()
        {
            var library = new BaseLibraryObject();
            library.Add(new LPartialObject { ComponentDataType = DataType.Midi, DataTypeIdentifier = "song", PartialOffset = 250.5 });
            // PartialOffset is left at its default here, and the expected string at the end of the
            // test shows it as 0.
            library.Add(new LPartialObject { ComponentDataType = DataType.Genetic, DataTypeIdentifier = "MKey:1 EKey:2" });
            library.UniqueKey = 7;
            library.LibraryVolume = 0.5;

            var text = new StringWriter();
            // Only the writing runs under de-DE. The culture is restored before reading, so any
            // number written with a decimal comma would break the equality checks below.
            TestSong.InCommaCulture(() =>
            {
                using (XmlWriter writer = XmlWriter.Create(text))
                {
                    writer.WriteStartElement("LibraryManager");
                    // An empty library with key 3 is written first, so reading must also cope with
                    // a library that holds no pieces.
                    new BaseLibraryObject { UniqueKey = 3 }.WriteXml(writer);
                    library.WriteXml(writer);
                    writer.WriteElementString("After", "x");
                    writer.WriteEndElement();
                }
            });

            var empty = new BaseLibraryObject();
            var back = new BaseLibraryObject();
            // back already holds one piece, but exactly two are expected at the end, so ReadXml
            // has to replace the existing contents rather than append to them.
            back.Add(new LPartialObject());
            using (XmlReader reader = XmlReader.Create(new StringReader(text.ToString())))
            {
                // Read as LibraryManager does: each library leaves the reader on its own end.
                reader.ReadToFollowing("LibraryObject");
                empty.ReadXml(reader);
                reader.ReadToFollowing("LibraryObject");
                back.ReadXml(reader);
                Assert.True(reader.ReadToFollowing("After"));
            }

            Assert.Equal(3, empty.UniqueKey);
            Assert.Empty(empty.Objects);

            Assert.Equal(7, back.UniqueKey);
            Assert.Equal(0.5, back.LibraryVolume);
            // The first piece keeps its offset of 250.5, and the second reads back with offset 0.
            Assert.Equal(new[] { "Midi song 250.5", "Genetic MKey:1 EKey:2 0" },
                back.Objects.Select(x => x.ComponentDataType + " " + x.DataTypeIdentifier + " " + x.PartialOffset));
        }
    }
}
