/*
 * Wraps one MIDI file. The constructor imports it, runs it through
 * DecomposedMidiSequence.attemptAbsoluteConversion, then derives a DecomposedMidiSequence and a
 * KeyDetection from the result. XML stores only the source path and the converted sequence.
 * ReadXml rebuilds the decomposition and key detector from that sequence without converting it
 * again. Both construction paths therefore leave the same derived state. The key collection
 * methods turn MidiInfo entries into UniqueKeys of the pitch or rhythm MidiTimelessData held by
 * the decomposition.
 */
using System.Collections.Generic;

using PrinoZa;
using PrinoZa.Base;
using PrinoZa.Midi;

using MaestroLibrary.MidiImport;

using System.Xml.Serialization;
using System.Xml.Schema;
using System.Xml;

using PrinoZa.Conversion;
using MaestroLibrary.TimelessData;
using MaestroLibrary.MasterManagers;

using Toub.Sound.Midi;

namespace MaestroLibrary.MasterManagers
{
    public class MasterMidiTrack : IXmlSerializable
    {

        /// <summary>
        /// Holds the sequence after absolute conversion, not the raw import; this is what WriteXml
        /// saves.
        /// </summary>
        public MidiSequence MidiSequence;

        public KeyDetection keyDetector;
        public string MidiSource;
        public DecomposedMidiSequence DecomposedMidi;

        /// <summary>
        /// These properties delegate to DecomposedMidi. After the parameterless constructor they
        /// throw until ReadXml has set it.
        /// </summary>
        public double SongLength
        {
            get { return DecomposedMidi.SongLength; }
        }
        public IList<int> TimelessDataKeys { get { return DecomposedMidi.AllTimelessDataKeys; } }
         
        public double BaseTrackVolume = .7;

        public MasterMidiTrack() { }

        public MasterMidiTrack(string midiSourceFile)
        {
            MidiSource = midiSourceFile;
            MidiSequence ms = MidiSequence.Import(midiSourceFile);
            MidiSequence = DecomposedMidiSequence.attemptAbsoluteConversion(ms);
            DecomposedMidi = new DecomposedMidiSequence(MidiSequence, MidiSource);
            keyDetector = new KeyDetection(MidiSequence);
        }

        public string KeyDetected { get { return keyDetector.KeyDetected; } }

#region IXmlSerializable

        public System.Xml.Schema.XmlSchema GetSchema()
        {
            return null;
        }

        public void WriteXml(XmlWriter writer)
        {
            writer.WriteStartElement("MasterMidiTrack");
            writer.WriteAttributeString("MidiSource", MidiSource);
            MidiToXML.midiToXML(writer, MidiSequence, MidiSource);
            writer.WriteEndElement();
        }

        public void ReadXml(XmlReader reader)
        {
            // Read before the loop, while the reader is still on the MasterMidiTrack element.
            reader.MoveToAttribute("MidiSource");
            MidiSource = reader.ReadContentAsString();
            while (reader.Read())
            {
                if (reader.IsStartElement())
                {
                    switch (reader.Name)
                    {
                        case "MidiSequence":
                            MidiSequence = MidiToXML.midiFromXML(reader);
                            break;
                    }
                }
                // The loop stops on the closing MidiSequence tag, not on the closing
                // MasterMidiTrack tag.
                if ((reader.NodeType == XmlNodeType.EndElement) && (reader.Name == "MidiSequence"))
                {
                    break;
                }
            }
            // The derived state is rebuilt here because only the sequence itself is stored in XML.
            DecomposedMidi = new DecomposedMidiSequence(MidiSequence, MidiSource);
            keyDetector = new KeyDetection(MidiSequence);
        }

#endregion

#region MidiKeyCollectionFunctions
        
        // These functions provide key collections.
        public IntList allMidiKeyCollection(List<MidiInfo> midiList)
        {
            // Pitch and rhythm keys are interleaved: for MidiInfo a and b the result is [pitch a,
            // rhythm a, pitch b, rhythm b]. Unlike the two methods below, this one takes no null
            // default.
            IntList retValue = new IntList();
            foreach (MidiInfo mInfo in midiList)
            {
                retValue.Add(midiDataKey(GenotypeNetworkType.Pitch, mInfo));
                retValue.Add(midiDataKey(GenotypeNetworkType.Rhythm, mInfo));
            }
            return retValue;
        }
        
        public IntList pitchMidiKeyCollection(List<MidiInfo> midiList = null)
        {
            // A null list means every MidiInfo in the decomposition.
            if (midiList == null) midiList = DecomposedMidi.AllMidiInfo;
            IntList retValue = new IntList();
            foreach (MidiInfo mInfo in midiList)
            {
                retValue.Add(midiDataKey(GenotypeNetworkType.Pitch, mInfo));
            }
            return retValue;
        }
        
        public IntList rhythmMidiKeyCollection(List<MidiInfo> midiList = null)
        {
            if (midiList == null) midiList = DecomposedMidi.AllMidiInfo;
            IntList retValue = new IntList();
            foreach (MidiInfo mInfo in midiList)
            {
                retValue.Add(midiDataKey(GenotypeNetworkType.Rhythm, mInfo));
            }
            return retValue; 
        }
        

        /// <summary>
        /// Looks up the data by the MidiInfo's track, MIDI channel and virtual channel, then
        /// returns its UniqueKey.
        /// </summary>
        public int midiDataKey(GenotypeNetworkType gnt, MidiInfo mInfo) { return this[gnt, mInfo].UniqueKey; }

        public int  midiDataKey(GenotypeNetworkType gnt, int t, int c, int vc) 
        {   return this[gnt, t, c, vc].UniqueKey; }

        public MidiTimelessData this[GenotypeNetworkType gnt, int t, int c, int vc] { get { return DecomposedMidi[gnt, t, c, vc]; } }

        public MidiTimelessData this[GenotypeNetworkType gnt, MidiInfo mInfo] { get { return this[gnt, mInfo.MidiTrack, mInfo.MidiChannel, mInfo.VirtualChannel]; } }

        public double TotalTickCount
        {
            get
            {
                // Converts SongLength to ticks using the file's Division and the TPB setting.
                return MidiLibrary.Helpers.MidiConstants.MidiTicksFromLength(DecomposedMidi.SongLength, DecomposedMidi.Division, MasterSettingsManager.TPB);
            }
        }
#endregion


    }
}
