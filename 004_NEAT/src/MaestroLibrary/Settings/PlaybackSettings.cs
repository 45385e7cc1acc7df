/*
 * Bundles the MIDI, base-track, output-track and bin settings with a list of silenced instruments.
 * It serializes the four settings objects by delegating to each one's own XML methods. WriteXml
 * nests their elements inside a PlaybackSettings element, and ReadXml walks that element,
 * replacing each part it meets. GetXML and FromXML instead share one flat element among all four
 * parts. SilencedOutputs is carried by the constructor and Clone but is not written to or read
 * from XML.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using System.Xml.Serialization;
using MidiLibrary.MusicalInfo;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Schema;

namespace MaestroLibrary.Settings
{
    public class PlaybackSettings : System.Xml.Serialization.IXmlSerializable
    {
        private List<MidiLibrary.MusicalInfo.InstrumentDefinition> _silencedOutputs;

        private MidiSettings _midiSettings;

        private BaseTrackSettings _baseTrackSettings;

        private BinSettings _binSettings;

        private OutputTrackSettings _outTrackSettings;

        public MidiSettings midiSettings
        {
            get => _midiSettings;
            set => _midiSettings = value;
        }

        public BaseTrackSettings baseTrackSettings
        {
            get => _baseTrackSettings;
            set => _baseTrackSettings = value;
        }

        public BinSettings binSettings
        {
            get => _binSettings;
            set => _binSettings = value;
        }

        public List<MidiLibrary.MusicalInfo.InstrumentDefinition> SilencedOutputs { get { return _silencedOutputs; } set { _silencedOutputs = value; } }

        public OutputTrackSettings outTrackSettings
        {
            get => _outTrackSettings;
            set => _outTrackSettings = value;
        }

        /// <summary>
        /// Keeps the given objects and list as they are, without copying, so later changes made by
        /// the caller are visible here.
        /// </summary>
        public PlaybackSettings(MidiSettings ms, BaseTrackSettings bts, OutputTrackSettings oSettings, List<MidiLibrary.MusicalInfo.InstrumentDefinition> silenced, BinSettings bs)
        {
            midiSettings = ms;
            baseTrackSettings = bts;
            outTrackSettings = oSettings;
            _silencedOutputs = silenced;
            binSettings = bs;
        }

        public static PlaybackSettings DefaultPlaybackSettings()
        {
            return new PlaybackSettings(new MidiSettings(), BaseTrackSettings.DefaultBaseTracKSettings(), OutputTrackSettings.DefaultOutputSettings(), new List<MidiLibrary.MusicalInfo.InstrumentDefinition>(), BinSettings.defaultBinSettings());
        }

        public PlaybackSettings Clone()
        {
            // Copies each settings object through its own Clone. The silenced list is a new list,
            // but its InstrumentDefinition entries are the same objects.
            return new PlaybackSettings(midiSettings.Clone(), baseTrackSettings.Clone(), outTrackSettings.Clone(), new List<MidiLibrary.MusicalInfo.InstrumentDefinition>(_silencedOutputs), binSettings.Clone());
        }

        // ========= 
        // XML Stuff
        public XmlSchema GetSchema() { return null; }

        public void WriteXml(XmlWriter writer)
        {
            writer.WriteStartElement("PlaybackSettings");

            // The child elements are written in this order, but ReadXml matches them by name, so
            // order does not matter when reading.
            midiSettings.WriteXml(writer);
            baseTrackSettings.WriteXml(writer);
            outTrackSettings.WriteXml(writer);
            binSettings.WriteXml(writer);

            writer.WriteEndElement();
        }

        public void GetXML(XElement configElement)
        {
            // All four parts add their attributes to the same element, so their attribute names
            // must all differ from one another.
            midiSettings.GetXML(configElement);
            baseTrackSettings.GetXML(configElement);
            outTrackSettings.GetXML(configElement);
            binSettings.GetXML(configElement);
        }

        /// <summary>
        /// Reads nodes until the closing PlaybackSettings tag or the end of input. Each known child
        /// element replaces the current part with fresh defaults before reading into it, so a part
        /// absent from the XML keeps its previous value. Other element names are only logged to the
        /// console.
        /// </summary>
        public void ReadXml(System.Xml.XmlReader reader)
        {
            while (reader.Read())
            {
                if (reader.IsStartElement())
                {
                    switch (reader.Name)
                    {
                        case "MidiSettings":
                            midiSettings = MidiSettings.defaultMidiSettings();
                            midiSettings.ReadXml(reader);
                            break;
                        case "BaseTrackSettings":
                            baseTrackSettings = BaseTrackSettings.DefaultBaseTracKSettings();
                            baseTrackSettings.ReadXml(reader);
                            break;
                        case "OutputTrackSettings":
                            outTrackSettings = OutputTrackSettings.DefaultOutputSettings();
                            outTrackSettings.ReadXml(reader);
                            break;
                        case "BinSettings":
                            binSettings = BinSettings.defaultBinSettings();
                            binSettings.ReadXml(reader);
                            break;
                        default:
                            Console.WriteLine("Reached ignored name: " + reader.Name);
                            break;
                    }
                }
                // Checked on every node after the switch. Only a closing tag named
                // PlaybackSettings ends reading before the input runs out.
                if (reader.NodeType == System.Xml.XmlNodeType.EndElement)
                {
                    if (reader.Name == "PlaybackSettings")
                    {
                        return;
                    }
                }

            }
        }

        public static PlaybackSettings FromXML(XElement configElement)
        {
            // Starts from defaults, so SilencedOutputs is an empty list, then rebuilds each part
            // from the same element.
            PlaybackSettings returnedSet = PlaybackSettings.DefaultPlaybackSettings();
            returnedSet.midiSettings = MidiSettings.FromXML(configElement);
            returnedSet.outTrackSettings = OutputTrackSettings.FromXML(configElement);
            returnedSet.baseTrackSettings = BaseTrackSettings.FromXML(configElement);
            returnedSet.binSettings = BinSettings.FromXML(configElement);

            return returnedSet;
        }
    }
}
