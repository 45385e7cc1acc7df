/*
 * Describes where a part came from in MIDI terms: a track, a channel, a virtual channel and a
 * source string. Equality compares all four values, and Clone copies them into a new instance.
 * ReadXml and WriteXml store them as four attributes of an element that the caller writes.
 */
using System.Xml.Serialization;
using System.Xml.Schema;
using System.Xml;

namespace PrinoZa.Midi
{
    public class MidiInfo : IXmlSerializable
    {
        public int MidiTrack;
        public int MidiChannel;
        public int VirtualChannel;
        public string MidiSource;

        #region Constructor
        public MidiInfo Clone()
        {
            return new MidiInfo(this.MidiTrack, this.MidiChannel, this.VirtualChannel, this.MidiSource);
        }

        public MidiInfo(int mTrack, int mChannel, int mvChannel, string mSource)
        {
            MidiTrack = mTrack;
            MidiChannel = mChannel;
            VirtualChannel = mvChannel;
            MidiSource = mSource;
        }
        #endregion

        #region Equality
        public static bool operator ==(MidiInfo m1, MidiInfo m2)
        {
            // Casts to object so the null checks don't call back into this operator; two nulls
            // compare equal.
            if ((object)m1 == null)
                return (object)m2 == null;
            return m1.Equals(m2);
        }
        public static bool operator !=(MidiInfo m1, MidiInfo m2)
        {
            return !(m1 == m2);
        }
        public override bool Equals(object other)
        {
            if (other == null)
                return false;
            else
            {
                MidiInfo m = other as MidiInfo;
                if ((object)m == null)
                    return false;
                // MidiSource is compared with string Equals, so case matters.
                return MidiTrack == m.MidiTrack && 
                    MidiChannel == m.MidiChannel && 
                    VirtualChannel == m.VirtualChannel &&
                    MidiSource.Equals(m.MidiSource);
            }
        }
        public override string ToString()
        {
            // MidiSource is left out of the text.
            return string.Format("Track: {0}, Channel: {1}, VC: {2}", MidiTrack, MidiChannel, VirtualChannel);
        }
#endregion
        #region Read and Write Xml
        public XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            // Attributes are found by name, so their order in the element doesn't matter.
            reader.MoveToAttribute("MidiChannel");
            MidiChannel = reader.ReadContentAsInt();
            reader.MoveToAttribute("MidiTrack");
            MidiTrack = reader.ReadContentAsInt();
            reader.MoveToAttribute("VirtualChannel");
            VirtualChannel = reader.ReadContentAsInt();
            reader.MoveToAttribute("MidiSource");
            MidiSource = reader.ReadContentAsString();
            // Returning to the element and then skipping it moves the reader past the whole
            // element, leaving it on the next node for the caller.
            reader.MoveToElement();
            reader.Skip();
            
        }

        public void WriteXml(XmlWriter writer)
        {
            // Only attributes are written here; the enclosing element comes from the caller, as
            // IXmlSerializable expects.
            writer.WriteAttributeString("MidiChannel", MidiChannel.ToString());
            writer.WriteAttributeString("MidiTrack", MidiTrack.ToString());
            writer.WriteAttributeString("VirtualChannel", VirtualChannel.ToString());
            writer.WriteAttributeString("MidiSource", MidiSource);
        }
        #endregion
    }
}
