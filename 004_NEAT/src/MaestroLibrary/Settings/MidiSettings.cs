/*
 * Holds the timing parameters for generated MIDI and converts them to and from XML in two forms.
 * WriteXml and ReadXml use a MidiSettings element with capitalized attribute names. GetXML and
 * FromXML instead put camel-case attributes onto an element the caller supplies. Clone copies all
 * four values into a new instance.
 */
using System;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace MaestroLibrary.Settings
{
    public class MidiSettings : IXmlSerializable
    {
        private uint numberOfMeasures = 4;

        private uint beatsPerMeasure = 4;

        private uint beatsPerMinute = 100;

        /// <summary>
        /// Has no public setter. Only Clone, ReadXml and FromXML change it, and they do so through
        /// the field.
        /// </summary>
        private uint ticksPerBeat = 2;

        public uint NumberOfMeasures
        {
            get { return this.numberOfMeasures; }
            set { this.numberOfMeasures = value; }
        }
        public uint BeatsPerMeasure
        {
            get { return this.beatsPerMeasure; }
            set { this.beatsPerMeasure = value; }
        }
        public uint BeatsPerMinute
        {
            get { return this.beatsPerMinute; }
            set { this.beatsPerMinute = value; }
        }
        public uint TicksPerBeat
        {
            get { return this.ticksPerBeat; }
        }

        public MidiSettings Clone()
        {
            var returnedSettings = new MidiSettings()
            {
                NumberOfMeasures = this.numberOfMeasures,
                BeatsPerMeasure = this.beatsPerMeasure,
                BeatsPerMinute = this.beatsPerMinute,
                ticksPerBeat = this.ticksPerBeat
            };
            return returnedSettings;
        }

        public static MidiSettings defaultMidiSettings()
        {
            MidiSettings returnedSettings = new MidiSettings();
            return returnedSettings;
        }

        public XmlSchema GetSchema() { return null; }

        public void WriteXml(XmlWriter writer)
        {
            writer.WriteStartElement("MidiSettings");
            writer.WriteAttributeString("NumberOfMeasures", this.numberOfMeasures.ToString());
            writer.WriteAttributeString("BeatsPerMeasure", this.beatsPerMeasure.ToString());
            writer.WriteAttributeString("BeatsPerMinute", this.beatsPerMinute.ToString());
            writer.WriteAttributeString("TicksPerBeat", this.ticksPerBeat.ToString());

            writer.WriteEndElement();
        }

        /// <summary>
        /// Adds attributes to the given element rather than creating one, so the element must not
        /// already carry these names; XElement rejects a duplicate attribute.
        /// </summary>
        public void GetXML(XElement configElement)
        {
            configElement.Add(new XAttribute("numberOfMeasures", numberOfMeasures));
            configElement.Add(new XAttribute("beatsPerMeasure", beatsPerMeasure));
            configElement.Add(new XAttribute("beatsPerMinute", beatsPerMinute));
            configElement.Add(new XAttribute("ticksPerBeat", ticksPerBeat));
        }

        /// <summary>
        /// Expects the reader on the MidiSettings element and reads the four attributes that
        /// WriteXml writes. The reader is left on the TicksPerBeat attribute, and the caller's next
        /// Read moves on from there.
        /// </summary>
        public void ReadXml(System.Xml.XmlReader reader)
        {

            reader.MoveToAttribute("NumberOfMeasures");
            this.numberOfMeasures = (uint)reader.ReadContentAsInt();

            reader.MoveToAttribute("BeatsPerMeasure");
            this.beatsPerMeasure = (uint)reader.ReadContentAsInt();

            reader.MoveToAttribute("BeatsPerMinute");
            this.beatsPerMinute = (uint)reader.ReadContentAsInt();

            reader.MoveToAttribute("TicksPerBeat");
            this.ticksPerBeat = (uint)reader.ReadContentAsInt();

        }

        /// <summary>
        /// Reads the camel-case attributes written by GetXML. A missing attribute makes Attribute
        /// return null so the .Value access throws, and a non-numeric or negative value makes
        /// uint.Parse throw.
        /// </summary>
        public static MidiSettings FromXML(XElement configElement)
        {

            var returnedSettings = new MidiSettings()
            {
                NumberOfMeasures = uint.Parse(configElement.Attribute("numberOfMeasures").Value),
                BeatsPerMeasure = uint.Parse(configElement.Attribute("beatsPerMeasure").Value),
                BeatsPerMinute = uint.Parse(configElement.Attribute("beatsPerMinute").Value),
                ticksPerBeat = uint.Parse(configElement.Attribute("ticksPerBeat").Value)
            };

            return returnedSettings;
        }
    }
}
