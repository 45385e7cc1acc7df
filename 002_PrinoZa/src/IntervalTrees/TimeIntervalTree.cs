/*
 * Defines interval-tree types keyed by double times, and a note tree that returns copies of the
 * notes found in a time window, trimmed to that window. Both query methods call
 * GetIntervals(start, end) and clone each hit, so only the clones are changed. Each clone's Start
 * is clamped into [start, end] and its End into [its new Start, end].
 * GetShortenedNoOverlapIntervals also sorts the copies by start and cuts each one's end at the
 * next one's start, while GetIntervalsShortened keeps the query's order and any overlaps.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Xml.Serialization;
using IntervalTreeLib;

namespace PrinoZa.IntervalTrees
{
    /// <summary>
    /// Maps an integer key to one note interval with double times; it has no members of its own.
    /// </summary>
    public class PointSensorData : Dictionary<Int32, Interval<NoteEvent, double>>
    {
    }
    /// <summary>
    /// Interval tree whose bounds are doubles and whose values are of type T.
    /// </summary>
    [Serializable]
    public class TimeIntervalTree<T> : IntervalTree<T, double> { }

    /// <summary>
    /// Tree of NoteEvent intervals; XmlRoot gives it the element name NoteIntervalTree when written
    /// with XmlSerializer.
    /// </summary>
    [Serializable]
    [XmlRoot("NoteIntervalTree")]
    public class TimelessIntervalTree : TimeIntervalTree<NoteEvent>
    {
        /// <summary>
        /// Returns val limited to [lower, upper]: clamp(12, 0, 10) gives 10 and clamp(-1, 0, 10)
        /// gives 0; if lower exceeds upper the result is lower.
        /// </summary>
        private Double clamp(Double val, Double lower, Double upper)
        {
            return Math.Max(lower, Math.Min(val, upper));
        }

        /// <summary>
        /// This is designed to for playback so that y
        /// ou can have notes that play back without 
        /// overlapping / playing one on top of the 
        /// other, ending a note early if need dbe 
        /// but still having it sound. 
        /// </summary>
        /// <param name="start">Start Time</param>
        /// <param name="end">End Time</param>
        /// <returns></returns>
        public List<Interval<NoteEvent, Double>> GetShortenedNoOverlapIntervals(double start, double end)
        {
            var intervals = GetIntervals(start, end);
            List<Interval<NoteEvent, Double>> newIntervals = new List<Interval<NoteEvent, double>>(intervals.Count);

            Interval<NoteEvent, Double> last = null;
            // Sorting by Start lets each clone be cut by the one after it, and a clone is clamped
            // when it stops being last or after the loop; hits [0,5] and [3,8] queried over [1,10]
            // give [1,3] and [3,8].
            foreach (var i in intervals.OrderBy(x => x.Start))
            {
                if (last == null)
                {
                    var newInterval = i.Clone();
                    newInterval.Start = clamp(newInterval.Start, start, end);
                    newInterval.End = clamp(newInterval.End, newInterval.Start, end);
                    newIntervals.Add(newInterval);
                    last = newInterval;
                }
                else
                {
                    // Only an overlap shortens the previous note; a gap between two notes is kept.
                    if (last.End > i.Start)
                    {
                        last.End = i.Start; // Shorten it early
                    }
                    last.Start = clamp(last.Start, start, end);
                    last.End = clamp(last.End, last.Start, end);
                    var newInterval = i.Clone();
                    newIntervals.Add(newInterval);
                    last = newInterval;
                }
            }
            if (last != null)
            {
                last.Start = clamp(last.Start, start, end);
                last.End = clamp(last.End, last.Start, end);
            }
            return newIntervals;
        }
        public List<Interval<NoteEvent, Double>> GetIntervalsShortened(double start, double end)
        {
            var intervals = GetIntervals(start, end);
            List<Interval<NoteEvent, Double>> newIntervals = new List<Interval<NoteEvent, double>>(intervals.Count);

            Interval<NoteEvent, Double> newInterval;
            // Overlapping hits stay overlapping and only the window edges cut them, so [-2,4]
            // queried over [0,10] becomes [0,4].
            foreach (var i in intervals)
            {
                newInterval = i.Clone();
                newInterval.Start = clamp(newInterval.Start, start, end);
                newInterval.End = clamp(newInterval.End, newInterval.Start, end);
                newIntervals.Add(newInterval);
            }
            return newIntervals;
        }
    }
}
