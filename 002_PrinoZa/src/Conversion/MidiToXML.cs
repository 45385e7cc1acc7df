/*
 * Converts MIDI sequences to and from XML in two parallel forms: an in-memory XElement tree and a
 * streamed XmlWriter/XmlReader form. Both forms emit a MidiSequence element with Format and
 * Division attributes, track elements, and one MidiEvent element per event. Each MidiEvent element
 * has a type attribute holding the event's full runtime type name, and readers switch on that
 * name. For trees, toFromXML dispatches on that name to a per-event handler that either adds
 * attributes or, in create mode, parses them into a new event returned through a ref parameter.
 * For streams, events are written by reflecting over a fixed list of property names and read back
 * by createEventWithXML. The layouts differ: only the tree form wraps tracks in a Tracks element,
 * and the two writers emit different attribute sets for the same event.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Linq;
using Toub.Sound.Midi;
using System.Reflection;
using System.Linq;

namespace PrinoZa.Conversion
{
    /// <summary>
    /// Every member is static, so calls share no per-instance state; the only shared field is
    /// allMidiProperties, which the code here only reads.
    /// </summary>
    public class MidiToXML
    {
        /// <summary>
        /// Takes the file name after the last backslash or slash and drops its last four characters
        /// as an extension. For example, "C:\songs\tune.mid" and "/songs/tune.mid" give "tune". With
        /// no separator, LastIndexOfAny returns -1, so start is 0 and the whole string is used. A name
        /// shorter than four characters after the separator makes Substring throw
        /// ArgumentOutOfRangeException.
        /// </summary>
        public static string midiNameFromSource(string sourceFile)
        {
            // Adding 1 skips the separator itself. It also turns the "not found" result of -1 into
            // index 0.
            int start = sourceFile.LastIndexOfAny(new[] { '\\', '/' }) + 1;
            // Exactly four characters are dropped whatever the extension is, so "tune.midi" has
            // length 9, start 0, and Substring(0, 5) gives "tune.".
            return sourceFile.Substring(start, sourceFile.Length - start - 4);
        }
        #region "xml to format files"

        #region "XELements"
        /// <summary>
        /// Rebuilds a sequence from the tree produced by midiToXML(MidiSequence, string). Format
        /// and Division are parsed with int.Parse. A missing attribute makes Attribute return null,
        /// and the .Value access then throws NullReferenceException. Name and NumberOfTracks are
        /// not read back, so the track count comes only from the Track elements found.
        /// </summary>
        public static MidiSequence midiFromXML(XElement topLevel)
        {
            MidiSequence ms = new MidiSequence(
                        int.Parse(topLevel.Attribute("Format").Value),
                        int.Parse(topLevel.Attribute("Division").Value));


            // Tracks must be a direct child of topLevel; if it is absent, Element returns null and
            // the loop below throws NullReferenceException.
            XElement tracks = topLevel.Element("Tracks");

            // Only direct Track children of Tracks are visited, and each is converted and passed
            // to AddTrack in document order.
            foreach (XElement t in tracks.Elements("Track"))
                ms.AddTrack(trackFromElement(t));

            return ms;
        }

        /// <summary>
        /// Only RequireEndOfTrack is restored from the element; HasEndOfTrack is written by both
        /// writers but is not consulted here. bool.Parse ignores case, so it accepts both "true"
        /// from XAttribute and "True" from bool.ToString.
        /// </summary>
        private static MidiTrack trackFromElement(XElement tElement)
        {
            MidiTrack mt = new MidiTrack();

            mt.RequireEndOfTrack = bool.Parse(tElement.Attribute("RequireEndOfTrack").Value);

            // Events are appended in document order, which is the order that matters because a
            // MIDI delta time is counted from the preceding event.
            foreach (XElement e in tElement.Elements("MidiEvent"))
                mt.Events.Add(eventFromElement(e));

            return mt;
        }

        /// <summary>
        /// The placeholder is only a non-null start value; with createClass true, toFromXML picks
        /// the handler by the element's type attribute, and that handler assigns a new event
        /// through the ref parameter, which this returns.
        /// </summary>
        private static MidiEvent eventFromElement(XElement cElement)
        {
            MidiEvent e = new Text(0, "");

            // If the type attribute names no known event, toFromXML throws and the placeholder
            // never reaches the caller.
            toFromXML(cElement, ref e, true);

            return e;
        }
        #endregion
        #region "XmlWriter & XmlReader"
        /// <summary>
        /// Streams one MidiSequence element to writer. The writer must be at a point where an
        /// element may start. This method neither flushes nor closes it, so the caller finishes the
        /// document. Unlike the tree form, Track elements are written directly inside MidiSequence
        /// with no Tracks wrapper.
        /// </summary>
        public static void midiToXML(XmlWriter writer, MidiSequence ms, string sourceFile)
        {
            writer.WriteStartElement("MidiSequence");

            // Throws before any track is written if sourceFile is shorter than four characters
            // after its last backslash or slash.
            writer.WriteAttributeString("Name", (midiNameFromSource(sourceFile)));
            writer.WriteAttributeString("Format", ms.Format.ToString());
            writer.WriteAttributeString("Division", ms.Division.ToString());
            // NumberOfTracks is informational only. Neither reader uses it, and the XmlReader path
            // counts tracks by the Track elements it meets.
            writer.WriteAttributeString("NumberOfTracks", ms.NumberOfTracks.ToString());

            // Each track is written completely, with all its events, before the next begins, so
            // output order follows GetTracks.
            foreach (MidiTrack mt in ms.GetTracks())
            {
                midiTrackToXML(writer, mt);
            }

            // Closes MidiSequence; midiFromXML(XmlReader) stops reading when it reaches this end
            // tag.
            writer.WriteEndElement();
        }


        /// <summary>
        /// Expects reader to be positioned on the MidiSequence start element, because
        /// MoveToAttribute searches the attributes of the element the reader is on. Format and
        /// Division are converted by ReadContentAsInt, so non-numeric text there throws. Name and
        /// NumberOfTracks are ignored.
        /// </summary>
        public static MidiSequence midiFromXML(XmlReader reader)
        {

            reader.MoveToAttribute("Format");
            int format = reader.ReadContentAsInt();
            reader.MoveToAttribute("Division");
            int division = reader.ReadContentAsInt();

            MidiSequence m = new MidiSequence(format, division);

            // Walks every following node at any depth. Any start element named Track is read as a
            // track, and all other elements are passed over without being checked.
            while (reader.Read())
            {
                // IsStartElement calls MoveToContent first, which can skip whitespace and comments
                // and so move the reader before Name is examined.
                if (reader.IsStartElement())
                {
                    switch (reader.Name)
                    {
                        case "Track":
                            // midiTrackFromXML reads through to the Track end tag and leaves the
                            // reader on it, so the next Read here moves past that track.
                            MidiTrack t = midiTrackFromXML(reader);
                            m.AddTrack(t);
                            break;
                    }
                }

                // This test follows the start-element branch so that the MidiSequence end tag ends
                // the loop. If that tag never appears, Read returns false at end of input, and the
                // tracks gathered so far are returned.
                if ((reader.NodeType == XmlNodeType.EndElement && reader.Name == "MidiSequence"))
                {

                    break;
                }
            }

            return m;
        }
        #endregion

        /// <summary>
        /// Builds the whole sequence as a tree in memory. The Name attribute comes from
        /// midiNameFromSource and throws for the same short inputs. Tracks sit inside a Tracks
        /// element, which midiFromXML(XElement) requires.
        /// </summary>
        public static XElement midiToXML(MidiSequence ms, string sourceFile)
        {
            XElement topLevel = new XElement("MidiSequence");
            topLevel.Add(new XAttribute("Name", midiNameFromSource(sourceFile)));
            topLevel.Add(new XAttribute("Format", ms.Format));
            topLevel.Add(new XAttribute("Division", ms.Division));
            topLevel.Add(new XAttribute("NumberOfTracks", ms.NumberOfTracks));
            XElement tracks = new XElement("Tracks");
            topLevel.Add(tracks);

            foreach (MidiTrack mt in ms.GetTracks())
            {
                // Each Track element is built completely, with all its events, before it is
                // attached to Tracks.
                tracks.Add(midiTrackToXML(mt));
            }

            return topLevel;
        }
        #region "XML Writers"
        
        /// <summary>
        /// Track attributes use bool.ToString, which gives "True" or "False". trackFromElement
        /// would parse either spelling, but midiTrackFromXML does not read these attributes at all.
        /// </summary>
        private static void midiTrackToXML(XmlWriter writer, MidiTrack mt)
        {
            writer.WriteStartElement("Track");

            writer.WriteAttributeString("HasEndOfTrack", mt.HasEndOfTrack.ToString());
            writer.WriteAttributeString("RequireEndOfTrack", mt.RequireEndOfTrack.ToString());

            // Each event in list order becomes one MidiEvent element inside this Track.
            foreach (MidiEvent me in mt.Events)
            {
                eventToElement(writer, me);
            }

            writer.WriteEndElement();
        }


        /// <summary>
        /// Called with reader on a Track start element. It reads nodes until that Track's end tag
        /// and turns each MidiEvent start element into an event appended in document order. The
        /// track's own attributes are not read, so RequireEndOfTrack stays as the MidiTrack
        /// constructor set it.
        /// </summary>
        private static MidiTrack midiTrackFromXML(XmlReader reader)
        {
            MidiTrack m = new MidiTrack();
            while (reader.Read())
            {
                if (reader.IsStartElement())
                {
                    switch (reader.Name)
                    {
                        case "MidiEvent":
                            // createEventWithXML leaves the reader on one of the element's
                            // attributes; the next Read resumes from there to the following node.
                            MidiEvent me = midiEventFromXML(reader);
                            m.Events.Add(me);
                            break;
                    }
                }

                // Only the enclosing Track's end tag ends this loop. MidiEvent elements written
                // with nothing but attributes are empty elements and produce no separate end tag.
                if ((reader.NodeType == XmlNodeType.EndElement && reader.Name == "Track"))
                {

                    break;
                }
            }
            return m;
        }
        private static MidiEvent midiEventFromXML(XmlReader reader)
        {
            // Whatever createEventWithXML builds is returned unchanged. An unknown type attribute
            // makes it throw, which ends the whole read.
            MidiEvent me = createEventWithXML(reader);

            return me;
        }
        #endregion
        #region "XML Event Writer"
        /// <summary>
        /// Builds one Track element. XAttribute formats the bools in lower case ("true", "false"),
        /// which bool.Parse in trackFromElement accepts. Each event element is fully populated by
        /// eventToElement before it is added.
        /// </summary>
        private static XElement midiTrackToXML(MidiTrack mt)
        {
            XElement nextLevel = new XElement("Track");
            nextLevel.Add(new XAttribute("HasEndOfTrack", mt.HasEndOfTrack));
            nextLevel.Add(new XAttribute("RequireEndOfTrack", mt.RequireEndOfTrack));

            foreach (MidiEvent me in mt.Events)
            {
                nextLevel.Add(eventToElement(me));
            }
            return nextLevel;
        }

        /// <summary>
        /// Creates the structure and calls eToXML for all properties.
        /// </summary>
        private static void eventToElement(XmlWriter writer, MidiEvent me)
        {
            writer.WriteStartElement("MidiEvent");

            // GetType().ToString() gives the full type name, such as "Toub.Sound.Midi.NoteOn", and
            // that exact string is what createEventWithXML switches on. An event of a type not
            // listed there can be written but not read back.
            writer.WriteAttributeString("type", me.GetType().ToString());

            // Attributes must be written before the element is closed, so eToXML runs between
            // WriteStartElement and WriteEndElement.
            eToXML(writer, me);

            writer.WriteEndElement();
        }

        /// <summary>
        /// Adds the type attribute first, then lets toFromXML add the type-specific attributes. In
        /// write mode toFromXML picks the handler from me's runtime type rather than from this
        /// attribute, and the write-mode handlers do not reassign me.
        /// </summary>
        private static XElement eventToElement(MidiEvent me)
        {
            XElement thirdLevel = new XElement("MidiEvent");

            XAttribute fourthLevel = new XAttribute("type", me.GetType().ToString());
            thirdLevel.Add(fourthLevel);

            // An event whose runtime type matches no handler throws here, before the element is
            // returned.
            toFromXML(thirdLevel, ref me, false);

            return thirdLevel;
        }
        #endregion

        /// <summary>
        /// Names of the event properties probed by reflection for the streaming writer. GetProperty
        /// matches names case-sensitively, so each entry must match a public property exactly. That
        /// same spelling is the attribute name createEventWithXML reads back. The 25 names are
        /// distinct, so ValidProperties never adds a duplicate key.
        /// </summary>
        private static List<string> allMidiProperties = new List<string>() { "Hours", "Minutes", "Seconds", "Frames", "FractionalFrames",
                        "Channel", "Note","Pressure","Velocity", "Numerator","Denominator","MidiClocksPerClick","NumberOfNotated32nds",
                    "UpperBits","LowerBits","DeltaTime", "Prefix", "MetaEventID", "Port", "Key", "Tonality", "Data", "Number", "Text","Value"};

        private static PropertyInfo propertyFromObject(Type type, string property)
        {
            // Returns null when type has no public property of that name, and ValidProperties uses
            // that null to drop the name.
            return type.GetProperty(property);
        }

        /// <summary>
        /// Keeps only the listed names that exist as public properties on the event's runtime type,
        /// each mapped to its PropertyInfo. For a NoteOn this includes Channel, Note, Velocity and
        /// DeltaTime. The map is rebuilt for every event rather than cached.
        /// </summary>
        private static Dictionary<string,PropertyInfo> ValidProperties(MidiEvent me)
        {
            Type current = me.GetType();
            Dictionary<string,PropertyInfo> valid = new Dictionary<string,PropertyInfo>();
            PropertyInfo pi;

            foreach (string s in allMidiProperties)
            {
                pi = propertyFromObject(current,s);

                if (pi != null)
                    valid.Add(s,pi);
            }

            return valid;
        }

        /// <summary>
        /// Reads the current value of each property found by ValidProperties. An exception from a
        /// getter is not caught here. eToXML calls this method outside its try block, so such an
        /// exception leaves eToXML and ends the write.
        /// </summary>
        private static Dictionary<string, object> allEventProperties(MidiEvent me)
        {
            Dictionary<string, object> properties = new Dictionary<string, object>();

            foreach (KeyValuePair<string,PropertyInfo> kv in ValidProperties(me))
            {
                properties.Add(kv.Key, kv.Value.GetValue(me, null));
            }

            return properties;
        }


        /// <summary>
        /// Writes one attribute per property value. Byte arrays are joined with commas and no
        /// trailing comma: {0, 64, 127} becomes "0,64,127", and an empty array becomes an empty
        /// string. Other values use ToString. A failure while writing one attribute is logged to
        /// the console and that attribute is skipped, so the element can lack an attribute the
        /// reader expects.
        /// </summary>
        private static void eToXML(XmlWriter writer, MidiEvent e)
        {
            foreach (KeyValuePair<string, object> kv in allEventProperties(e))
            {
                try
                {
                    // A null property value makes GetType throw NullReferenceException. The catch
                    // below handles it like any other failure, and that attribute is left out.
                    if(kv.Value.GetType() != typeof(byte[]))
                    {
                        // NUL characters are removed because XML 1.0 does not allow them, and
                        // XmlWriter rejects them under its default character checking.
                        writer.WriteAttributeString(kv.Key, kv.Value.ToString().Replace("\0",""));
                    }
                    else
                    {
                        byte[] array = kv.Value as byte[];
                        string bytes = "";

                        // A comma follows every byte except the last, so a three-byte array gives
                        // two commas.
                        for (int i = 0; i < array.Length; i++)
                            bytes += array[i] + (i != array.Length-1 ? "," : "");

                        writer.WriteAttributeString(kv.Key, bytes);
                    }
                }
                catch (Exception err)
                {
                    // The exception is swallowed here so that the remaining properties of the same
                    // event are still written.
                    Console.WriteLine("caught error converting event to xml writer: " + err.Message);
                }
            }
        }
        #region "XML Event Reader"
        /// <summary>
        /// The get helpers below share one pattern: move to the named attribute of the current
        /// element, then read its text. Moving works from the element or from any of its
        /// attributes, so the helpers can be called in any order.
        /// </summary>
        private static double getDouble(XmlReader reader, string att)
        {
            reader.MoveToAttribute(att);
            return reader.ReadContentAsDouble();
        }

        private static int getInt(XmlReader reader, string att)
        {
            reader.MoveToAttribute(att);
            return reader.ReadContentAsInt();
        }
        
        private static string getString(XmlReader reader, string att)
        {
            reader.MoveToAttribute(att);
            return reader.ReadContentAsString();
        }

        private static long getLong(XmlReader reader, string att)
        {
            reader.MoveToAttribute(att);
            return reader.ReadContentAsLong();
        }

        private static object getEnum(XmlReader reader, string att, Type enumType)
        {
            reader.MoveToAttribute(att);
            // Enum.Parse matches the enum name written for the value, and it also accepts a
            // numeric string.
            return Enum.Parse(enumType, reader.ReadContentAsString());
        }

        private static byte getByte(XmlReader reader, string att)
        {
            reader.MoveToAttribute(att);
            // byte.Parse throws OverflowException for values outside 0 to 255, so a Channel of 256
            // fails the read.
            return byte.Parse(reader.ReadContentAsString());
        }

        /// <summary>
        /// Splits on commas and skips empty pieces. The streaming form "1,2,3" and the tree form
        /// with a trailing comma, "1,2,3,", both give three bytes, and an empty attribute gives an
        /// empty array.
        /// </summary>
        private static byte[] getByteArray(XmlReader reader, string att)
        {
            reader.MoveToAttribute(att);

            string[] bytestring = reader.ReadContentAsString().Split(',');

            // Counting the non-empty pieces first sizes the array exactly, so it needs no trimming
            // after it is filled.
            byte[] array = new byte[bytestring.Count(x => x.Length > 0)];

            int count = 0;
            foreach (string s in bytestring)
                if (s.Length > 0)
                    array[count++] = byte.Parse(s);

            return array;
        }
        #endregion

        /// <summary>
        /// Builds one event from the MidiEvent element under the reader. The constructor is chosen
        /// by the full type name in the type attribute, and each argument is pulled from its
        /// attribute by name. Each helper moves to its own attribute, so attribute order in the XML
        /// does not matter. Attributes that no constructor takes, such as MetaEventID, are ignored.
        /// </summary>
        private static MidiEvent createEventWithXML(XmlReader reader)
        {
            reader.MoveToAttribute("type");
            string type = reader.ReadContentAsString();

            // The cases are spread over several switch statements. A switch with no matching case
            // falls through to the next one, and only the last switch has a default, so an unknown
            // name reaches the exception at the end.
            switch (type)
            {
                case "Toub.Sound.Midi.NoteOn":
                    return new NoteOn(getLong(reader, "DeltaTime"), getByte(reader, "Channel"),
                        getByte(reader, "Note"), getByte(reader, "Velocity"));
                case "Toub.Sound.Midi.NoteOff":
                    return new NoteOff(getLong(reader, "DeltaTime"), getByte(reader, "Channel"),
                        getByte(reader, "Note"), getByte(reader, "Velocity"));
                case "Toub.Sound.Midi.Controller":
                    // Controller reads Number and Value, the same names the reflection writer
                    // emits for those properties.
                    return new Controller(getLong(reader, "DeltaTime"), getByte(reader, "Channel"),
                        getByte(reader, "Number"), getByte(reader, "Value"));
                case "Toub.Sound.Midi.PitchWheel":
                    // Only UpperBits and LowerBits are read for the pitch value; any other pitch
                    // wheel attributes in the element are ignored.
                    return new PitchWheel(getLong(reader, "DeltaTime"), getByte(reader, "Channel"),
                        getByte(reader, "UpperBits"), getByte(reader, "LowerBits"));
                case "Toub.Sound.Midi.ProgramChange":
                    return new ProgramChange(getLong(reader, "DeltaTime"), getByte(reader, "Channel"),
                        getByte(reader, "Number"));
            }


            switch (type)
            {
                case "Toub.Sound.Midi.Aftertouch":
                    return new Aftertouch(getLong(reader, "DeltaTime"), getByte(reader, "Channel"),
                                        getByte(reader, "Note"), getByte(reader, "Pressure"));
                case "Toub.Sound.Midi.ChannelPressure":
                    return new ChannelPressure(getLong(reader, "DeltaTime"), getByte(reader, "Channel"),
                                        getByte(reader, "Pressure"));
                case "Toub.Sound.Midi.Text":
                    // The text events take their string from the Text attribute as written, so NUL
                    // characters removed by eToXML are not restored.
                    return new Text(getLong(reader, "DeltaTime"),
                                        getString(reader, "Text"));
                case "Toub.Sound.Midi.Instrument":
                    return new Instrument(getLong(reader, "DeltaTime"),
                                        getString(reader, "Text"));
                case "Toub.Sound.Midi.ProgramName":
                    return new ProgramName(getLong(reader, "DeltaTime"),
                                        getString(reader, "Text"));
            }

            switch (type)
            {
                case "Toub.Sound.Midi.Copyright":
                    return new Copyright(getLong(reader, "DeltaTime"),
                                getString(reader, "Text"));
                case "Toub.Sound.Midi.CuePoint":
                    return new CuePoint(getLong(reader, "DeltaTime"),
                                getString(reader, "Text"));
                case "Toub.Sound.Midi.DeviceName":
                    return new DeviceName(getLong(reader, "DeltaTime"),
                                getString(reader, "Text"));
                case "Toub.Sound.Midi.SequenceTrackName":
                    return new SequenceTrackName(getLong(reader, "DeltaTime"),
                                getString(reader, "Text"));
                case "Toub.Sound.Midi.Lyric":
                    return new Lyric(getLong(reader, "DeltaTime"),
                                getString(reader, "Text"));
            }

                        switch (type)
            {
                case "Toub.Sound.Midi.Marker":
                    return new Marker(getLong(reader, "DeltaTime"),
                                getString(reader, "Text"));
                case "Toub.Sound.Midi.ChannelPrefix":
                    return new ChannelPrefix(getLong(reader, "DeltaTime"),
                                getByte(reader, "Prefix"));
                case "Toub.Sound.Midi.EndOfTrack":
                    // EndOfTrack needs only its delta time.
                    return new EndOfTrack(getLong(reader, "DeltaTime"));
                case "Toub.Sound.Midi.KeySignature":
                    // Key and Tonality come back as enum names through getEnum and are cast to
                    // their enum types.
                    return new KeySignature(getLong(reader, "DeltaTime"),
                                (Key)getEnum(reader, "Key", typeof(Key)),
                                (Tonality)getEnum(reader, "Tonality", typeof(Tonality)));
                case "Toub.Sound.Midi.MidiPort":
                    return new MidiPort(getLong(reader, "DeltaTime"),
                                getByte(reader, "Port"));
            }


            switch (type)
            {
                case "Toub.Sound.Midi.Proprietary":
                    return new Proprietary(getLong(reader, "DeltaTime"),
                                getByteArray(reader, "Data"));
                case "Toub.Sound.Midi.SequenceNumber":
                    return new SequenceNumber(getLong(reader, "DeltaTime"),
                                getInt(reader, "Number"));
                case "Toub.Sound.Midi.SMPTEOffset":
                    return new SMPTEOffset(getLong(reader, "DeltaTime"),
                                getByte(reader, "Hours"),
                                getByte(reader, "Minutes"),
                                getByte(reader, "Seconds"),
                                getByte(reader, "Frames"),
                                getByte(reader, "FractionalFrames"));
                case "Toub.Sound.Midi.Tempo":
                    // Tempo's Value is read as a full int, not a byte.
                    return new Tempo(getLong(reader, "DeltaTime"),
                                getInt(reader, "Value"));
                case "Toub.Sound.Midi.TimeSignature":
                    return new TimeSignature(getLong(reader, "DeltaTime"),
                                getByte(reader, "Numerator"),
                                getByte(reader, "Denominator"),
                                getByte(reader, "MidiClocksPerClick"),
                                getByte(reader, "NumberOfNotated32nds"));
                case "Toub.Sound.Midi.UnknownMetaMidiEvent":
                    // MetaEventID is read here because this constructor takes it, unlike the other
                    // meta events in this method.
                    return new UnknownMetaMidiEvent(getLong(reader, "DeltaTime"),
                                getByte(reader, "MetaEventID"),
                                getByteArray(reader, "Data"));
                case "Toub.Sound.Midi.SystemExclusiveMidiEvent":
                    return new SystemExclusiveMidiEvent(getLong(reader, "DeltaTime"),
                                getByteArray(reader, "Data"));
                // Reached for any type name that none of the earlier switches matched.
                default: throw new Exception("Error: Unknown Midi Event in XML Transformation");
            }
        }


        /// <summary>
        /// Picks the handler by the element's type attribute when reading, and by the runtime type
        /// of me when writing. createClass true builds a new event from the element's attributes,
        /// and false adds me's values to the element as attributes.
        /// </summary>
        private static void toFromXML(XElement cElement, ref MidiEvent me, bool createClass)
        {

            string type = "";
            
            // When reading, a missing type attribute makes Attribute return null, and the .Value
            // access throws NullReferenceException. When writing, the element's type attribute is
            // ignored, and me's runtime type decides the handler.
            type = createClass ? cElement.Attribute("type").Value : me.GetType().ToString();

            // The case list must stay in step with createEventWithXML and with the type names the
            // writers emit. A type handled in one place but not the other can be written in one
            // form but not read back.
            switch (type)
            {
                case "Toub.Sound.Midi.NoteOn":
                    noteOn(cElement, ref me, createClass);
                    return;
                case "Toub.Sound.Midi.NoteOff":
                    noteOff(cElement, ref me, createClass);
                    return;
                case "Toub.Sound.Midi.Controller":
                    controller(cElement, ref me, createClass);
                    return;
                case "Toub.Sound.Midi.PitchWheel":
                    pitchWheel(cElement, ref me, createClass);
                    return;
                case "Toub.Sound.Midi.ProgramChange":
                    programChange(cElement, ref me, createClass);
                    return;
            }

            switch (type)
            {
                case "Toub.Sound.Midi.Aftertouch":
                    afterTouch(cElement, ref me, createClass);
                    return;
                case "Toub.Sound.Midi.ChannelPressure":
                    channelPressure(cElement, ref me, createClass);
                    return;
                case "Toub.Sound.Midi.Text":
                    text(cElement, ref me, createClass);
                    return;
                case "Toub.Sound.Midi.Instrument":
                    instrument(cElement, ref me, createClass);
                    return;
                case "Toub.Sound.Midi.ProgramName":
                    programName(cElement, ref me, createClass);
                    return;
            }

            switch (type)
            {
                case "Toub.Sound.Midi.Copyright":
                    copyright(cElement, ref me, createClass);
                    return;
                case "Toub.Sound.Midi.CuePoint":
                    cuePoint(cElement, ref me, createClass);
                    return;
                case "Toub.Sound.Midi.DeviceName":
                    deviceName(cElement, ref me, createClass);
                    return;
                case "Toub.Sound.Midi.SequenceTrackName":
                    sequenceTrackName(cElement, ref me, createClass);
                    return;
                case "Toub.Sound.Midi.Lyric":
                    lyric(cElement, ref me, createClass);
                    return;
            }

            switch (type)
            {
                case "Toub.Sound.Midi.Marker":
                    marker(cElement, ref me, createClass);
                    return;
                case "Toub.Sound.Midi.ChannelPrefix":
                    channelPrefix(cElement, ref me, createClass);
                    return;
                case "Toub.Sound.Midi.EndOfTrack":
                    endOfTrack(cElement, ref me, createClass);
                    return;
                case "Toub.Sound.Midi.KeySignature":
                    keySignature(cElement, ref me, createClass);
                    return;
                case "Toub.Sound.Midi.MidiPort":
                    midiPort(cElement, ref me, createClass);
                    return;
           }

            // These cases use break instead of return; because the switch is the method's last
            // statement, the effect is the same.
            switch (type)
            {
                case "Toub.Sound.Midi.Proprietary":
                    proprietary(cElement, ref me, createClass);
                    break;
                case "Toub.Sound.Midi.SequenceNumber":
                    sequenceNumber(cElement, ref me, createClass);
                    break;
                case "Toub.Sound.Midi.SMPTEOffset":
                    sMPTEOffset(cElement, ref me, createClass);
                     break;
                case "Toub.Sound.Midi.Tempo":
                    tempo(cElement, ref me, createClass);
                     break;
                case "Toub.Sound.Midi.TimeSignature":
                    timeSignature(cElement, ref me, createClass);
                     break;  
                case "Toub.Sound.Midi.UnknownMetaMidiEvent":
                    unknownMetaMidiEvent(cElement, ref me, createClass);
                     break;
                case "Toub.Sound.Midi.SystemExclusiveMidiEvent":
                    systemExclusive(cElement, ref me, createClass);
                     break;
                // Thrown for a type name that no switch matched, in both create and write modes.
                default: throw new Exception("Error: Unknown Midi Event in XML Transformation");
            }
        }


        /// <summary>
        /// Each handler below follows one pattern. In create mode it parses the attributes it needs
        /// and assigns a new event to me. Otherwise it casts me to its own type with as and adds
        /// attributes. A missing attribute throws NullReferenceException, and a number out of range
        /// throws OverflowException. The cast yields a non-null result whenever toFromXML chose the
        /// handler by the exact runtime type.
        /// </summary>
        private static void channelPrefix(XElement e, ref MidiEvent me, bool createMidiEvent)
        {
            if (createMidiEvent)
            {
                me = new ChannelPrefix(long.Parse(e.Attribute("DeltaTime").Value),
                                                byte.Parse(e.Attribute("Prefix").Value));
            }
            else
            {
                ChannelPrefix cp = me as ChannelPrefix;

                XAttribute attribute;

                // MetaEventID is written for reference only; create mode does not read it back,
                // here or in the other meta event handlers that take no such argument.
                attribute = new XAttribute("MetaEventID", cp.MetaEventID);
                e.Add(attribute);
                attribute = new XAttribute("Prefix", cp.Prefix);
                e.Add(attribute);
                attribute = new XAttribute("DeltaTime", cp.DeltaTime);
                e.Add(attribute);
            }

        }

        /// <summary>
        /// Only the delta time is needed to rebuild this event; the MetaEventID written beside it
        /// is not read.
        /// </summary>
        private static void endOfTrack(XElement e, ref MidiEvent me, bool createMidiEvent)
        {
            if (createMidiEvent)
            {
                me = new EndOfTrack(long.Parse(e.Attribute("DeltaTime").Value));
            }
            else
            {
                EndOfTrack eot = me as EndOfTrack;

                XAttribute attribute;

                attribute = new XAttribute("MetaEventID", eot.MetaEventID);
                e.Add(attribute);
                attribute = new XAttribute("DeltaTime", eot.DeltaTime);
                e.Add(attribute);
            }
        }

        private static void keySignature(XElement e, ref MidiEvent me, bool createMidiEvent)
        {
            if (createMidiEvent)
            {
                // Key and Tonality are written as enum names, so they are parsed back by name.
                me = new KeySignature(long.Parse(e.Attribute("DeltaTime").Value),
                                                (Key)Enum.Parse(typeof(Key), e.Attribute("Key").Value),
                                                (Tonality)Enum.Parse(typeof(Tonality), e.Attribute("Tonality").Value));
            }
            else
            {
                KeySignature ks = me as KeySignature;

                XAttribute attribute;
                attribute = new XAttribute("MetaEventID", ks.MetaEventID);
                e.Add(attribute);
                // XAttribute turns an enum value into its name, which is the form Enum.Parse above
                // expects.
                attribute = new XAttribute("Key", ks.Key);
                e.Add(attribute);
                attribute = new XAttribute("Tonality", ks.Tonality);
                e.Add(attribute);
                attribute = new XAttribute("DeltaTime", ks.DeltaTime);
                e.Add(attribute);
            }
        }

        /// <summary>
        /// Port is parsed as a single byte, so a value above 255 fails in create mode.
        /// </summary>
        private static void midiPort(XElement e, ref MidiEvent me, bool createMidiEvent)
        {
            if (createMidiEvent)
            {
                me = new MidiPort(long.Parse(e.Attribute("DeltaTime").Value),
                                                byte.Parse(e.Attribute("Port").Value));
            }
            else
            {
                MidiPort mp = me as MidiPort;

                XAttribute attribute;

                attribute = new XAttribute("MetaEventID", mp.MetaEventID);
                e.Add(attribute);
                attribute = new XAttribute("Port", mp.Port);
                e.Add(attribute);
                attribute = new XAttribute("DeltaTime", mp.DeltaTime);
                e.Add(attribute);
            }
        }

        /// <summary>
        /// Data is written as each byte followed by a comma, so {1, 2} becomes "1,2,". Create mode
        /// splits on commas and drops the empty last piece, which gives back two bytes. An empty
        /// Data array is written as an empty string and read back as an empty array.
        /// </summary>
        private static void proprietary(XElement e, ref MidiEvent me, bool createMidiEvent)
        {
            XAttribute attribute;

            if (createMidiEvent)
            {
                string[] bytestring = e.Attribute("Data").Value.Split(',');


                // Counted first so the array length equals the number of non-empty pieces.
                byte[] array = new byte[bytestring.Count(x => x.Length > 0)];

                int count = 0;
                foreach (string s in bytestring)
                    if (s.Length > 0)
                        array[count++] = byte.Parse(s);


                me = new Proprietary(long.Parse(e.Attribute("DeltaTime").Value),
                                                array);
            }
            else
            {
                // Unlike the streaming writer, this form keeps a comma after the last byte too.
                Proprietary p = me as Proprietary;

                attribute = new XAttribute("MetaEventID", p.MetaEventID);
                e.Add(attribute);
                attribute = new XAttribute("DeltaTime", p.DeltaTime);
                e.Add(attribute);
                string s = "";
                foreach (byte b in p.Data)
                    s += b.ToString() + ",";

                attribute = new XAttribute("Data", s);
                e.Add(attribute);
            }
        }

        /// <summary>
        /// Number is parsed as an int, not as a byte like the fields of most other events.
        /// </summary>
        private static void sequenceNumber(XElement e, ref MidiEvent me, bool createMidiEvent)
        {
            if (createMidiEvent)
            {
                me = new SequenceNumber(long.Parse(e.Attribute("DeltaTime").Value),
                                                int.Parse(e.Attribute("Number").Value));
            }
            else
            {
                SequenceNumber sn = me as SequenceNumber;

                XAttribute attribute;

                attribute = new XAttribute("MetaEventID", sn.MetaEventID);
                e.Add(attribute);
                attribute = new XAttribute("Number", sn.Number);
                e.Add(attribute);
                attribute = new XAttribute("DeltaTime", sn.DeltaTime);
                e.Add(attribute);
            }
        }

        /// <summary>
        /// The five time fields are each parsed as a byte and passed in the constructor's order:
        /// hours, minutes, seconds, frames, fractional frames.
        /// </summary>
        private static void sMPTEOffset(XElement e, ref MidiEvent me, bool createMidiEvent)
        {
            if (createMidiEvent)
                me = new SMPTEOffset(long.Parse(e.Attribute("DeltaTime").Value),
                                                byte.Parse(e.Attribute("Hours").Value),
                                                byte.Parse(e.Attribute("Minutes").Value),
                                                byte.Parse(e.Attribute("Seconds").Value),
                                                byte.Parse(e.Attribute("Frames").Value),
                                                byte.Parse(e.Attribute("FractionalFrames").Value));
            else
            {
                SMPTEOffset smo = me as SMPTEOffset;

                XAttribute attribute;

                attribute = new XAttribute("MetaEventID", smo.MetaEventID);
                e.Add(attribute);
                attribute = new XAttribute("Hours", smo.Hours);
                e.Add(attribute);
                attribute = new XAttribute("Minutes", smo.Minutes);
                e.Add(attribute);
                attribute = new XAttribute("Seconds", smo.Seconds);
                e.Add(attribute);
                attribute = new XAttribute("Frames", smo.Frames);
                e.Add(attribute);
                attribute = new XAttribute("FractionalFrames", smo.FractionalFrames);
                e.Add(attribute);
                attribute = new XAttribute("DeltaTime", smo.DeltaTime);
                e.Add(attribute);

            }
        }

        /// <summary>
        /// Value is an int here; create mode uses int.Parse, so text beyond the int range throws
        /// OverflowException.
        /// </summary>
        private static void tempo(XElement e, ref MidiEvent me, bool createMidiEvent)
        {
            if (createMidiEvent)
                me = new Tempo(long.Parse(e.Attribute("DeltaTime").Value),
                                                int.Parse(e.Attribute("Value").Value));
            else
            {
                Tempo t = me as Tempo;
                XAttribute attribute;

                attribute = new XAttribute("MetaEventID", t.MetaEventID);
                e.Add(attribute);
                attribute = new XAttribute("Value", t.Value);
                e.Add(attribute);
                attribute = new XAttribute("DeltaTime", t.DeltaTime);
                e.Add(attribute);
            }
        }

        /// <summary>
        /// The four fields are parsed as bytes in constructor order. Their attribute names match
        /// the entries in allMidiProperties, so both forms use the same names for them.
        /// </summary>
        private static void timeSignature(XElement e, ref MidiEvent me, bool createMidiEvent)
        {
            if (createMidiEvent)
                me = new TimeSignature(long.Parse(e.Attribute("DeltaTime").Value),
                                                byte.Parse(e.Attribute("Numerator").Value),
                                                byte.Parse(e.Attribute("Denominator").Value),
                                                byte.Parse(e.Attribute("MidiClocksPerClick").Value),
                                                byte.Parse(e.Attribute("NumberOfNotated32nds").Value)
                                                );
            else
            {
                TimeSignature ts = me as TimeSignature;

                XAttribute attribute;

                attribute = new XAttribute("MetaEventID", ts.MetaEventID);
                e.Add(attribute);
                attribute = new XAttribute("Numerator", ts.Numerator);
                e.Add(attribute);
                attribute = new XAttribute("Denominator", ts.Denominator);
                e.Add(attribute);
                attribute = new XAttribute("MidiClocksPerClick", ts.MidiClocksPerClick);
                e.Add(attribute);
                attribute = new XAttribute("NumberOfNotated32nds", ts.NumberOfNotated32nds);
                e.Add(attribute);
                attribute = new XAttribute("DeltaTime", ts.DeltaTime);
                e.Add(attribute);
            }
        }

        /// <summary>
        /// DeltaTime is written before MetaEventID, but attributes are looked up by name, so the
        /// order has no effect on reading. MetaEventID is read back here because this constructor
        /// takes it.
        /// </summary>
        private static void unknownMetaMidiEvent(XElement e, ref MidiEvent me, bool createMidiEvent)
        {
            XAttribute attribute;

            if (createMidiEvent)
            {

                string[] bytestring = e.Attribute("Data").Value.Split(',');


                byte[] array = new byte[bytestring.Count(x => x.Length > 0)];

                int count = 0;
                foreach (string s in bytestring)
                    if (s.Length > 0)
                        array[count++] = byte.Parse(s);

                me = new UnknownMetaMidiEvent(long.Parse(e.Attribute("DeltaTime").Value),
                                                byte.Parse(e.Attribute("MetaEventID").Value),
                                                array);
            }
            else
            {
                UnknownMetaMidiEvent umme = me as UnknownMetaMidiEvent;

                attribute = new XAttribute("DeltaTime", umme.DeltaTime);
                e.Add(attribute);
                attribute = new XAttribute("MetaEventID", umme.MetaEventID);
                e.Add(attribute);
                string s = "";
                foreach (byte b in umme.Data)
                    s += b.ToString() + ",";

                attribute = new XAttribute("Data", s);
                e.Add(attribute);
            }
        }

        /// <summary>
        /// The handlers from here through marker share one shape: DeltaTime and Text are restored,
        /// and MetaEventID is written only. Text is taken from the attribute's Value, which already
        /// holds the unescaped string.
        /// </summary>
        private static void text(XElement e, ref MidiEvent me, bool createMidiEvent)
        {
            if (createMidiEvent)
            {
                me = new Text(long.Parse(e.Attribute("DeltaTime").Value),
                                                e.Attribute("Text").Value);
            }
            else
            {
                Text t = me as Text;

                XAttribute attribute;

                attribute = new XAttribute("MetaEventID", t.MetaEventID);
                e.Add(attribute);
                // XAttribute stores the string as given; unlike eToXML, this path does not remove
                // NUL characters.
                attribute = new XAttribute("Text", t.Text);
                e.Add(attribute);
                attribute = new XAttribute("DeltaTime", t.DeltaTime);
                e.Add(attribute);
            }
        }

        private static void instrument(XElement e, ref MidiEvent me, bool createMidiEvent)
        {
            if(createMidiEvent)
            {
                 me = new Instrument(long.Parse(e.Attribute("DeltaTime").Value),
                                                e.Attribute("Text").Value);
            }
            else
            {
                Instrument i = me as Instrument;
                XAttribute attribute;

                attribute = new XAttribute("MetaEventID", i.MetaEventID);
                e.Add(attribute);
                attribute = new XAttribute("Text", i.Text);
                e.Add(attribute);
                attribute = new XAttribute("DeltaTime", i.DeltaTime);
                e.Add(attribute);
            }
        }

        private static void programName(XElement e, ref MidiEvent me, bool createMidiEvent)
        {
            if (createMidiEvent)
            {
                me = new ProgramName(long.Parse(e.Attribute("DeltaTime").Value),
                                                e.Attribute("Text").Value);
            }
            else
            {
                ProgramName pn = me as ProgramName;

                XAttribute attribute;

                attribute = new XAttribute("MetaEventID", pn.MetaEventID);
                e.Add(attribute);
                attribute = new XAttribute("Text", pn.Text);
                e.Add(attribute);
                attribute = new XAttribute("DeltaTime", pn.DeltaTime);
                e.Add(attribute);
            }

        }

        private static void copyright(XElement e, ref MidiEvent me, bool createMidiEvent)
        {
            if (createMidiEvent)
                me = new Copyright(long.Parse(e.Attribute("DeltaTime").Value),
                                                e.Attribute("Text").Value);
            else
            {
                Copyright c = me as Copyright;

                XAttribute attribute;

                attribute = new XAttribute("MetaEventID", c.MetaEventID);
                e.Add(attribute);
                attribute = new XAttribute("Text", c.Text);
                e.Add(attribute);
                attribute = new XAttribute("DeltaTime", c.DeltaTime);
                e.Add(attribute);
            }
        }

        private static void cuePoint(XElement e, ref MidiEvent me, bool createMidiEvent)
        {
            if (createMidiEvent)
            {
                me = new CuePoint(long.Parse(e.Attribute("DeltaTime").Value),
                                                e.Attribute("Text").Value);
            }
            else
            {
                CuePoint cp = me as CuePoint;

                XAttribute attribute;

                attribute = new XAttribute("MetaEventID", cp.MetaEventID);
                e.Add(attribute);
                attribute = new XAttribute("Text", cp.Text);
                e.Add(attribute);
                attribute = new XAttribute("DeltaTime", cp.DeltaTime);
                e.Add(attribute);
            }
        }

        private static void deviceName(XElement e, ref MidiEvent me, bool createMidiEvent)
        {
            if (createMidiEvent)
            {
                me = new DeviceName(long.Parse(e.Attribute("DeltaTime").Value),
                                                e.Attribute("Text").Value);
            }
            else
            {
                DeviceName d = me as DeviceName;

                XAttribute attribute;

                attribute = new XAttribute("MetaEventID", d.MetaEventID);
                e.Add(attribute);
                attribute = new XAttribute("Text", d.Text);
                e.Add(attribute);
                attribute = new XAttribute("DeltaTime", d.DeltaTime);
                e.Add(attribute);
            }
        }

        private static void sequenceTrackName(XElement e, ref MidiEvent me, bool createMidiEvent)
        {
            if (createMidiEvent)
            {
                me = new SequenceTrackName(long.Parse(e.Attribute("DeltaTime").Value),
                                                e.Attribute("Text").Value);
            }
            else
            {
                SequenceTrackName d = me as SequenceTrackName;

                XAttribute attribute;

                attribute = new XAttribute("MetaEventID", d.MetaEventID);
                e.Add(attribute);
                attribute = new XAttribute("Text", d.Text);
                e.Add(attribute);
                attribute = new XAttribute("DeltaTime", d.DeltaTime);
                e.Add(attribute);
            }
        }

        private static void lyric(XElement e, ref MidiEvent me, bool createMidiEvent)
        {
            if (createMidiEvent)
            {
                me = new Lyric(long.Parse(e.Attribute("DeltaTime").Value),
                                                e.Attribute("Text").Value);
            }
            else
            {
                Lyric l = me as Lyric;

                XAttribute attribute;

                attribute = new XAttribute("MetaEventID", l.MetaEventID);
                e.Add(attribute);
                attribute = new XAttribute("Text", l.Text);
                e.Add(attribute);
                attribute = new XAttribute("DeltaTime", l.DeltaTime);
                e.Add(attribute);
            }
        }

        private static void marker(XElement e, ref MidiEvent me, bool createMidiEvent)
        {
            if (createMidiEvent)
            {
                me = new Marker(long.Parse(e.Attribute("DeltaTime").Value),
                                                e.Attribute("Text").Value);
            }
            else
            {
                Marker m = me as Marker;

                XAttribute attribute;
                // Marker adds Text before MetaEventID, which does not matter because attributes
                // are looked up by name.
                attribute = new XAttribute("Text", m.Text);
                e.Add(attribute);
                attribute = new XAttribute("MetaEventID", m.MetaEventID);
                e.Add(attribute);
                attribute = new XAttribute("DeltaTime", m.DeltaTime);
                e.Add(attribute);
            }

        }

        /// <summary>
        /// Category, Status and Position are written for reference only; create mode rebuilds the
        /// event from DeltaTime, Channel, UpperBits and LowerBits.
        /// </summary>
        private static void pitchWheel(XElement e, ref MidiEvent me, bool createMidiEvent)
        {
            if (createMidiEvent)
            {
                me = new PitchWheel(long.Parse(e.Attribute("DeltaTime").Value),
                                                byte.Parse(e.Attribute("Channel").Value),
                                                byte.Parse(e.Attribute("UpperBits").Value),
                                                byte.Parse(e.Attribute("LowerBits").Value));
            }
            else
            {
                PitchWheel k = me as PitchWheel;

                XAttribute attribute;

                attribute = new XAttribute("Category", k.Category);
                e.Add(attribute);
                attribute = new XAttribute("Channel", k.Channel);
                e.Add(attribute);
                attribute = new XAttribute("DeltaTime", k.DeltaTime);
                e.Add(attribute);
                attribute = new XAttribute("UpperBits", k.UpperBits);
                e.Add(attribute);
                attribute = new XAttribute("Status", k.Status);
                e.Add(attribute);
                attribute = new XAttribute("LowerBits", k.LowerBits);
                e.Add(attribute);
                attribute = new XAttribute("Position", k.Position);
                e.Add(attribute);
            }
        }

        /// <summary>
        /// Category and Status are written but not read; create mode uses DeltaTime, Channel and
        /// Number.
        /// </summary>
        private static void programChange(XElement e, ref MidiEvent me, bool createMidiEvent)
        {
            if (createMidiEvent)
            {
                me = new ProgramChange(long.Parse(e.Attribute("DeltaTime").Value),
                                                byte.Parse(e.Attribute("Channel").Value),
                                                byte.Parse(e.Attribute("Number").Value));
            }
            else
            {
                ProgramChange pc = me as ProgramChange;

                XAttribute attribute;
                attribute = new XAttribute("Category", pc.Category);
                e.Add(attribute);
                attribute = new XAttribute("Channel", pc.Channel);
                e.Add(attribute);
                attribute = new XAttribute("DeltaTime", pc.DeltaTime);
                e.Add(attribute);
                attribute = new XAttribute("Number", pc.Number);
                e.Add(attribute);
                attribute = new XAttribute("Status", pc.Status);
                e.Add(attribute);
            }
        }

        /// <summary>
        /// Category and Status are written but not read; create mode uses DeltaTime, Channel and
        /// Pressure, each number except DeltaTime parsed as a byte.
        /// </summary>
        private static void channelPressure(XElement e, ref MidiEvent me, bool createMidiEvent)
        {
            if (createMidiEvent)
            {
                me = new ChannelPressure(long.Parse(e.Attribute("DeltaTime").Value),
                                                byte.Parse(e.Attribute("Channel").Value),
                                                byte.Parse(e.Attribute("Pressure").Value));
            }
            else
            {
                ChannelPressure cp = me as ChannelPressure;

                XAttribute attribute;

                attribute = new XAttribute("Category", cp.Category);
                e.Add(attribute);
                attribute = new XAttribute("Channel", cp.Channel);
                e.Add(attribute);
                attribute = new XAttribute("DeltaTime", cp.DeltaTime);
                e.Add(attribute);
                attribute = new XAttribute("Pressure", cp.Pressure);
                e.Add(attribute);
                attribute = new XAttribute("Status", cp.Status);
                e.Add(attribute);
            }
        }

        /// <summary>
        /// Create mode needs Channel, Note and Pressure as bytes besides DeltaTime; Category and
        /// Status are written for reference only.
        /// </summary>
        private static void afterTouch(XElement e, ref MidiEvent me, bool createMidiEvent)
        {
            if (createMidiEvent)
            {
                me = new Aftertouch(long.Parse(e.Attribute("DeltaTime").Value),
                                                byte.Parse(e.Attribute("Channel").Value),
                                                byte.Parse(e.Attribute("Note").Value),
                                                byte.Parse(e.Attribute("Pressure").Value));
            }
            else
            {
                Aftertouch at = me as Aftertouch;

                XAttribute attribute;

                attribute = new XAttribute("Category", at.Category);
                e.Add(attribute);
                attribute = new XAttribute("Channel", at.Channel);
                e.Add(attribute);
                attribute = new XAttribute("DeltaTime", at.DeltaTime);
                e.Add(attribute);
                attribute = new XAttribute("Note", at.Note);
                e.Add(attribute);
                attribute = new XAttribute("Status", at.Status);
                e.Add(attribute);
                attribute = new XAttribute("Pressure", at.Pressure);
                e.Add(attribute);
            }
        }

        /// <summary>
        /// Create mode reads DeltaTime, Channel, Note and Velocity; Category and Status are written
        /// but not consulted when the event is rebuilt.
        /// </summary>
        private static void noteOn(XElement e, ref MidiEvent me, bool createMidiEvent)
        {
            if (createMidiEvent)
            {
                me = new NoteOn(long.Parse(e.Attribute("DeltaTime").Value),
                                                byte.Parse(e.Attribute("Channel").Value),
                                                byte.Parse(e.Attribute("Note").Value),
                                                byte.Parse(e.Attribute("Velocity").Value));
            }
            else
            {
                NoteOn no = me as NoteOn;

                XAttribute attribute;

                attribute = new XAttribute("Category", no.Category);
                e.Add(attribute);
                attribute = new XAttribute("Channel", no.Channel);
                e.Add(attribute);
                attribute = new XAttribute("DeltaTime", no.DeltaTime);
                e.Add(attribute);
                attribute = new XAttribute("Note", no.Note);
                e.Add(attribute);
                attribute = new XAttribute("Status", no.Status);
                e.Add(attribute);
                attribute = new XAttribute("Velocity", no.Velocity);
                e.Add(attribute);
            }
        }

        /// <summary>
        /// Same attribute set and parsing as noteOn; only the constructed type differs.
        /// </summary>
        private static void noteOff(XElement e, ref MidiEvent me, bool createMidiEvent)
        {
            if(createMidiEvent)
            {                
                me = new NoteOff(long.Parse(e.Attribute("DeltaTime").Value),
                                                byte.Parse(e.Attribute("Channel").Value),
                                                byte.Parse(e.Attribute("Note").Value),
                                                byte.Parse(e.Attribute("Velocity").Value));
            }
            else
            {
                NoteOff n = me as NoteOff;

                XAttribute attribute;

                attribute = new XAttribute("Category", n.Category);
                e.Add(attribute);
                attribute = new XAttribute("Channel", n.Channel);
                e.Add(attribute);
                attribute = new XAttribute("DeltaTime", n.DeltaTime);
                e.Add(attribute);
                attribute = new XAttribute("Note", n.Note);
                e.Add(attribute);
                attribute = new XAttribute("Status", n.Status);
                e.Add(attribute);
                attribute = new XAttribute("Velocity", n.Velocity);
                e.Add(attribute);
            }
        }

        /// <summary>
        /// No MetaEventID is written for this event. Data uses the same trailing-comma form as
        /// proprietary, and the same parse restores it, so {240, 1} becomes "240,1," and reads back
        /// as two bytes.
        /// </summary>
        private static void systemExclusive(XElement e, ref MidiEvent me, bool createMidiEvent)
        {
            if (createMidiEvent)
            {
                string[] bytestring = e.Attribute("Data").Value.Split(',');


                byte[] array = new byte[bytestring.Count(x => x.Length > 0)];

                int count = 0;
                foreach (string s in bytestring)
                    if (s.Length > 0)
                        array[count++] = byte.Parse(s);

                me = new SystemExclusiveMidiEvent(long.Parse(e.Attribute("DeltaTime").Value),
                                                array);
            }
            else
            {
                SystemExclusiveMidiEvent system = me as SystemExclusiveMidiEvent;

                XAttribute attribute;

                attribute = new XAttribute("DeltaTime", system.DeltaTime);
                e.Add(attribute);
                string s = "";
                foreach (byte b in system.Data)
                    s += b.ToString() + ",";

                attribute = new XAttribute("Data", s);
                e.Add(attribute);
            }
        }

        /// <summary>
        /// Create mode reads Number and Value as bytes alongside Channel and DeltaTime; Category
        /// and Status are written but not read.
        /// </summary>
        private static void controller(XElement e, ref MidiEvent me, bool createMidiEvent)
        {
            if(createMidiEvent)
            {
                me = new Controller(long.Parse(e.Attribute("DeltaTime").Value),
                                                byte.Parse(e.Attribute("Channel").Value),
                                                byte.Parse(e.Attribute("Number").Value),
                                                byte.Parse(e.Attribute("Value").Value));
            }
            else
            {
                Controller c = me as Controller;

                XAttribute attribute;

                attribute = new XAttribute("Category", c.Category);
                e.Add(attribute);
                attribute = new XAttribute("Channel", c.Channel);
                e.Add(attribute);
                attribute = new XAttribute("DeltaTime", c.DeltaTime);
                e.Add(attribute);
                attribute = new XAttribute("Number", c.Number);
                e.Add(attribute);
                attribute = new XAttribute("Status", c.Status);
                e.Add(attribute);
                attribute = new XAttribute("Value", c.Value);
                e.Add(attribute);
            }
        }
        #endregion
    }
}
