using System;
using System.Collections.Generic;
using System.Linq;

using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.Xml.Linq;

using MidiLibrary.MusicalInfo;

namespace MaestroLibrary.Settings
{
    public class BinSettings : IXmlSerializable
    {
        private List<double> binProportions;
        private List<double> binSummations;

        public List<double> BinProportions
        {
            get { return binProportions; }
            set { binProportions = value; }
        }
        public List<double> BinSummations
        {
            get { return binSummations; }
            set { binSummations = value; }
        }

        public int BinCount
        {
            get { return binProportions.Count; }
        }

        /// <summary>
        /// Calculates the bin to which the passed value belongs, given these binSettings
        /// </summary>
        /// <param name="value">value to calculate bin of</param>
        /// <returns>The index of the bin the value belongs to</returns>
        public int indexForDouble(double value)
        {
            // With no bins there is no running total to read, so -1 marks that no bin applies.
            if (BinCount == 0) return -1;
            int i = 0;
            double currentBinsMax = binSummations[i];
            // Returns the first bin whose running total is at least the value, e.g. totals 0.25,
            // 0.5, 1.0 with value 0.3 give index 1. Values past the last total fall into the last
            // bin, and values at or below the first total give 0.
            while (currentBinsMax < value && i < binSummations.Count - 1)
            {
                i = i + 1;
                currentBinsMax = binSummations[i];
            }
            return i;
        }

        /// <summary>
        /// Returns a pitch class based on its indexed place in a list of pitches belonging to its key
        /// </summary>
        /// <param name="key">key of the pitch class being requested</param>
        /// <param name="i">index of the requested pitch class</param>
        /// <returns>The adjacent pitch class for the key passed</returns>
        public string noteForIndex(string key, int i)
        {
            string[] notes = MusicalKeys.Keys[key];
            // The modulo wraps indexes past the end of the key's note list, e.g. index 9 in a key
            // of 7 notes gives the third note.
            return notes[i % notes.Length];
        }

        /// <summary>
        /// Resets the bin summations to correspond to the current bin proportions
        /// </summary>
        public void resetBinSummations()
        {
            // Rebuilds the list from scratch, so it always has exactly one entry per proportion
            // and any earlier summations are discarded.
            binSummations = new List<double>(binProportions.Count);

            double moving_summation = 0.0d;
            // Each entry is the sum of all proportions up to and including that bin, e.g.
            // proportions 0.2, 0.3, 0.5 give 0.2, 0.5, 1.0.
            for (int i = 0; i < binProportions.Count; i++)
            {
                moving_summation += binProportions[i];
                binSummations.Add(moving_summation);
            }
        }

        /// <summary>
        /// Constructor allows for setting bin proportions, but not bin summations, as bin summations are directly bound to bin proportions
        /// </summary>
        /// <param name="binProps"></param>
        public BinSettings(List<double> binProps)
        {
            // The list is stored as passed, not copied, so later changes the caller makes to it
            // reach these settings without updating the summations.
            binProportions = binProps;
            this.resetBinSummations();
        }

        /// <summary>
        /// Returns a new bin settings object with a default set of bins
        /// </summary>
        /// <returns></returns>
        public static BinSettings defaultBinSettings()
        {
            List<double> defaultBinProportions = new List<double>();
            
            int binCount = 15;
            for (int i = 0; i < binCount; i++)
            {
                // Fifteen equal bins of 1/15 each, so the last running total is about 1.0.
                defaultBinProportions.Add(1.0d / binCount);
            }
            BinSettings binSettings = new BinSettings(defaultBinProportions);
            return binSettings;
        }

        /// <summary>
        /// Clones this BinSettings object to produce a deep copy with the same state
        /// </summary>
        /// <returns></returns>
        public BinSettings Clone()
        {
            // Copies the proportions so the clone does not share its list with this object;
            // summations are rebuilt by the constructor.
            List<double> newBinProportions = new List<double>(binProportions);
            return new BinSettings(newBinProportions);
        }

        public XmlSchema GetSchema()
        {
            return null;
        }

        public void WriteXml(XmlWriter writer)
        {
            writer.WriteStartElement("BinSettings");
            writer.WriteAttributeString("BinCount", BinCount.ToString());

            string propsString = "";
            for (int i = 0; i < BinProportions.Count; i++)
            {
                // The last proportion gets no trailing separator, so "0.5, 0.5" splits back into
                // exactly two parts.
                if (i == BinProportions.Count - 1)
                    propsString += XmlConvert.ToString(BinProportions[i]);
                else
                    propsString = propsString + XmlConvert.ToString(BinProportions[i]) + ", ";
            }
            writer.WriteAttributeString("BinProportions", propsString);
            writer.WriteEndElement();
        }

        public void GetXML(XElement configElement)
        {
            string propsString = "";
            for (int i = 0; i < BinProportions.Count; i++)
            {
                if (i == BinProportions.Count - 1)
                    propsString = propsString + XmlConvert.ToString(BinProportions[i]);
                else
                    propsString = propsString + XmlConvert.ToString(BinProportions[i]) + ", ";
            }

            configElement.Add(new XAttribute("BinCount", BinCount.ToString()));

            configElement.Add(new XAttribute("BinProportions", propsString));
        }

        public void ReadXml(XmlReader reader)
        {
            reader.MoveToAttribute("BinCount");
            int binCount = reader.ReadContentAsInt();

            reader.MoveToAttribute("BinProportions");
            string propsString = reader.ReadContentAsString();

            string[] propsData = new string[binCount];
            List<double> binProportions = new List<double>(binCount);
            // Splitting on the comma leaves a leading space on later parts, which XmlConvert.ToDouble
            // accepts.
            propsData = propsString.Split(',');
            // Only the first BinCount parts are read, so BinCount must not exceed the number of
            // listed proportions.
            for (int i = 0; i < binCount; i++)
            {
                binProportions.Add(0.0);
                binProportions[i] = XmlConvert.ToDouble(propsData[i].ToString());
            }
            this.binProportions = binProportions;
            // Summations are never read from XML; they are always derived from the loaded
            // proportions.
            resetBinSummations();
        }

        public static BinSettings FromXML(XElement configElement)
        {
            string propsString = "";
            string[] propsData;
            int binCount = 0;

            // Both attributes must be present, since their values are read without a null check.
            binCount = int.Parse(configElement.Attribute("BinCount").Value);

            propsData = new string[binCount];
            List<double> binProportions = new List<double>(binCount);

            propsString = configElement.Attribute("BinProportions").Value;

            //Populate the doubles array by splitting string by comma.
            propsData = propsString.Split(',');
            for (int i = 0; i < binCount; i++)
            {
                binProportions.Add(0.0);
                binProportions[i] = XmlConvert.ToDouble(propsData[i].ToString());
            }

            BinSettings binSettings = new BinSettings(binProportions);
            return binSettings;
        }
    }
}
