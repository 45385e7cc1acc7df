using System;
using System.Collections.Generic;
using System.Linq;
using PrinoZa.IntervalTrees;
using System.Windows.Controls;
using System.Windows;
using System.Xml.Schema;
using System.Xml.Serialization;
using PrinoZa.Base;
using IntervalTreeLib;


namespace PrinoZa
{
    /// <summary>
    /// An extension of the IntervalTree class for note events.
    /// </summary>
    public class EventIntervalList : IntervalTreeLib.IntervalTree<NoteEvent, double>, iKeyObject
    {

        /// <summary>
        /// Cached extremes start inverted (127 and 0) so the first real voice note replaces them.
        /// They only widen, so removing notes never shrinks MinNote or MaxNote.
        /// </summary>
        double lastMin = 127, lastMax = 0;
        public double ListRange
        {
            get
            {
                // Throws when the list has no voice notes, since Max over an empty sequence fails.
                return Intervals.Where(x => x.Data.NoteType == NoteType.Voice).Max(x => x.Data.Note) - MinNote;
            }
        }
        public double MinNote
        {
            get
            {
                // With no voice notes, the last cached value or the starting 127 is returned.
                if (Intervals.Count(x => x.Data.NoteType == NoteType.Voice) == 0) return lastMin;
                lastMin = Math.Min(lastMin, Intervals.Where(x => x.Data.NoteType == NoteType.Voice).Min(x => x.Data.Note));
                return lastMin;
            }
        } //Min of all interval notes (note value of voice is the same as the value of noteevent, since it is set in the constructor.
        public double MaxNote
        {
            get
            {
                if (Intervals.Count(x => x.Data.NoteType == NoteType.Voice) == 0) return lastMax;
                lastMax = Math.Max(lastMax, Intervals.Where(x => x.Data.NoteType == NoteType.Voice).Max(x => x.Data.Note));
                return lastMax;
            }
        } //Max of all intervals note values (note value of voice is the same as the value of noteevent, since it is set in the constructor.

        public EventIntervalList() : base() { }
        public EventIntervalList(List<Interval<NoteEvent, double>> intervalList)
        {
            foreach (var interval in intervalList)
                this.AddInterval(interval);
        }

        /// <summary>
        /// Splits [startTime, endTime] evenly, one interval per value. Four events over 0..8 give
        /// 0-2, 2-4, 4-6 and 6-8. The intervals go straight into Intervals, not through
        /// AddInterval.
        /// </summary>
        public EventIntervalList(double[] events, double startTime, double endTime)
        {
            double count = events.Length;

            double range = endTime - startTime;
            List<Interval<NoteEvent, double>> myIL = new List<Interval<NoteEvent, double>>();
            for (int i = 0; i < events.Length; i++)
            {
                Intervals.Add(
                    new Interval<NoteEvent, double>
                    (startTime + ((double)i) / count * range,
                     startTime + ((double)(i + 1)) / count * range,
                      new NoteEvent(events[i], 1)));
            }
        }

        public void AddEventIntervalList(EventIntervalList evl)
        {
            foreach (Interval<NoteEvent, double> j in evl.Intervals)
                this.AddInterval(j);
        }

        /// <summary>
        /// Returns a double array with length of input resolution, which contains the state of the eventIntervalList at each point.
        /// </summary>
        /// <param name="start"></param>
        /// <param name="end"></param>
        /// <param name="resolution"></param>
        /// <returns></returns>
        public double[] ToDouble(double start, double end, int resolution, double defaultValue)
        {
            double[] r = new double[resolution];
            double normalAmount = 1 / (end - start);
            int startIndex, endIndex;
            // temphighest is tracked but never read.
            int temphighest = resolution;
            for (int j = 0; j < resolution; j++)
                r[j] = defaultValue;
            // Sorted by start so later-starting intervals overwrite earlier ones where they
            // overlap.
            foreach (var interval in Intervals.OrderBy(x => x.Start))
            {
                // Maps time to an index. With start 0, end 10 and resolution 100, time 2.5 gives
                // index 25. Intervals before start get negative indices and are clamped below.
                startIndex = (int)Math.Round((interval.Start - start) * normalAmount * resolution);
                endIndex = (int)Math.Round((interval.End - start) * normalAmount * resolution);
                // Intervals beginning at or past the end of the window add nothing.
                if (startIndex >= resolution)
                {
                    continue;
                }
                if (startIndex < temphighest) temphighest = startIndex;
                startIndex = Math.Max(0, startIndex);
                endIndex = Math.Min(endIndex, resolution);

                for (int j = startIndex; j < endIndex; j++)
                    r[j] = interval.Data.Note;
            }
            return r;
        }

        /// <summary>
        /// Returns an array that falls from 1 towards 0 across each interval.
        /// </summary>
        /// <param name="start"></param>
        /// <param name="end"></param>
        /// <param name="resolution"></param>
        /// <returns></returns>
        public double[] ToSpikedDouble(double start, double end, int resolution)
        {
            // Indices not covered by any interval stay 0.
            double[] r = new double[resolution];
            double normalAmount = 1 / (end - start);
            int startIndex, endIndex;
            foreach (var interval in Intervals.OrderBy(x => x.Start))
            {
                startIndex = (int)Math.Round((interval.Start - start) * normalAmount * resolution);
                endIndex = (int)Math.Round((interval.End - start) * normalAmount * resolution);
                if (startIndex >= resolution)
                {
                    continue;
                }

                startIndex = Math.Max(0, startIndex);
                endIndex = Math.Min(endIndex, resolution);
                double totalDuration = interval.End - interval.Start;
                for (int j = startIndex; j < endIndex; j++)
                {
                    // The sample time for index j; the range test drops samples that rounding
                    // pushed outside the interval.
                    double curTime = start + ((double)j) / resolution * (end - start);
                    if (curTime < interval.Start || curTime > interval.End)
                        continue;
                    // Falls linearly from 1 at the interval start to 0 at its end. A zero-length
                    // interval divides by zero here.
                    double t = 1 - (curTime - interval.Start) / totalDuration;
                    
                    r[j] = t;
                }
            }
            return r;
        }


        #region iKeyObject
        int uniqueKey = 0;
        public int UniqueKey
        {
            get { return uniqueKey; }
            set { uniqueKey = value; }
        }
        #endregion

        #region iDisplayData
        //============================Display Data Interface===========================

        public void Add(Interval<NoteEvent, double> tempInterval)
        {
            this.AddInterval(tempInterval);
        }

        public void AddRange(IList<Interval<NoteEvent, double>> dList)
        {
            foreach (var d in dList)
                AddInterval(d);
        }
        #endregion
    }
}
