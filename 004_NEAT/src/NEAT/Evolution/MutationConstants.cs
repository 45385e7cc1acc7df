using System.Xml.Serialization;
using System.Xml.Schema;
using System.Xml;

namespace NEAT.Evolution
{
    //Contains the mutation constants and their default values.
    public class MutationConstants : IXmlSerializable
    {
        #region Mutation Variables

        /// <summary>
        /// Each rate is a probability in the 0 to 1 range; WeightMutationPower is a magnitude, not
        /// a probability.
        /// </summary>
        public double AddNodeMutation;//The probability that a node will be added when a genome is mutated.
        public double AddConnectionMutation;//The probability that a connection will be added when a genome is mutated.
        public double ColdLinkMutationProb;//The chance that a mutated connection will be a cold link.
        public double ConnectionWeightMutator;//The probability that a genome's connection will be mutated.
        public double NodeActivationFunctionMutator;//The probability that a genome's node activation function will be mutated.
        public double WeightMutationPower;//Contols the amount of change that is allowed to be made to a node or connection's weight value when performing mutation.
        public double WeightMutationProb;//Controls the probability that the connection genes of a genome will have their weights perturbed.

        #endregion

        public MutationConstants()
        {
        }

        public MutationConstants(double AddNodeMutation,
            double AddConnectionMutation,
            double ColdLinkMutationProb,
            double ConnectionWeightMutator,
            double NodeActivationFunctionMutator,
            double WeightMutationPower,
            double WeightMutationProb)
        {
            this.AddNodeMutation = AddNodeMutation;
            this.AddConnectionMutation = AddConnectionMutation;
            this.ColdLinkMutationProb = ColdLinkMutationProb;
            this.ConnectionWeightMutator = ConnectionWeightMutator;
            this.NodeActivationFunctionMutator = NodeActivationFunctionMutator;
            this.WeightMutationPower = WeightMutationPower;
            this.WeightMutationProb = WeightMutationProb;
        }


        #region IXmlSerializable Members

        public System.Xml.Schema.XmlSchema GetSchema() {
            return null;
        }

        /// <summary>
        /// Each value is written with XmlConvert so saved files load the same regardless of
        /// culture.
        /// </summary>
        public void WriteXml(XmlWriter writer) {
            writer.WriteStartElement("MutationConstants");
            writer.WriteAttributeString("AddNodeMutation", XmlConvert.ToString(AddNodeMutation));
            writer.WriteAttributeString("AddConnectionMutation", XmlConvert.ToString(AddConnectionMutation));
            writer.WriteAttributeString("ColdLinkMutationProb", XmlConvert.ToString(ColdLinkMutationProb));
            writer.WriteAttributeString("ConnectionWeightMutator", XmlConvert.ToString(ConnectionWeightMutator));
            writer.WriteAttributeString("NodeActivationFunctionMutator", XmlConvert.ToString(NodeActivationFunctionMutator));
            writer.WriteAttributeString("WeightMutationPower", XmlConvert.ToString(WeightMutationPower));
            writer.WriteAttributeString("WeightMutationProb", XmlConvert.ToString(WeightMutationProb));
            writer.WriteEndElement();
        }

        /// <summary>
        /// Expects the reader positioned on the MutationConstants element. A missing attribute
        /// leaves the reader on the element and the read throws.
        /// </summary>
        public void ReadXml(XmlReader reader) {
            reader.MoveToAttribute("AddNodeMutation");
            AddNodeMutation = reader.ReadContentAsDouble();
            reader.MoveToAttribute("AddConnectionMutation");
            AddConnectionMutation = reader.ReadContentAsDouble();
            reader.MoveToAttribute("ColdLinkMutationProb");
            ColdLinkMutationProb = reader.ReadContentAsDouble();
            reader.MoveToAttribute("ConnectionWeightMutator");
            ConnectionWeightMutator = reader.ReadContentAsDouble();
            reader.MoveToAttribute("NodeActivationFunctionMutator");
            NodeActivationFunctionMutator = reader.ReadContentAsDouble();
            reader.MoveToAttribute("WeightMutationPower");
            WeightMutationPower = reader.ReadContentAsDouble();
            reader.MoveToAttribute("WeightMutationProb");
            WeightMutationProb = reader.ReadContentAsDouble();
        }
        #endregion

        /// <summary>
        /// Sets five values to mutRate, but fixes ColdLinkMutationProb at 0.1 and
        /// WeightMutationProb at 0.8. For example, mutRate 0.05 gives 0.05 for node, connection,
        /// weight-mutator, activation and power, and leaves 0.1 and 0.8 for the other two.
        /// </summary>
        internal void setNewMutationRate(double mutRate) {
            AddConnectionMutation = mutRate;
            AddNodeMutation = mutRate;
            ColdLinkMutationProb = 0.1;
            ConnectionWeightMutator = mutRate;
            NodeActivationFunctionMutator = mutRate;
            WeightMutationPower = mutRate;
            WeightMutationProb = 0.8;
        }
    }
}
