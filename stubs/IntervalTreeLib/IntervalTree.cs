// Stand-in for the unavailable IntervalTreeLib library, written from this repo's callers.

using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace IntervalTreeLib
{
    /// <summary>
    /// A set of intervals kept in a list ordered by Start, queried by linear scans. Callers may
    /// add to or edit Intervals directly; queries always read the list as it is, and Build()
    /// restores the order.
    /// </summary>
    [Serializable]
    public class IntervalTree<T, D> : IXmlSerializable where D : struct, IComparable<D>
    {
        List<Interval<T, D>> intervals = new List<Interval<T, D>>();

        public List<Interval<T, D>> Intervals
        {
            get { return intervals; }
        }

        public IntervalTree()
        {
        }

        #region Changes

        /// <summary>
        /// Inserts the interval after every interval that starts at or before it.
        /// </summary>
        public virtual void AddInterval(Interval<T, D> interval)
        {
            int i = intervals.Count;
            while (i > 0 && intervals[i - 1].Start.CompareTo(interval.Start) > 0)
                i--;
            intervals.Insert(i, interval);
        }

        public void AddInterval(D start, D end, T data)
        {
            AddInterval(new Interval<T, D>(start, end, data));
        }

        public void RemoveInterval(Interval<T, D> interval)
        {
            intervals.Remove(interval);
        }

        /// <summary>
        /// Moves the interval, which stays the same object, to the new start and end.
        /// </summary>
        public void SingleChangeInterval(Interval<T, D> interval, D start, D end)
        {
            bool held = intervals.Remove(interval);
            interval.Start = start;
            interval.End = end;
            if (held)
                AddInterval(interval);
        }

        /// <summary>
        /// Puts the intervals back in Start order after direct edits, keeping the order of equal
        /// starts.
        /// </summary>
        public void Build()
        {
            var sorted = intervals.OrderBy(x => x.Start).ToList();
            intervals.Clear();
            intervals.AddRange(sorted);
        }

        #endregion

        #region Queries

        /// <summary>
        /// Intervals touching the point, both ends included.
        /// </summary>
        public List<Interval<T, D>> GetIntervals(D point)
        {
            return GetIntervals(point, StubMode.All);
        }

        public List<Interval<T, D>> GetIntervals(D point, StubMode mode)
        {
            switch (mode)
            {
                case StubMode.Est:
                    var running = intervals.Where(x => StartsBy(x, point) && x.End.CompareTo(point) > 0).ToList();
                    if (running.Count > 0)
                        return running;
                    var before = intervals.Where(x => StartsBy(x, point)).ToList();
                    if (before.Count > 0)
                    {
                        D latest = before.Max(x => x.Start);
                        return before.Where(x => x.Start.CompareTo(latest) == 0).ToList();
                    }
                    return intervals.Count == 0 ? new List<Interval<T, D>>() : new List<Interval<T, D>> { intervals.OrderBy(x => x.Start).First() };
                case StubMode.StartEnd:
                    return intervals.Where(x => StartsBy(x, point) && x.End.CompareTo(point) > 0).ToList();
                case StubMode.IncludeAll:
                    return intervals.Where(x => StartsBy(x, point) && (x.End.CompareTo(point) > 0 || x.End.CompareTo(x.Start) == 0 && x.Start.CompareTo(point) == 0)).ToList();
                default:
                    return intervals.Where(x => StartsBy(x, point) && x.End.CompareTo(point) >= 0).ToList();
            }
        }

        /// <summary>
        /// Intervals sharing part of the range from start to end, where an interval merely
        /// touching one end does not count. A zero-length interval counts when it lies at or after
        /// start and before end.
        /// </summary>
        public List<Interval<T, D>> GetIntervals(D start, D end)
        {
            return intervals.Where(x => Overlaps(x, start, end)).ToList();
        }

        public List<T> Get(D point)
        {
            return GetIntervals(point).Select(x => x.Data).ToList();
        }

        public List<T> Get(D point, StubMode mode)
        {
            return GetIntervals(point, mode).Select(x => x.Data).ToList();
        }

        public List<T> Get(D start, D end)
        {
            return GetIntervals(start, end).Select(x => x.Data).ToList();
        }

        /// <summary>
        /// The parts of the range from start to end that no interval covers, in order, each as a
        /// new interval carrying the given data.
        /// </summary>
        public List<Interval<T, D>> GetMissingIntervals(D start, D end, T data)
        {
            var missing = new List<Interval<T, D>>();
            D from = start;
            foreach (var x in intervals.Where(x => Overlaps(x, start, end)).OrderBy(x => x.Start))
            {
                if (x.Start.CompareTo(from) > 0)
                    missing.Add(new Interval<T, D>(from, x.Start, data));
                if (x.End.CompareTo(from) > 0)
                    from = x.End;
            }
            if (end.CompareTo(from) > 0)
                missing.Add(new Interval<T, D>(from, end, data));
            return missing;
        }

        static bool StartsBy(Interval<T, D> x, D point)
        {
            return x.Start.CompareTo(point) <= 0;
        }

        static bool Overlaps(Interval<T, D> x, D start, D end)
        {
            if (x.Start.CompareTo(x.End) == 0)
                return x.Start.CompareTo(start) >= 0 && x.Start.CompareTo(end) < 0;
            return x.Start.CompareTo(end) < 0 && x.End.CompareTo(start) > 0;
        }

        #endregion

        #region IXmlSerializable

        public XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// Writes one Interval child element per interval under the current element. Subclasses
        /// write their own attributes first.
        /// </summary>
        public virtual void WriteXml(XmlWriter writer)
        {
            foreach (var interval in intervals)
            {
                writer.WriteStartElement("Interval");
                interval.WriteXml(writer);
                writer.WriteEndElement();
            }
        }

        /// <summary>
        /// Reads the Interval children of the current element, replacing the content. The reader
        /// is left on the element's end tag, or on the element itself when it is empty.
        /// </summary>
        public virtual void ReadXml(XmlReader reader)
        {
            reader.MoveToElement();
            intervals.Clear();
            if (reader.IsEmptyElement)
                return;
            int depth = reader.Depth;
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.EndElement && reader.Depth == depth)
                    break;
                if (reader.NodeType == XmlNodeType.Element && reader.Depth == depth + 1 && reader.Name == "Interval")
                {
                    var interval = new Interval<T, D>();
                    interval.ReadXml(reader);
                    AddInterval(interval);
                }
            }
        }

        #endregion
    }
}
