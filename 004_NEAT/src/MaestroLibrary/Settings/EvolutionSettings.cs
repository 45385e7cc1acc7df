/*
 * Holds the settings one evolution breeds with, and writes them to or reads them from the
 * attributes of one EvolutionSettings element. Callers can set only the two hold flags and the
 * mutation rate. Those setters raise PropertyChanged, so bound views follow each change.
 * Recurrence, minimum pitch variance and the two instrument counts have no public setters, so they
 * change only through ReadXml. XmlConvert writes every value in a culture-independent form, which
 * the reader's ReadContentAs methods parse back.
 */
using System.ComponentModel;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace MaestroLibrary.Settings
{
    /// <summary>
    /// Per-evolution breeding settings. HoldPitchEvolution, HoldRhythmEvolution and MutationRate
    /// are bound two-way by name, so each setter raises PropertyChanged.
    /// </summary>
    public class EvolutionSettings : IXmlSerializable, INotifyPropertyChanged
    {
        private bool holdPitchEvolution = false;
        private bool holdRhythmEvolution = false;
        // 0.1 matches the mutation constants a new evolution starts with.
        private double mutationRate = 0.1;
        private bool allowRecurrence = false;
        // One semitone on the 0..1 note scale. The pre-birth rating divides by it, so it must be
        // above 0.
        private double minimumPitchVariance = 1.0 / 127.0;
        /// <summary>
        /// Each network starts with one instrument; ReadXml is the only place these counts are
        /// replaced.
        /// </summary>
        private int pitchInstrumentCount = 1;
        private int rhythmInstrumentCount = 1;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// With no subscriber the event is null, so the check skips raising it.
        /// </summary>
        private void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        public bool HoldPitchEvolution
        {
            get { return holdPitchEvolution; }
            set
            {
                holdPitchEvolution = value;
                OnPropertyChanged("HoldPitchEvolution");
            }
        }
        public bool HoldRhythmEvolution
        {
            get { return holdRhythmEvolution; }
            set
            {
                holdRhythmEvolution = value;
                OnPropertyChanged("HoldRhythmEvolution");
            }
        }
        public double MutationRate
        {
            get { return mutationRate; }
            set
            {
                mutationRate = value;
                OnPropertyChanged("MutationRate");
            }
        }
        public bool AllowRecurrence
        {
            get { return allowRecurrence; }
        }
        public double MinimumPitchVariance
        {
            get { return minimumPitchVariance; }
        }
        public int PitchInstrumentCount
        {
            get { return pitchInstrumentCount; }
        }
        public int RhythmInstrumentCount
        {
            get { return rhythmInstrumentCount; }
        }

        /// <summary>
        /// Returns a new instance on each call, with the field defaults above and no subscribers.
        /// </summary>
        public static EvolutionSettings DefaultEvolutionSettings()
        {
            return new EvolutionSettings();
        }

        /// <summary>
        /// The copy has no PropertyChanged subscribers.
        /// </summary>
        public EvolutionSettings Clone()
        {
            // The initializer assigns the fields directly rather than the properties, so copying
            // raises no PropertyChanged.
            return new EvolutionSettings()
            {
                holdPitchEvolution = this.holdPitchEvolution,
                holdRhythmEvolution = this.holdRhythmEvolution,
                mutationRate = this.mutationRate,
                allowRecurrence = this.allowRecurrence,
                minimumPitchVariance = this.minimumPitchVariance,
                pitchInstrumentCount = this.pitchInstrumentCount,
                rhythmInstrumentCount = this.rhythmInstrumentCount
            };
        }

        public XmlSchema GetSchema() { return null; }

        public void WriteXml(XmlWriter writer)
        {
            writer.WriteStartElement("EvolutionSettings");
            writer.WriteAttributeString("HoldPitchEvolution", XmlConvert.ToString(holdPitchEvolution));
            writer.WriteAttributeString("HoldRhythmEvolution", XmlConvert.ToString(holdRhythmEvolution));
            // XmlConvert uses the invariant culture, so 0.1 is written as 0.1 with a dot on any
            // locale and reads back the same way; booleans are written as true or false.
            writer.WriteAttributeString("MutationRate", XmlConvert.ToString(mutationRate));
            writer.WriteAttributeString("AllowRecurrence", XmlConvert.ToString(allowRecurrence));
            writer.WriteAttributeString("MinimumPitchVariance", XmlConvert.ToString(minimumPitchVariance));
            writer.WriteAttributeString("PitchInstrumentCount", XmlConvert.ToString(pitchInstrumentCount));
            writer.WriteAttributeString("RhythmInstrumentCount", XmlConvert.ToString(rhythmInstrumentCount));
            writer.WriteEndElement();
        }

        /// <summary>
        /// Expects the reader on the EvolutionSettings element with every attribute present.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            reader.MoveToAttribute("HoldPitchEvolution");
            // The three bound values are set through their properties, so a view bound to this
            // object sees the loaded values at once. The other four have no setters and are
            // written to their fields.
            HoldPitchEvolution = reader.ReadContentAsBoolean();
            reader.MoveToAttribute("HoldRhythmEvolution");
            HoldRhythmEvolution = reader.ReadContentAsBoolean();
            reader.MoveToAttribute("MutationRate");
            // ReadContentAsDouble throws when the attribute text is not a number in XML format.
            MutationRate = reader.ReadContentAsDouble();
            reader.MoveToAttribute("AllowRecurrence");
            allowRecurrence = reader.ReadContentAsBoolean();
            reader.MoveToAttribute("MinimumPitchVariance");
            // The value read here replaces the one-semitone default without any range check.
            minimumPitchVariance = reader.ReadContentAsDouble();
            reader.MoveToAttribute("PitchInstrumentCount");
            // ReadContentAsInt throws for text that is not an integer, such as 1.5.
            pitchInstrumentCount = reader.ReadContentAsInt();
            reader.MoveToAttribute("RhythmInstrumentCount");
            rhythmInstrumentCount = reader.ReadContentAsInt();
        }
    }
}
