/*
 * Holds the two silence-treatment choices for the base track and copies them to and from XML in
 * two ways. WriteXml and ReadXml, the IXmlSerializable pair, write a BaseTrackSettings element of
 * their own and read attributes from the element the reader sits on. GetXML and FromXML put the
 * same two attributes on an element the caller owns, and read them back from it. Both paths store
 * each enum under the same attribute names, by its member name.
 */
using System;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Schema;
using System.Xml.Serialization;
using NEAT.Enums;

namespace MaestroLibrary.Settings
{
    /// <summary>
    /// How silences in the base (input) track are handed to the networks: SilenceType for pitch,
    /// RhythmSilenceType for rhythm. Defaults are asZero and noSpike.
    /// </summary>
    public class BaseTrackSettings : IXmlSerializable
    {
        private PitchSilenceTreatment silenceType = PitchSilenceTreatment.asZero;

        private RhythmSilenceTreatment rhythmSilenceType = RhythmSilenceTreatment.noSpike;

        public PitchSilenceTreatment SilenceType
        {
            get { return this.silenceType; }
            set { this.silenceType = value; }
        }
        public RhythmSilenceTreatment RhythmSilenceType
        {
            get { return this.rhythmSilenceType; }
            set { this.rhythmSilenceType = value; }
        }

        /// <summary>
        /// Returns a new instance on each call, so a caller can change it without affecting any
        /// other default.
        /// </summary>
        public static BaseTrackSettings DefaultBaseTracKSettings()
        {
            return new BaseTrackSettings();
        }

        public BaseTrackSettings Clone()
        {
            return new BaseTrackSettings()
            {
                SilenceType = this.silenceType,
                RhythmSilenceType = this.rhythmSilenceType
            };
        }

        public XmlSchema GetSchema() { return null; }

        public void WriteXml(XmlWriter writer)
        {
            writer.WriteStartElement("BaseTrackSettings");
            // ToString writes the enum member's name, such as asZero, which ReadXml and FromXML
            // turn back into the value with Enum.Parse.
            writer.WriteAttributeString("SilenceType", this.silenceType.ToString());
            writer.WriteAttributeString("RhythmSilenceType", this.rhythmSilenceType.ToString());
            writer.WriteEndElement();
        }

        public void GetXML(XElement configElement)
        {
            // XAttribute stores the enum by its ToString name, the same text that WriteXml writes.
            configElement.Add(new XAttribute("SilenceType", silenceType));
            configElement.Add(new XAttribute("RhythmSilenceType", rhythmSilenceType));
        }

        /// <summary>
        /// Expects the reader on the BaseTrackSettings element; names are parsed back with
        /// Enum.Parse.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            reader.MoveToAttribute("SilenceType");
            // Enum.Parse throws ArgumentException when the text is neither a member name nor a
            // number of the enum.
            this.silenceType = (PitchSilenceTreatment)Enum.Parse(typeof(PitchSilenceTreatment), reader.ReadContentAsString());

            reader.MoveToAttribute("RhythmSilenceType");
            this.rhythmSilenceType = (RhythmSilenceTreatment)Enum.Parse(typeof(RhythmSilenceTreatment), reader.ReadContentAsString());
        }

        /// <summary>
        /// Starts from the defaults, so a missing attribute keeps its default value.
        /// </summary>
        public static BaseTrackSettings FromXML(XElement configElement)
        {
            BaseTrackSettings bts = BaseTrackSettings.DefaultBaseTracKSettings();

            XAttribute silence, rhythmSilence;
            // The assignment inside the test fetches the attribute and checks it for null in one
            // step; the parsed value then replaces the default.
            if ((silence = configElement.Attribute("SilenceType")) != null)
                bts.SilenceType = (PitchSilenceTreatment)Enum.Parse(typeof(PitchSilenceTreatment), silence.Value);

            if ((rhythmSilence = configElement.Attribute("RhythmSilenceType")) != null)
                bts.RhythmSilenceType = (RhythmSilenceTreatment)Enum.Parse(typeof(RhythmSilenceTreatment), rhythmSilence.Value);

            return bts;
        }
    }
}
