using System;
using System.Xml;
using System.Xml.Schema;
using NEAT.Enums;
using System.Xml.Serialization;

namespace NEAT.Evolution
{
    /// <summary>
    /// A node gene and its innovation ids
    /// </summary>
    public class NodeInnovation : IXmlSerializable
    {
        /// <summary>
        /// The id of the new node inserted between the two nodes
        /// </summary>
        private uint newNodeId;

        /// <summary>
        /// The input node id
        /// </summary>
        private uint inNodeID;

        /// <summary>
        /// The output node id
        /// </summary>
        private uint outNodeID;

        /// <summary>
        /// First connection id of the innovation
        /// </summary>
        private uint connection1ID;

        /// <summary>
        /// Second connection id of the innovation
        /// </summary>
        private uint connection2ID;

        /// <summary>
        /// The activation type of the node
        /// </summary>
        private NodeActivationType nodeActType;

        /// <summary>
        /// Gets the id of the new node inserted between the two nodes
        /// </summary>
        public uint NewNodeID { get { return newNodeId; } }

        /// <summary>
        /// Gets the input node id
        /// </summary>
        public uint InNodeID { get { return inNodeID; } }

        /// <summary>
        /// Gets the output node id
        /// </summary>
        public uint OutNodeID { get { return outNodeID; } }

        /// <summary>
        /// Gets the first connection id of the innovation
        /// </summary>
        public uint Connection1ID { get { return connection1ID; } }

        /// <summary>
        /// Gets the second connection id of the innovation
        /// </summary>
        public uint Connection2ID { get { return connection2ID; } }

        /// <summary>
        /// Gets the activation type of the node
        /// </summary>
        public NodeActivationType NodeActType { get { return nodeActType; } }

        /// <summary>
        /// Parameterless constructor for XML serialization, which fills the fields through ReadXml.
        /// </summary>
        public NodeInnovation(){
        }

        /// <summary>
        /// Parameter order is in node, out node, new node, then the two connection ids, unlike the
        /// field order in WriteXml; callers must keep to this order.
        /// </summary>
        public NodeInnovation(uint inNodeID, uint outNodeID, uint newNodeId,uint con1ID, uint con2ID, NodeActivationType nodeActType)
        {
            this.newNodeId = newNodeId;
            this.inNodeID = inNodeID;
            this.outNodeID = outNodeID;
            this.connection1ID = con1ID;
            this.connection2ID = con2ID;
            this.nodeActType = nodeActType;
        }
        public NodeInnovation Clone()
        {
            return new NodeInnovation(inNodeID, outNodeID, newNodeId, connection1ID, connection2ID, nodeActType);
        }

        // ========= 
        // XML Stuff
        public XmlSchema GetSchema() { return null; }

        /// <summary>
        /// The activation type is saved by its enum name, so renaming an enum member breaks reading
        /// older files.
        /// </summary>
        public void WriteXml(XmlWriter writer)
        {
            writer.WriteStartElement("NodeInnovation");

            writer.WriteAttributeString("NewNodeId", newNodeId.ToString());
            writer.WriteAttributeString("InNodeID", inNodeID.ToString());
            writer.WriteAttributeString("OutNodeID", outNodeID.ToString());
            writer.WriteAttributeString("Connection1ID", connection1ID.ToString());
            writer.WriteAttributeString("Connection2ID", connection2ID.ToString());
            writer.WriteAttributeString("NodeActType",nodeActType.ToString());

            writer.WriteEndElement();
            
        }

        /// <summary>
        /// Expects the reader on a NodeInnovation element; ids go through ReadContentAsInt, so
        /// values above int.MaxValue written by WriteXml cannot be read back.
        /// </summary>
        public void ReadXml(System.Xml.XmlReader reader)
        {
            reader.MoveToAttribute("NewNodeId");
            this.newNodeId = (uint)reader.ReadContentAsInt();

            reader.MoveToAttribute("InNodeID");
            this.inNodeID = (uint)reader.ReadContentAsInt();

            reader.MoveToAttribute("OutNodeID");
            this.outNodeID = (uint)reader.ReadContentAsInt();

            reader.MoveToAttribute("Connection1ID");
            this.connection1ID = (uint)reader.ReadContentAsInt();

            reader.MoveToAttribute("Connection2ID");
            this.connection2ID = (uint)reader.ReadContentAsInt();
            
            reader.MoveToAttribute("NodeActType");
            // Enum.Parse throws if the stored name is not a member of NodeActivationType.
            this.nodeActType =(NodeActivationType)Enum.Parse(typeof(NodeActivationType), reader.ReadContentAsString());

        }
    }
}
