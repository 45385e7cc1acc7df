/*
 * Keeps the history of connection and node innovations found during evolution. A structural change
 * seen before can be looked up by its node and connection IDs and reuse its innovation ID instead
 * of taking a new one. Callers draw fresh IDs from NextInnovation and register them with
 * AddConnectionInnovation or AddNodeInnovation. Both add methods refuse an ID already held in the
 * shared ID record. Lookups scan the lists in order and return null when nothing matches, and the
 * whole state can be deep-copied or written to and read from XML.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using System.Xml;
using NEAT.Enums;
using NEAT.MasterManagers;

namespace NEAT.Evolution
{
    //Stores each connection and node innovation created during evolution and ensures connections/nodes are assigned the same innovation ID's.
    public class InnovationManager : IXmlSerializable
    {
        private List<ConnectionInnovation> _connectionInnovationList;
        private List<NodeInnovation> _nodeInnovationList;
        /// <summary>
        /// Last innovation ID handed out; it starts at 1 in the constructor and only NextInnovation
        /// and SetInnovationId change it.
        /// </summary>
        private uint _innovationNumber;
        /// <summary>
        /// Maps each innovation ID to its innovation object, connection or node, so both kinds draw
        /// from one ID space, and the add methods check this map for duplicates.
        /// </summary>
        public Dictionary<uint, object> _innovationRecord = new Dictionary<uint, object>();
        
        //The intNnovation list must be public so that the UI can read innovation numbers when rendering arcs.
        #region Public Getter Properties
        public System.Collections.ObjectModel.ReadOnlyCollection<ConnectionInnovation> ConnectionInnovationList
        {
            get { return _connectionInnovationList.AsReadOnly(); }
        }

        public System.Collections.ObjectModel.ReadOnlyCollection<NodeInnovation> NodeInnovationList
        {
            get { return _nodeInnovationList.AsReadOnly(); }
        }

        public uint InnovationNumber
        {
            get { return _innovationNumber; }
        }
        #endregion
        public void AddConnectionInnovation(uint innovationId, uint inNodeId, uint outNodeId, double weight)
        {
            // A recorded ID throws before anything is added, so the list and the record never get
            // out of step on a duplicate.
            if (_innovationRecord.ContainsKey(innovationId))
            {
                throw new ApplicationException("innovation ID already in use.");
            }

            ConnectionInnovation connectionInnovation = new ConnectionInnovation(inNodeId, outNodeId, innovationId, weight);
            _connectionInnovationList.Add(connectionInnovation);
            _innovationRecord.Add(innovationId, connectionInnovation);
        }

        public ConnectionInnovation GetConnectionInnovation(uint inNodeId, uint outNodeId)
        {
            // Returns the first connection whose endpoints both match, or null when none does;
            // direction matters, so a query for (2,5) does not match a stored (5,2).
            return _connectionInnovationList.Where(connection =>
                (connection.InNodeID == inNodeId) && (connection.OutNodeID == outNodeId)).FirstOrDefault();
        }

        public NodeInnovation GetNodeInnovation(uint inNodeId, uint outNodeId, uint srcConnectionId, uint destConnectionId)
        {
            // Matches only when all four IDs agree with a stored node innovation, returning the
            // first such entry or null.
            return _nodeInnovationList.Where(node =>
                (node.InNodeID == inNodeId) && (node.OutNodeID == outNodeId) && (node.Connection1ID == srcConnectionId) && (node.Connection2ID == destConnectionId)).FirstOrDefault();
        }

        public void AddNodeInnovation(uint innovationId, uint inNodeId, uint outNodeId, uint srcConnectionId, uint destConnectionId, NodeActivationType activationType)
        {
            if (_innovationRecord.ContainsKey(innovationId))
                throw new ApplicationException("This is a duplicate innovation for node!");

            NodeInnovation nodeInnov = new NodeInnovation(inNodeId, outNodeId, innovationId, srcConnectionId, destConnectionId, activationType);
            _nodeInnovationList.Add(nodeInnov);
            _innovationRecord.Add(innovationId, nodeInnov);
        }

        /// <summary>
        /// Pre-increments, so a fresh manager whose counter is 1 returns 2, then 3, and the
        /// returned value is also what InnovationNumber reports.
        /// </summary>
        public uint NextInnovation()
        {
            return ++_innovationNumber;
        }

        /// <summary>
        /// Overwrites the counter with no check, so the next NextInnovation returns innovationId +
        /// 1; if that ID is already recorded, the add that uses it throws the duplicate exception.
        /// </summary>
        public void SetInnovationId(uint innovationId)
        {
            _innovationNumber = innovationId;
        }

        public InnovationManager()
        {
            _innovationNumber = 1;
            _connectionInnovationList = new List<ConnectionInnovation>();
            _nodeInnovationList = new List<NodeInnovation>();
        }

        /// <summary>
        /// Copies the counter and clones every node and connection innovation into fresh lists, so
        /// changes to the copy leave this manager's lists untouched.
        /// </summary>
        public InnovationManager Clone()
        {
            InnovationManager im = new InnovationManager();
            im._innovationNumber = this._innovationNumber;

            im._nodeInnovationList = new List<NodeInnovation>();
            im._connectionInnovationList = new List<ConnectionInnovation>();
            foreach (NodeInnovation item in this._nodeInnovationList)
                im._nodeInnovationList.Add(item.Clone());

            ConnectionInnovation newci;
            foreach (ConnectionInnovation item in this._connectionInnovationList) {
                newci = item.Clone();
                im._connectionInnovationList.Add(newci);
                im._innovationRecord.Add(newci.InnovationID, newci);
            }
          
            return im;
        }

        #region IXmlSerializable Members

        public System.Xml.Schema.XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// Writes the counter as an attribute, then all node innovations followed by all connection
        /// innovations, each group inside its own list element.
        /// </summary>
        public void WriteXml(XmlWriter writer)
        {
            writer.WriteStartElement("InnovationManager");
            writer.WriteAttributeString("InnovationNumber", _innovationNumber.ToString());
            writer.WriteStartElement("NodeInnovationList");
            foreach (NodeInnovation innov in _nodeInnovationList)
                innov.WriteXml(writer);
            writer.WriteEndElement();
            writer.WriteStartElement("ConnectionInnovationList");
            foreach (ConnectionInnovation innov in _connectionInnovationList)
                innov.WriteXml(writer);
            writer.WriteEndElement();

            writer.WriteEndElement();
        }

        /// <summary>
        /// Reads the counter from the current element, then walks forward, creating an innovation
        /// for each NodeInnovation or ConnectionInnovation start element. The two list wrapper
        /// elements are passed over. Reading stops once the InnovationManager end element is
        /// reached.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            reader.MoveToAttribute("InnovationNumber");
            _innovationNumber = (uint)reader.ReadContentAsInt();
            _nodeInnovationList = new List<NodeInnovation>();
            _connectionInnovationList = new List<ConnectionInnovation>();

            while (reader.Read())
            {
                if (reader.IsStartElement())
                {
                    switch (reader.Name)
                    {
                        case "NodeInnovationList":
                            break;
                        case "NodeInnovation":
                            NodeInnovation n = new NodeInnovation();
                            n.ReadXml(reader);
                            _nodeInnovationList.Add(n);
                            break;
                        case "ConnectionInnovationList":
                            break;
                        case "ConnectionInnovation":
                            ConnectionInnovation c = new ConnectionInnovation();
                            c.ReadXml(reader);
                            _connectionInnovationList.Add(c);
                            break;

                    }
                }
                if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "InnovationManager")
                {
                    return;
                }
            }
        }
        #endregion
    }
}
