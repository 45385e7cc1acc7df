/*
 * Records one connection innovation as a value that cannot change after construction: the source
 * and target node IDs, the innovation ID it was given, and a weight. It can be copied, or written
 * as a single XML element with four attributes. ReadXml fills a blank instance from the attributes
 * of the element the reader is on, looking each one up by name, so attribute order in the file
 * does not matter.
 */
using System.Xml.Serialization;
using System.Xml.Schema;
using System.Xml;

namespace NEAT.Evolution
{
    public class ConnectionInnovation
    {
        private uint inNodeID;
        private uint outNodeID;
        private uint innovationID;
        private double weight;

        #region Public Getter Properties

        public uint InNodeID
        {
            get { return inNodeID; }
        }

        public uint OutNodeID
        {
            get { return outNodeID; }
        }

        public uint InnovationID
        {
            get { return innovationID; }
        }

        public double Weight
        {
            get { return weight; }
        }

        #endregion

        /// <summary>
        /// Leaves every field at zero so that ReadXml can fill the instance afterwards, which is
        /// how InnovationManager.ReadXml builds each entry.
        /// </summary>
        public ConnectionInnovation() { }

        public ConnectionInnovation(uint inNodeID, uint outNodeID, uint innovationID, double weight)
        {
            this.inNodeID = inNodeID;
            this.outNodeID = outNodeID;
            this.innovationID = innovationID;
            this.weight = weight;
        }

        public ConnectionInnovation Clone()
        {
            return new ConnectionInnovation(this.inNodeID, this.outNodeID, this.innovationID, this.weight);
        }


        #region IXmlSerializable Members

        public System.Xml.Schema.XmlSchema GetSchema()
        {
            return null;
        }

        public void WriteXml(XmlWriter writer)
        {
            writer.WriteStartElement("ConnectionInnovation");
            writer.WriteAttributeString("InnovationID", innovationID.ToString());
            writer.WriteAttributeString("InNodeID", inNodeID.ToString());
            writer.WriteAttributeString("OutNodeID", outNodeID.ToString());
            // XmlConvert writes the double in a culture-invariant form, which ReadContentAsDouble
            // can parse back the same way under any locale.
            writer.WriteAttributeString("Weight", XmlConvert.ToString(weight));
            writer.WriteEndElement();
        }

        public void ReadXml(XmlReader reader)
        {
            reader.MoveToAttribute("InnovationID");
            innovationID = (uint)reader.ReadContentAsInt();
            reader.MoveToAttribute("InNodeID");
            inNodeID = (uint)reader.ReadContentAsInt();
            reader.MoveToAttribute("OutNodeID");
            outNodeID = (uint)reader.ReadContentAsInt();
            reader.MoveToAttribute("Weight");
            weight = reader.ReadContentAsDouble();
        }
        #endregion
    }
}
