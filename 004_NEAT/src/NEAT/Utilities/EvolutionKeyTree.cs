using System;
using System.Collections.Generic;
using PrinoZa.IntervalTrees;
using IntervalTreeLib;

namespace NEAT.Utilities
{
    /// <summary>
    /// This is a type of interval tree that is bounded on above and below, and 
    /// keeps track of the largest interval for quicker evolution.
    /// </summary>
    public class EvolutionKeyTree : TimeIntervalTree<Int32>
    {
        /// <summary>
        /// The largest element seen in the tree.
        /// </summary>
        public double MaxInterval { get { return maxInterval; } }
        /// <summary>
        /// Starts at double.MinValue so that the first split always replaces it with that split's
        /// end.
        /// </summary>
        private double maxInterval = double.MinValue;

        /// <summary>
        /// Stores a max interval.
        /// </summary>
        /// <param name="writer"></param>
        public override void WriteXml(System.Xml.XmlWriter writer)
        {
            // The attribute is written before the base class writes its content, because
            // attributes must come before any child content on the element.
            writer.WriteAttributeString("MaxInterval", System.Xml.XmlConvert.ToString(maxInterval));
            base.WriteXml(writer);
        }
        public override void ReadXml(System.Xml.XmlReader reader)
        {
            // This attribute is read before the base class moves the reader on past the element's
            // attributes.
            reader.MoveToAttribute("MaxInterval");
            maxInterval = reader.ReadContentAsDouble();
            base.ReadXml(reader);
        }
        /// <summary>
        /// Will split the population by primarily hijacking from the previous population, but when multiple populations are split,
        /// it will remove the populations that are completely covered.
        /// 
        /// It will also update the max element in the tree.
        /// </summary>
        /// <param name="insertSplitKey"></param>
        /// <param name="startInsert"></param>
        /// <param name="endInsert"></param>
        public new bool split(Int32 insertSplitKey, double startInsert, double endInsert)
        {
            // The maximum is raised before any check, so it grows even when this split is refused
            // and returns false.
            maxInterval = Math.Max(maxInterval, endInsert);
            bool retVal = true;
            List<Interval<int, double>> removeElements = GetIntervals(startInsert, endInsert);
            // More than two overlapping intervals means at least one would lie wholly inside the
            // new range. That split is refused and the tree is left unchanged.
            if (removeElements.Count > 2)
            {
                Console.WriteLine("Tried to split a population over 3 existing populations (i.e. you completely overlapped one");
                return false; //probably don't want to do this, but not horrible
            }
            if (removeElements.Count == 0) //Easy case
                AddInterval(startInsert, endInsert, insertSplitKey);
            else
            {
                if (removeElements.Count == 1)
                {
                    Interval<Int32, double> removeInterval = removeElements[0];

                    // The new range lies inside a single interval. That interval is cut to end at
                    // startInsert, and its tail is added back under the same key. For example,
                    // with [0,10] and an insert of [3,5], the result is [0,3] and [5,10], and then
                    // [3,5] is added below.
                    if (removeInterval.Contains(startInsert) && removeInterval.Contains(endInsert)) //Have to split in 2...
                    {
                        double saveEnd = removeInterval.End;
                        SingleChangeInterval(removeInterval, removeInterval.Start, startInsert);
                        AddInterval(endInsert, saveEnd, removeInterval.Data);
                    }
                    else //Just shorten on start or end
                    {
                        // Partial overlap: keep the side of the old interval that lies outside the
                        // new range.
                        if (startInsert > removeInterval.Start)
                            SingleChangeInterval(removeInterval, removeInterval.Start, startInsert);
                        else if (endInsert < removeInterval.End)
                            SingleChangeInterval(removeInterval, endInsert, removeInterval.End);
                        else //wholly covered by the new range
                            RemoveInterval(removeInterval);
                    }
                }
                else //two interval overlapping
                {
                    foreach (Interval<Int32, double> removeInterval in removeElements)
                    {
                        
                        // Intervals wholly inside the new range are removed. Intervals crossing
                        // one edge are trimmed back to that edge.
                        if (removeInterval.Start >= startInsert && removeInterval.End <= endInsert)
                        {
                            Console.WriteLine("Deleting Evolution Split");
                            RemoveInterval(removeInterval);
                        }
                        else if (removeInterval.Start < startInsert && removeInterval.End > startInsert)
                            SingleChangeInterval(removeInterval, removeInterval.Start, startInsert);
                        else if (removeInterval.Start < endInsert && removeInterval.End > endInsert)
                            SingleChangeInterval(removeInterval, endInsert, removeInterval.End);
                        else
                        {
                            Console.WriteLine("Splitt error: dunno what this is- SIstart: " + removeInterval.Start + " SIend: " + removeInterval.End + " startins: " + startInsert + " endins: " + endInsert);
                            return false;
                        }
                    }
                }
                // Added only after trimming, so the new range does not overlap the intervals it
                // touched.
                AddInterval(startInsert, endInsert, insertSplitKey);
            }
            return retVal;
        }
    }
}
