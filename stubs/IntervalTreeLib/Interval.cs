// Stand-in for the unavailable IntervalTreeLib library, written from this repo's callers.

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace IntervalTreeLib
{
    /// <summary>
    /// A range from Start to End carrying one piece of data. Equality is by reference, so
    /// intervals can serve as dictionary keys.
    /// </summary>
    public class Interval<T, D> : IXmlSerializable where D : struct, IComparable<D>
    {
        public D Start { get; set; }
        public D End { get; set; }
        public T Data { get; set; }

        /// <summary>
        /// Ids of whatever produced this interval; null until a caller sets it.
        /// </summary>
        public List<string> uuids { get; set; }

        public Interval()
        {
        }

        public Interval(D start, D end, T data)
        {
            Start = start;
            End = end;
            Data = data;
        }

        /// <summary>
        /// True when the point lies strictly inside the interval, not on either end.
        /// </summary>
        public bool Contains(D point)
        {
            return Start.CompareTo(point) < 0 && End.CompareTo(point) > 0;
        }

        /// <summary>
        /// A shallow copy: the clone shares Data and the uuids list with this interval.
        /// </summary>
        public Interval<T, D> Clone()
        {
            return (Interval<T, D>)MemberwiseClone();
        }

        #region IXmlSerializable

        public XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// Writes Start, End and Data as attributes of the current element.
        /// </summary>
        public void WriteXml(XmlWriter writer)
        {
            writer.WriteAttributeString("Start", Format(Start));
            writer.WriteAttributeString("End", Format(End));
            if (Data != null)
                writer.WriteAttributeString("Data", Format(Data));
        }

        /// <summary>
        /// Reads the attributes of the current element; the reader is left on that element.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            Start = Parse<D>(reader.GetAttribute("Start"));
            End = Parse<D>(reader.GetAttribute("End"));
            string data = reader.GetAttribute("Data");
            Data = data == null ? default(T) : Parse<T>(data);
        }

        static string Format(object value)
        {
            if (value is double)
                return XmlConvert.ToString((double)value);
            if (value is float)
                return XmlConvert.ToString((float)value);
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        static V Parse<V>(string text)
        {
            if (typeof(V) == typeof(double))
                return (V)(object)XmlConvert.ToDouble(text);
            if (typeof(V) == typeof(float))
                return (V)(object)XmlConvert.ToSingle(text);
            return (V)Convert.ChangeType(text, typeof(V), CultureInfo.InvariantCulture);
        }

        #endregion
    }
}
