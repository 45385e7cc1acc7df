/*
 * Holds one output track's playback settings: volume and note thresholds, key constraint and tonic
 * handling. Each public setter raises PropertyChanged for data binding. The settings move to and
 * from XML by two paths: IXmlSerializable through WriteXml/ReadXml, and XElement attributes
 * through GetXML/FromXML. TonicIndex is a lazily cached value derived from KeyConstraint, and the
 * KeyConstraint setter clears that cache so the two stay in step. Only five of the seven settings
 * reach XML in either path; AutodetectKey and RhythmOverridePitch are not written or read.
 */
using System;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.Xml.Linq;
using System.ComponentModel;

namespace MaestroLibrary.Settings {
    public class OutputTrackSettings : IXmlSerializable, INotifyPropertyChanged {

        /// <summary>
        /// The copy does not carry the cached tonicIndex; it returns to its default of -1.
        /// </summary>
        public OutputTrackSettings Clone() {
            // AutodetectKey is not a constructor parameter, so it is copied through the
            // initializer; without it the copy would fall back to the field default of true.
            return new OutputTrackSettings(
                _globalNetworkVolume,_keyConstraint,_newNoteThreshold,_volumeThreshold, _tonicRelativeInput, rhythmOverridePitch) { AutodetectKey = _autodetectKey };
        }

        private double _globalNetworkVolume;
        private string _keyConstraint;
        private bool _autodetectKey = true;
        private double _newNoteThreshold = .75;
        private double _volumeThreshold = .6;
        private bool _tonicRelativeInput = true;
        /// <summary>
        /// Cache behind TonicIndex; -1 marks it as not yet computed, and the KeyConstraint setter
        /// puts it back to -1.
        /// </summary>
        private int tonicIndex = -1;
        private bool rhythmOverridePitch = false;


