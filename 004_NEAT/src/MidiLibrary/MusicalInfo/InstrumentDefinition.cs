/*
 * A plain data holder describing an instrument: its name, a note value or program index, its
 * output type, gene-node type, node function and two free-form ID strings. The two constructors
 * fill different subsets of these, and the parameterless one leaves everything at default values.
 */
using System;
using System.Xml.Serialization;
using PrinoZa.TimelessData;
using NEAT.Enums;
using NEAT.MasterManagers;

namespace MidiLibrary.MusicalInfo
{
    public class InstrumentDefinition
    {
        /// <summary>
        /// A new Guid is generated for every instance, including those built through the
        /// parameterless constructor.
        /// </summary>
        public Guid Id = Guid.NewGuid();

        private byte programIndex;
        public byte ProgramIndex
        {
            get { return programIndex; }
            set { programIndex = value; }
        }

        private String name;
        public String Name
        {
            get { return name; }
            set { name = value; }
        }

        private String noteValue;
        public String NoteValue
        {
            get { return noteValue; }
            set { noteValue = value; }
        }

        private OutputType type;
        public OutputType Type
        {
            get { return type; }
            set { type = value; }
        }

        private GNType gnType;
        public GNType gNType
        {
            get { return gnType; }
            set { gnType = value; }
        }

        private String instrumentID;
        public String InstrumentID
        {
            get { return instrumentID; }
            set { instrumentID = value; }
        }

        private NodeFunction nodeFunc;
        public NodeFunction nodeFunction
        {
            get { return nodeFunc; }
            set { nodeFunc = value; }
        }

        private String outType;
        public String OutType
        {
            get { return outType; }
            set { outType = value; }
        }

        /// <summary>
        /// Leaves ProgramIndex at 0 and InstrumentID and OutType null.
        /// </summary>
        public InstrumentDefinition(String name, String noteValue, OutputType type, GNType gnType, NodeFunction nodefunction)
        {
            this.Name = name;
            this.NoteValue = noteValue;
            this.Type = type;
            this.gNType = gnType;
            this.nodeFunction = nodefunction;
        }

        /// <summary>
        /// Leaves NoteValue, InstrumentID and OutType null.
        /// </summary>
        public InstrumentDefinition(String name, OutputType type, byte programIndex, GNType gnType, NodeFunction nodefunction)
        {
            this.Name = name;
            this.ProgramIndex = programIndex;
            this.Type = type;
            this.gNType = gnType;
            this.nodeFunction = nodefunction;
        }

        /// <summary>
        /// XmlSerializer needs a public parameterless constructor; all values stay at their
        /// defaults until the serializer sets them.
        /// </summary>
        public InstrumentDefinition() //for serialization
        {
        }

    }
}
