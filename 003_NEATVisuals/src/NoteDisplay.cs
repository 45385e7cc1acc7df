using System;
using System.Collections.Generic;
using System.Linq;
using NEAT;
using PrinoZa;
using MaestroLibrary.FunctionEvaluation;
using Toub.Sound.Midi;
using MidiLibrary.MusicalInfo;
using IntervalTreeLib;

using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;

namespace NEATVisuals
{
    /// <summary>
    /// One note interval drawn inside a timed display block, as a horizontal line with optional end
    /// dots and prebuilt geometry added to or removed from shared groups.
    /// </summary>
    public class NoteDisplay
    {
        public bool ShowNoteText;

        private double defaultHalfTickHeight = 5;

        private bool addStart;
        private bool addEnd;

        public double NoteHeight { get; set; }
        public double StartPlace { get; set; }
        public double EndPlace { get; set; }
        public string NoteString { get; set; }
        public int NoteIndex { get; set; }
        
        private EllipseGeometry startEllipsePoint;
        private EllipseGeometry endEllipsePoint;
        private LineGeometry lineGeometry;

        private List<LineGeometry> tickList = new List<LineGeometry>();

        public NoteDisplay(  Interval<PrinoZa.NoteEvent, double> noteEvent,
            double tickStart, double tickEnd, double displayWidth, double displayHeight, double tickOffset, double minRange, double range, GenotypeNetworkType gnt, bool whatNetworkSees)
        {
            // A zero tick range makes the proportions infinite or NaN, so tickEnd must exceed
            // tickStart.
            double tickRange = tickEnd - tickStart;
            ShowNoteText = (gnt == GenotypeNetworkType.Pitch); //whether or not to show the note text, based on the network type

            //start and end based on the proportions within the tick range
            double startProportion = noteEvent.Start - tickStart;
            startProportion /= tickRange;
            // Only the start is clamped at 0 and only the end at 1, so a note entirely outside the
            // block still yields a line past one edge.
            if (startProportion < 0) startProportion = 0;

            double endProportion = noteEvent.End - tickStart;
            endProportion /= tickRange;
            if (endProportion > 1) endProportion = 1;

            //note height is based on the value, related to the range, adjusted a little so that all notes show up
            double noteLevel = (noteEvent.Data.Note - minRange)/range;
            // Maps the note level into 10%..95% of the height, so the lowest note stays above the
            // bottom edge; with height 100 and level 0.5 the height is 52.5.
            NoteHeight = (.10 + noteLevel * .85) * displayHeight;
            StartPlace = displayWidth * startProportion;
            EndPlace = displayWidth * endProportion;
            if (StartPlace < 0) StartPlace = 0;
            if (EndPlace > displayWidth) EndPlace = displayWidth;

            // Here Data.Note is treated as a normalized 0..1 value, scaled by the note range or
            // the midi span.
            int validNoteRange = GenotypeActivator.noteRange;
            if (whatNetworkSees && ShowNoteText)
            { //note value is based on note value rounded in the music note range,
                // only if the network sees the note text.
                NoteIndex = ((int)Math.Round((((double)(validNoteRange - 1)) * noteEvent.Data.Note))) % validNoteRange;
            }
            else if (whatNetworkSees && !ShowNoteText)
            {//note value is based on standard midi note value.  A network that sees note text but does not show it
                //uses this case
                NoteIndex = (int)Math.Round(126.0 * noteEvent.Data.Note);
            }
            else if (!whatNetworkSees && !ShowNoteText)
            { //network does not see note text and determines notes with a *special* or *kind of different* genetic scheme
                // The midi note on the same 0..126 scale as above, so NoteString and the index
                // label both find an entry.
                NoteIndex = (int)Math.Round(126.0 * noteEvent.Data.Note);
            }
            else
            {
                // Example: a Note of 0.5 gives round(63.5) = 64 (round half to even), and 64 % 12
                // = 4.
                NoteIndex = (int)Math.Round(127.0 * noteEvent.Data.Note) % 12;
            }
            // For the first three cases NoteIndex can exceed 11, so the modulo keeps the lookup
            // within twelve names.
            NoteString = MusicalKeys.Notes[NoteIndex % 12];

            //start and end elipses are only added if the note start/end does not coincide wiht the start/end of the display block
            if (noteEvent.Start > tickStart)
            {
                startEllipsePoint = new EllipseGeometry(new Point(StartPlace, displayHeight - NoteHeight), 3, 3);
                addStart = true;
            }
            if (noteEvent.End < tickEnd)
            {
                addEnd = true;
                endEllipsePoint = new EllipseGeometry(new Point(EndPlace, displayHeight - NoteHeight), 3, 3);
            }

            // The y coordinate is flipped because WPF's y axis grows downward, so higher notes sit
            // nearer the top.
            lineGeometry = new LineGeometry(new Point(StartPlace, displayHeight - NoteHeight), new Point(EndPlace, displayHeight - NoteHeight));
        }