        /// <summary>
        /// Writes the fields directly, so no PropertyChanged is raised here; AutodetectKey keeps
        /// its default of true and tonicIndex stays -1 until TonicIndex is first read.
        /// </summary>
        public OutputTrackSettings(double gNetVol, string key, double newNote = .75, double volThresh = .6, bool tonicRel = true, bool pitchOverride = false) {
            _globalNetworkVolume = gNetVol;
            _keyConstraint = key;
            _volumeThreshold = volThresh;
            _newNoteThreshold = newNote;
            _tonicRelativeInput = tonicRel;
            rhythmOverridePitch = pitchOverride;
        }
        /// <summary>
        /// Volume 1.0, key "C Major", new-note threshold 0.75, volume threshold 0.6, tonic-relative
        /// input on and rhythm override off; FromXML starts from these values.
        /// </summary>
        public static OutputTrackSettings DefaultOutputSettings() {
            return new OutputTrackSettings(1.0, "C Major", 0.75, 0.6, true, false);
        }


        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propertyName) {

            // Skips the call when no handler is subscribed. The setters raise the event even when
            // the new value equals the old one.
            if (PropertyChanged != null) {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public double VolumeThreshold {
            get { return _volumeThreshold; }
            set {
                _volumeThreshold = value;
                OnPropertyChanged("VolumeThreshold");
            }
        }
        public double NewNoteThreshold {
            get { return _newNoteThreshold; }
            set {
                _newNoteThreshold = value;
                OnPropertyChanged("NewNoteThreshold");
            }
        }
        public double GlobalNetworkVolume {
            get { return _globalNetworkVolume; }
            set {
                _globalNetworkVolume = value;
                OnPropertyChanged("GlobalNetworkVolume");
            }
        }
        public string KeyConstraint {
            get { return _keyConstraint; }
            set {
                // Clearing the cache before storing the key makes the next TonicIndex read look up
                // the tonic of the new key instead of returning the old one.
                tonicIndex = -1;
                _keyConstraint = value;
                OnPropertyChanged("KeyConstraint");
            }
        }

        public int TonicIndex {
            get {
                // Computed on the first read: the first entry of Keys[KeyConstraint] is taken as
                // the tonic, and its position in Notes is stored so later reads skip the lookup.
                if (tonicIndex == -1)
                    tonicIndex = MidiLibrary.MusicalInfo.MusicalKeys.Notes.IndexOf(
                        MidiLibrary.MusicalInfo.MusicalKeys.Keys[KeyConstraint][0]);

                return tonicIndex;
            }
        }

        public bool AutodetectKey {
            get { return _autodetectKey; }
            set {
                _autodetectKey = value;
                OnPropertyChanged("AutodetectKey");
            }
        }
        public bool TonicRelativeInput {
            get { return _tonicRelativeInput; }
            set {
                _tonicRelativeInput = value;
                OnPropertyChanged("TonicRelativeInput");
            }
        }
        public bool RhythmOverridePitch {
            get { return rhythmOverridePitch; }
            set {
                rhythmOverridePitch = value;
                OnPropertyChanged("RhythmOverridePitch");
            }
        }



        #region IXmlSerializable Members

        public XmlSchema GetSchema() {
            return null;
        }

        public void WriteXml(XmlWriter writer) {

            // Writes its own wrapping element around the attributes, unlike GetXML, which adds
            // attributes to an element it is given.
            writer.WriteStartElement("OutputTrackSettings");
            // Doubles are written with XmlConvert, as ReadXml parses them with XML rules in any
            // culture.
            writer.WriteAttributeString("NewNoteThreshold", XmlConvert.ToString(NewNoteThreshold));
            writer.WriteAttributeString("VolumeThreshold", XmlConvert.ToString(VolumeThreshold));
            writer.WriteAttributeString("GlobalNetworkVolume", XmlConvert.ToString(GlobalNetworkVolume));
            // KeyConstraint must be non-null here, because ToString is called on it. The bool on
            // the next line is written as "True" or "False", which bool.Parse in ReadXml accepts.
            writer.WriteAttributeString("KeyConstraint", KeyConstraint.ToString());
            writer.WriteAttributeString("TonicRelativeInput", TonicRelativeInput.ToString());
            writer.WriteEndElement();
        }

        public void GetXML(XElement configElement) {
            // Passing the values as objects lets XAttribute format them; bools come out as
            // lowercase "true"/"false", which bool.Parse in FromXML accepts.
            configElement.Add(new XAttribute("NewNoteThreshold", NewNoteThreshold));
            configElement.Add(new XAttribute("VolumeThreshold", VolumeThreshold));
            configElement.Add(new XAttribute("GlobalNetworkVolume", GlobalNetworkVolume));
            configElement.Add(new XAttribute("KeyConstraint", KeyConstraint));
            configElement.Add(new XAttribute("TonicRelativeInput", TonicRelativeInput));
 
        }

        public void ReadXml(XmlReader reader) {

            // Expects the reader on the element that carries the attributes. Values are assigned
            // through the property setters, so each one raises PropertyChanged and the key
            // assignment clears the tonic cache.
            reader.MoveToAttribute("NewNoteThreshold");
            NewNoteThreshold = reader.ReadContentAsDouble();

            reader.MoveToAttribute("VolumeThreshold");
            VolumeThreshold = reader.ReadContentAsDouble();

            reader.MoveToAttribute("GlobalNetworkVolume");
            GlobalNetworkVolume = reader.ReadContentAsDouble();

            reader.MoveToAttribute("KeyConstraint");
            KeyConstraint = reader.ReadContentAsString();

            reader.MoveToAttribute("TonicRelativeInput");
            string tr = reader.ReadContentAsString();
            TonicRelativeInput = bool.Parse(tr);
            
            
        }

        /// <summary>
        /// Starts from the defaults, so missing attributes keep their default values. Doubles are
        /// read with XmlConvert, as GetXML writes them in any culture.
        /// </summary>
        public static OutputTrackSettings FromXML(XElement configElement) {

            // Each attribute that is present goes through a property setter, so a KeyConstraint
            // attribute also resets the tonic cache.
            OutputTrackSettings ots = OutputTrackSettings.DefaultOutputSettings();

            XAttribute outVol, outThresh, newNoteThresh, key, tonicRelativeInput;
            if ((outVol = configElement.Attribute("GlobalNetworkVolume")) != null)
                ots.GlobalNetworkVolume = XmlConvert.ToDouble(outVol.Value);

            if ((outThresh = configElement.Attribute("VolumeThreshold")) != null)
                ots.VolumeThreshold = XmlConvert.ToDouble(outThresh.Value);

            if ((newNoteThresh = configElement.Attribute("NewNoteThreshold")) != null)
                ots.NewNoteThreshold = XmlConvert.ToDouble(newNoteThresh.Value);

            if ((key = configElement.Attribute("KeyConstraint")) != null)
                ots.KeyConstraint = key.Value;

            if ((tonicRelativeInput = configElement.Attribute("TonicRelativeInput")) != null)
                ots.TonicRelativeInput = bool.Parse(tonicRelativeInput.Value);

            return ots;


        }

        #endregion
    }
}
