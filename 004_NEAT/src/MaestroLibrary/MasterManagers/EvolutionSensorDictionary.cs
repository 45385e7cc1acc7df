/*
 * Maps integer keys to LibraryObject sensor lists and round-trips the map through XML. WriteXml
 * emits one SensorList element per entry, carrying the dictionary key and the list's UniqueKey,
 * followed by the list's own XML. ReadXml ignores that nested XML. It fetches each list from
 * MaestroManager.SharedDataManager by the stored key, so reading depends on that manager already
 * holding the collections.
 */
using System.Xml.Serialization;
using System.Xml.Schema;
using System.Xml;

using PrinoZa;
using MaestroLibrary.Sequencing;
using System.Collections.Generic;


namespace MaestroLibrary.MasterManagers
{
    public class EvolutionSensorDictionary : Dictionary<int, LibraryObject>, IXmlSerializable
    {
        #region XmlWriter
        
        public System.Xml.Schema.XmlSchema GetSchema()
        {
            return null;
        }

        public void WriteXml(XmlWriter writer)
        {
            writer.WriteStartElement("EvolutionSensorDictionary");
            foreach (KeyValuePair<int,LibraryObject> pair in this)
            {
                writer.WriteStartElement("SensorList");
                writer.WriteAttributeString("DictKey", pair.Key.ToString());
                writer.WriteAttributeString("SensorListKey", pair.Value.UniqueKey.ToString());
                pair.Value.WriteXml(writer);
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
        }

        public void ReadXml(XmlReader reader)
        {
            // These two locals carry the values read at a SensorList start tag until its end tag.
            LibraryObject sensorList = null;
            int dictKey = -1;
            while (reader.Read())
            {
                if (reader.IsStartElement())
                {
                    int sensorKey;
                    switch (reader.Name)
                    {
                        case "SensorList":
                            reader.MoveToAttribute("DictKey");
                            dictKey = reader.ReadContentAsInt();
                            reader.MoveToAttribute("SensorListKey");
                            sensorKey = reader.ReadContentAsInt();
                            sensorList = MaestroManager.SharedDataManager.getLibraryCollection(sensorKey);
                            break;
                        // Nested LibraryObject content is skipped; the list comes from the shared
                        // manager instead.
                        case "LibraryObject":
                            break;
                    }
                }
                // The entry is added only at the closing tag. A repeated DictKey makes
                // Dictionary.Add throw.
                if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "SensorList")
                {
                    this.Add(dictKey, sensorList);
                }
                // Returning here leaves the reader on this dictionary's closing tag.
                if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "EvolutionSensorDictionary")
                    return;
            }
        }

        #endregion
    }
}