        /// <summary>
        /// Adds vertical ticks across the full height at every multiple of offsetAmount after
        /// sTime, placed relative to sTime over sectionLength; offsetAmount must be positive or the
        /// loop never advances.
        /// </summary>
        public static void repeatingLineGroup(List<LineGeometry> tickGroup, double sTime, double offsetAmount, double sectionLength, double width, double height)
        {
            // Snaps down to the previous multiple, e.g. sTime 250 with offset 100 starts at 200;
            // the int cast overflows for very large ratios.
            double curTime = (int)Math.Floor((sTime / offsetAmount))*offsetAmount;
            double curX = (curTime - sTime) / sectionLength * width;
            while (curX < width)
            {
                // Strictly greater, so no tick is drawn at the block's own start.
                if (curTime > sTime) tickGroup.Add(new LineGeometry(new Point(curX, 0), new Point(curX, height)));
                curTime +=offsetAmount;
                curX = (curTime - sTime) / sectionLength * width;
            }
        }
        /// <summary>
        /// Adds a group of lines starting at 'time startTime' to the geometry group.  They are a fixed distance apart, each 'offsetAmount'
        /// apart from the one before.  They start at the container-relative x position (width*(startTime - absStartTime)/sectionLength),
        /// and they end at the endwidth which is also a container-relative x position.  startHeight and endHeight are self explanatory
        /// </summary>
        /// <param name="tickGroup">the lines add line geometry objects to this tickGroup</param>
        /// <param name="absStartTime">the abs time the container starts at.  Needed for placement of the lines.</param>
        /// <param name="startTime">the time to start making the lines off of</param>
        /// <param name="offsetAmount">the time,distance that lines should be from each other, in milliseconds</param>
        /// <param name="sectionLength">the length of the entire section, in ms</param>
        /// <param name="width">the width of the container</param>
        /// <param name="endWidth">the width, in container-relative x position, to stop</param>
        /// <param name="startHeight">the height, in container-relative y position, to start the lines</param>
        /// <param name="endHeight">the height, in container-relative y position, to end the lines</param>
        public static void repeatingLineGroup(List<LineGeometry> tickGroup,double absStartTime, double startTime, double offsetAmount, double sectionLength, double width, double endWidth, double startHeight, double endHeight)
        {
            // Snaps to a multiple of offsetAmount at or below startTime; positions are measured
            // from absStartTime, not startTime.
            double curTime = (int)Math.Floor((startTime / offsetAmount)) * offsetAmount;
            double curX = (curTime - absStartTime) / sectionLength * width;
            while (curX < endWidth)
            {
                if (curTime > startTime)
                {
                    // Ticks before the container's left edge are skipped but still advance the
                    // loop.
                    if (curX >= 0) tickGroup.Add(new LineGeometry(new Point(curX, startHeight), new Point(curX, endHeight)));
                }
                curTime += offsetAmount;
                curX = (curTime - absStartTime) / sectionLength * width;
            }
        }
        /// <summary>
        /// Adds scaled elipses (width is global) to a given noteGroup, to be rendered by a visual brush.
        /// Also adds the ticks.  Call both this and the 'removeNoteFrom(...)' method when changing the visual brush.
        /// Don't forget to call renderVisual() after either of them, depending on which is called last.
        /// </summary>
        public void addNoteTo(GeometryGroup noteGroup, GeometryGroup tickGroup)
        {
            // The flags guard the ellipses, which stay null when no dot was created.
            if (addStart) noteGroup.Children.Add(startEllipsePoint);
            if (addEnd) noteGroup.Children.Add(endEllipsePoint);
            noteGroup.Children.Add(lineGeometry);
            // tickList is never filled in this class, so this loop adds nothing.
            foreach (LineGeometry l in tickList) tickGroup.Children.Add(l);
        }
        /// <summary>
        /// Removes the scaled eclipses (width is global) from the given noteGroup, which should render via a visual brush.
        /// Also removes the generated ticks
        /// </summary>
        public void removeNoteFrom(GeometryGroup noteGroup, GeometryGroup tickGroup)
        {
            // Must mirror addNoteTo so the same geometry instances are removed from the same
            // groups.
            if (addStart) noteGroup.Children.Remove(startEllipsePoint);
            if (addEnd) noteGroup.Children.Remove(endEllipsePoint);
            noteGroup.Children.Remove(lineGeometry);
            foreach (LineGeometry l in tickList) tickGroup.Children.Remove(l);
        }
    }
}
