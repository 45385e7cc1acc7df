/*
 * Interval trees over a double timeline. The tempo tree adds a MIDI division and a song length,
 * carries them through XML as attributes, and can cut out a time window and re-base it.
 */
using System;
using System.Linq;
using PrinoZa.TimelessData;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.Windows;
using System.Windows.Controls;
using IntervalTreeLib;

namespace PrinoZa.IntervalTrees
{
    public class TempoIntervalTree : TimeIntervalTree<double>
    {
        public double SingleTempo { get; set; }
        public double MidiDivision { get; set; }
        public double SongLength { get; set; }

        public override void WriteXml(XmlWriter writer)
        {
            // The attributes are written before the base writes the tree's own content, and
            // ReadXml reads them back by the same names.
            writer.WriteAttributeString("MidiDivision", XmlConvert.ToString(MidiDivision));
            writer.WriteAttributeString("SongLength", XmlConvert.ToString(SongLength));
            base.WriteXml(writer);
        }

        public override void ReadXml(XmlReader reader)
        {

            reader.MoveToAttribute("MidiDivision");
            MidiDivision = reader.ReadContentAsDouble();
            reader.MoveToAttribute("SongLength");
            SongLength = reader.ReadContentAsDouble();
            base.ReadXml(reader);
        }

        /// <summary>
        /// Get a TempoIntervalTree with the desired range, re-framed from start to end.
        /// Particularly useful for reframing a tempo tree to start at 0.
        /// </summary>
        /// <param name="start"></param>
        /// <param name="end"></param>
        /// <returns></returns>
        public TempoIntervalTree ShortenedTempoTree(double start, double end, double partialOffset = 0)
        {
            TempoIntervalTree r = new TempoIntervalTree();
            // Each overlapping interval is clipped to [start, end] and moved so that start lands
            // at partialOffset, keeping its tempo value: an interval 80-200 cut to 100-150 with
            // offset 0 becomes 0-50.
            foreach (var i in GetIntervals(start, end))
                r.AddInterval(new Interval<double, double>(Math.Max(i.Start, start) - start + partialOffset, Math.Min(i.End, end) - start + partialOffset, i.Data));
            // The header values are copied so the new tree writes the same attributes.
            r.SongLength = this.SongLength;
            r.MidiDivision = this.MidiDivision;
            return r;
        }

    }

    public class DoubleIntervalTree : TimeIntervalTree<double>
    { }

    /// <summary>
    /// Interval with double bounds and a double payload.
    /// </summary>
    public class DoubleInterval : Interval<double, double>
    {
        public DoubleInterval(double start, double end, double data) : base(start, end, data)
        {
        }
    }

    public class MidiEventList : IntervalTreeLib.IntervalTree<Toub.Sound.Midi.MidiEvent, double>
    { }

}
