/*
 * Draws the notes of one or more event interval lists into a caller-supplied DrawingGroup and
 * indexes them by tick range for later lookup. The constructor turns each voiced interval into a
 * NoteDisplay, adds its shapes to a per-list note and tick group colored by a brush chosen from
 * the list's UniqueKey, and inserts it into the interval tree; it then stacks every drawing into
 * the master group and calls Build. When text is enabled, a one-shot timer later labels each
 * indexed note on the UI thread, respelling sharps as flats for the evolution's key constraint,
 * and fades the labels in. setHighlight moves yellow highlight shapes to the notes under a new
 * play position, and clearDisplay disposes the pending timer.
 */
namespace NEATVisuals
{
    using System;
    using System.Linq;
    using IntervalTreeLib;
    using PrinoZa;
    using System.Windows.Media;
    using System.Windows;
    using System.Collections.Generic;
    using MaestroLibrary.Settings;
    using System.Windows.Media.Effects;
    using System.Windows.Media.Animation;
    using MaestroLibrary;
    using MaestroLibrary.MasterManagers;
    using PrinoZa.MasterManagers;
    
    public class NoteDisplayTree : IntervalTree<NoteDisplay, double>
    {
        DrawingGroup masterDrawingGroup;

        List<GeometryDrawing> noteGeometries;
        GeometryDrawing textGeometry;
        List<GeometryDrawing> tickGeometries;
        GeometryDrawing measureGeometry;
        GeometryDrawing highlightGeometry;
        GeometryDrawing highlightTickGeometry;
        GeometryDrawing borderGeometry;
        GeometryDrawing playBarGeometry;

        List<GeometryGroup> noteGroups;
        GeometryGroup textGroup;
        List<GeometryGroup> tickGroups;
        GeometryGroup measureGroup;
        GeometryGroup borderGroup;
        GeometryGroup highlightGroup;
        GeometryGroup highlightTickGroup;
        GeometryGroup playBarGroup; //The bar the shows what notes should be played when.

        /// <summary>
        /// Tick of the previous highlight position; starts at -1 so the first setHighlight call
        /// compares against notes found at tick -1.
        /// </summary>
        double oldPlayBar = -1;
        static RandomColorGenerator randomColorGen = new RandomColorGenerator();
        /// <summary>
        /// Largest End among intervals drawn by the constructor; the text pass uses it as the upper
        /// bound of its range query.
        /// </summary>
        double maxInterval = Double.MinValue;

        double displayHeight, displayWidth;
        double tickCount;
        double tickStart, tickEnd;

        /// <summary>
        /// Keyed by the list's index in evlList, matching the positions in noteGeometries,
        /// noteGroups, tickGeometries and tickGroups.
        /// </summary>
        Dictionary<int, SolidColorBrush> brushes = new Dictionary<int, SolidColorBrush>();
        System.Threading.Timer timer;
        int milliSecondsTillText = 500;
        /// <summary>
        /// Passed to playSettingsForEvolution to read the key constraint used when spelling note
        /// names.
        /// </summary>
        int semkey;

        private delegate void NullGeoHandler();
        private delegate void TextGeoHandler(List<Geometry> textGeoList);

        #region Init
        public NoteDisplayTree(DrawingGroup dg, List<EventIntervalList> evlList, double tickStart, double tickEnd,
                                double displayWidth, double displayHeight, double tickOffset, double measureOffset,
                                bool whatNetworkSees, bool drawTextAtAll, int semkey, double minRange = -1, double range = -1)
        {
            this.semkey = semkey;
            
            this.displayWidth = displayWidth;
            this.tickStart = tickStart;
            this.tickEnd = tickEnd;
            tickCount = tickEnd - tickStart;
            this.displayHeight = displayHeight;
            masterDrawingGroup = dg;
            // Clearing first means the group shows only this tree's drawings, replacing whatever
            // an earlier tree added.
            dg.Children.Clear();

            noteGeometries = new List<GeometryDrawing>();
            textGeometry = new GeometryDrawing();
            tickGeometries = new List<GeometryDrawing>();
            measureGeometry = new GeometryDrawing();
            highlightGeometry = new GeometryDrawing();
            highlightTickGeometry = new GeometryDrawing();
            borderGeometry = new GeometryDrawing();
            playBarGeometry = new GeometryDrawing();
            noteGroups = new List<GeometryGroup>();
            textGroup = new GeometryGroup();
            tickGroups = new List<GeometryGroup>();
            measureGroup = new GeometryGroup();
            borderGroup = new GeometryGroup();
            highlightGroup = new GeometryGroup();
            highlightTickGroup = new GeometryGroup();
            playBarGroup = new GeometryGroup();

            int i = 0;

            // -1 acts as "not supplied": minRange becomes the smallest MinNote and range the span
            // up to the largest MaxNote; for lists with MinNote 60 and 55 and MaxNote 72 and 67
            // that gives minRange 55 and range 17.
            if (minRange == -1)
                minRange = evlList.Min(x => x.MinNote);
            if (range == -1)
                range = evlList.Max(x => x.MaxNote) - minRange;

            foreach (EventIntervalList sourceIntervals in evlList)
            {
                // Drawings, groups and a brush are created before any skip, so every list keeps
                // its own index even when it draws nothing.
                noteGeometries.Add(new GeometryDrawing());
                noteGroups.Add(new GeometryGroup());
                tickGeometries.Add(new GeometryDrawing());
                tickGroups.Add(new GeometryGroup());

                brushes.Add(i, randomColorGen.Brush(sourceIntervals.UniqueKey));


                GenotypeNetworkType gType = MasterDataManager.SharedDataManager.getDataFromKey(sourceIntervals.UniqueKey).NetworkType;
                // Only rhythm networks keep intervals whose volume is -1; the check below drops
                // them for other network types.
                bool smallNotes = gType == GenotypeNetworkType.Rhythm;

                var nonSilences = sourceIntervals.Intervals.Where(x => x.Data.NoteType == NoteType.Voice);

                // A list with no voiced interval ending at or after tickStart draws nothing; i
                // still advances so the indexes stay in step with the brushes and groups.
                if (nonSilences.Count(x => x.End >= tickStart) == 0)
                {
                    i++;
                    continue;
                }
                foreach (var interval in nonSilences) //There may be a better way to do this?
                {
                     //Don't have to display any events that are past the TickStart
                    if (interval.End < tickStart)
                        continue;

                    //This is a really shitty workaround. I need to find out where the eventIntervalList
                    //   adds silences that have a volume of -1 to make them
                    if (smallNotes == false && interval.Data.Volume == -1)
                        continue;


                    NoteDisplay currentNoteDisplay = new NoteDisplay(interval, tickStart, tickEnd, displayWidth, displayHeight, tickOffset,
                        minRange, range, gType, whatNetworkSees);

                    // An interval with Start greater than End is still drawn but is left out of
                    // the tree, so range and point queries never return it and it gets no label or
                    // highlight.
                    if(interval.Start <= interval.End) AddInterval(interval.Start, interval.End, currentNoteDisplay);
                    //Essentially two loops in one and the currentNoteDisplay needs to be added AFTER AddInterval.
                    currentNoteDisplay.addNoteTo(noteGroups[i], tickGroups[i]);

                    // Tracked here because the text pass queries from 0 to maxInterval to collect
                    // every indexed note.
                    if (interval.End > maxInterval)
                        maxInterval = interval.End;
                    
                }
                i++;
            }

            addBorderGeometry(displayWidth, displayHeight);

            // Must run after the loop, because it reads one brush per list index and adds every
            // drawing to the master group.
            setGeometryGroupsAndColors();
            
            // The highlight and text groups are not frozen, because setHighlight and the timer
            // callback change their children later and a frozen Freezable cannot be modified.
            foreach (var geo in noteGeometries)
                geo.Freeze();
            foreach (var group in noteGroups)
                group.Freeze();

            measureGeometry.Freeze();
            measureGroup.Freeze();

            foreach (var geo in noteGeometries)
                geo.Freeze();
            foreach (var group in noteGroups)
                group.Freeze();

            borderGeometry.Freeze();
            borderGroup.Freeze();
            // Called after all AddInterval calls, so the tree holds every note before any query
            // runs.
            Build();

            // Due time 500 ms with an infinite period makes the timer fire exactly once; its
            // callback runs on a thread-pool thread.
            if (drawTextAtAll)
                timer = new System.Threading.Timer(AnimateWhenTimerComplete, null, milliSecondsTillText, System.Threading.Timeout.Infinite);
        }

        private void addBorderGeometry(double displayWidth, double displayHeight)
        {
            // Rectangle spanning the whole display with 4.0 rounded corners; the points run from
            // bottom-left to top-right.
            RectangleGeometry geometry = new RectangleGeometry(new Rect(new Point(0, displayHeight), new Point(displayWidth, 0)), 4.0, 4.0);

               borderGroup.Children.Add(geometry);
        }


        private void addMeasureGeometry(double tickStart, double measureOffset, double sectionTime, double displayWidth, double displayHeight)
        {
            List<LineGeometry> lines = new List<LineGeometry>();
            NoteDisplay.repeatingLineGroup(lines, tickStart, measureOffset, sectionTime, displayWidth, displayHeight);
            foreach (LineGeometry l in lines)
                measureGroup.Children.Add(l);
        }
        #endregion
        #region Coloring
        /// <summary>
        /// Gives each list's note and tick drawings its brush, both as a 2-wide pen and as fill,
        /// then adds the drawings to the master group; the order of additions is the stacking
        /// order, later ones drawn on top.
        /// </summary>
        void setGeometryGroupsAndColors()
        {
            for (int i = 0; i < noteGeometries.Count; i++)
            {
                var gD = noteGeometries[i];
                gD.Geometry = noteGroups[i];
                gD.Pen = new Pen(brushes[i], 2);
                gD.Brush = brushes[i];
            }

            textGeometry.Geometry = textGroup;
            // Dark blue text brush with a thin 0.3 pen; this brush stays unfrozen so its opacity
            // can be animated once the labels are built.
            textGeometry.Brush = new SolidColorBrush(Color.FromRgb(0, 50, 89));
            textGeometry.Pen = new Pen(textGeometry.Brush, .3);

            for (int i = 0; i < tickGeometries.Count; i++)
            {
                var gD = tickGeometries[i];
                gD.Geometry = tickGroups[i];
                gD.Pen = new Pen(brushes[i], 2);
                gD.Brush = brushes[i];
            }

            highlightGeometry.Geometry = highlightGroup;
            highlightGeometry.Brush = Brushes.Yellow;
            highlightGeometry.Pen = new Pen(Brushes.Yellow, 2);
            highlightTickGeometry.Geometry = highlightTickGroup;
            highlightTickGeometry.Brush = Brushes.Yellow;
            highlightTickGeometry.Pen = new Pen(Brushes.Yellow, 2);


            borderGeometry.Geometry = borderGroup;
            // The transparent pen keeps the border unseen while its rectangle still spans the full
            // display area inside the drawing.
            borderGeometry.Pen = new Pen(Brushes.Transparent, 1.5);

            measureGeometry.Geometry = measureGroup;
            measureGeometry.Pen = new Pen(Brushes.RoyalBlue, 2);

            // Stacking from bottom to top: border, ticks, notes, text, measure lines, then
            // highlighted ticks and notes, so the yellow highlights cover the note colors.
            masterDrawingGroup.Children.Add(borderGeometry);
            for (int i = 0; i < tickGeometries.Count; i++)
            {
                masterDrawingGroup.Children.Add(tickGeometries[i]);
            }
            for (int i = 0; i < noteGeometries.Count; i++)
            {
                masterDrawingGroup.Children.Add(noteGeometries[i]);
            }

            masterDrawingGroup.Children.Add(textGeometry);
            masterDrawingGroup.Children.Add(measureGeometry);
            masterDrawingGroup.Children.Add(highlightTickGeometry);
            masterDrawingGroup.Children.Add(highlightGeometry);
        }
        #endregion
        #region Events and Queries
        #region Timer for text opacity
        /// <summary>
        /// Collects every indexed note, respells its name for the key, builds a label geometry for
        /// it and fades the labels in; the work runs through the text group's dispatcher because
        /// the timer calls back on a thread-pool thread.
        /// </summary>
        void AnimateWhenTimerComplete(Object target)   //Run this only when the user has stopped the changes in the time line.
        {
             NullGeoHandler handler = delegate
             {
                 List<NoteDisplay> allNotes = Get(0,maxInterval);
                 // Clearing first keeps a repeated run from stacking a second set of labels.
                 textGroup.Children.Clear();

                 var playSettings = MasterSettingsManager.SharedSettingsManager.playSettingsForEvolution(semkey);
                 // Each flat key below renames the sharps its signature spells as flats; "Bb
                 // Major", for instance, turns A# into Bb and D# into Eb, and keys not listed
                 // leave names unchanged.
                 string keyConstraint = playSettings.outTrackSettings.KeyConstraint;
                 foreach (NoteDisplay display in allNotes)
                 {
                     switch(keyConstraint){
                         case "F Major":
                             // The new spelling is written back to the NoteDisplay, so it persists
                             // after this pass.
                             if (display.NoteString == "A#") display.NoteString = "Bb";
                             break;
                        case "Bb Major":
                             if (display.NoteString == "A#") display.NoteString = "Bb";
                             else if (display.NoteString == "D#") display.NoteString = "Eb";
                             break;
                        case "Eb Major":
                             if (display.NoteString == "A#") display.NoteString = "Bb";
                             else if (display.NoteString == "D#") display.NoteString = "Eb";
                             else if (display.NoteString == "G#") display.NoteString = "Ab";
                             break;
                        case "Ab Major":
                             if (display.NoteString == "A#") display.NoteString = "Bb";
                             else if (display.NoteString == "D#") display.NoteString = "Eb";
                             else if (display.NoteString == "G#") display.NoteString = "Ab";
                             else if (display.NoteString == "C#") display.NoteString = "Db";
                             break;
                        case "Db Major":
                             if (display.NoteString == "A#") display.NoteString = "Bb";
                             else if (display.NoteString == "D#") display.NoteString = "Eb";
                             else if (display.NoteString == "G#") display.NoteString = "Ab";
                             else if (display.NoteString == "C#") display.NoteString = "Db";
                             else if (display.NoteString == "F#") display.NoteString = "Gb";
                             break;
                        case "Gb Major":
                             if (display.NoteString == "A#") display.NoteString = "Bb";
                             else if (display.NoteString == "D#") display.NoteString = "Eb";
                             else if (display.NoteString == "G#") display.NoteString = "Ab";
                             else if (display.NoteString == "C#") display.NoteString = "Db";
                             else if (display.NoteString == "F#") display.NoteString = "Gb";
                             else if (display.NoteString == "B") display.NoteString = "Cb";
                            break;
                        case "Eb Minor":
                            if (display.NoteString == "A#") display.NoteString = "Bb";
                            else if (display.NoteString == "D#") display.NoteString = "Eb";
                            else if (display.NoteString == "G#") display.NoteString = "Ab";
                            else if (display.NoteString == "C#") display.NoteString = "Db";
                            else if (display.NoteString == "F#") display.NoteString = "Gb";
                            else if (display.NoteString == "B") display.NoteString = "Cb";
                            break;
                        case "Bb Minor":
                            if (display.NoteString == "A#") display.NoteString = "Bb";
                            else if (display.NoteString == "D#") display.NoteString = "Eb";
                            else if (display.NoteString == "G#") display.NoteString = "Ab";
                            else if (display.NoteString == "C#") display.NoteString = "Db";
                            else if (display.NoteString == "F#") display.NoteString = "Gb";
                            break;
                        case "F Minor":
                            if (display.NoteString == "A#") display.NoteString = "Bb";
                            else if (display.NoteString == "D#") display.NoteString = "Eb";
                            else if (display.NoteString == "G#") display.NoteString = "Ab";
                            else if (display.NoteString == "C#") display.NoteString = "Db";
                            break;
                        case "C Minor":
                            if (display.NoteString == "A#") display.NoteString = "Bb";
                            else if (display.NoteString == "D#") display.NoteString = "Eb";
                            else if (display.NoteString == "G#") display.NoteString = "Ab";
                            break;
                        case "G Minor":
                            if (display.NoteString == "A#") display.NoteString = "Bb";
                            else if (display.NoteString == "D#") display.NoteString = "Eb";
                            break;
                        case "D Minor":
                            if (display.NoteString == "A#") display.NoteString = "Bb";
                            break;
                     }
                     

                     // ShowNoteText chooses a letter-name geometry; otherwise the label shows the
                     // numeric NoteIndex.
                     Geometry geomToAdd = display.ShowNoteText ? TextGeometryHelper.CloneNoteGeometry(display.NoteString)
                                                              : TextGeometryHelper.CloneDoubleGeometry(display.NoteIndex);
                     FormattedText formattedText = TextGeometryHelper.FormattedTextInfo(display.NoteString); //Needed for offsetting

                     var combinedTransform = new TransformGroup();

                     // Centers the label over the note, then clamps it: Min keeps the right edge
                     // inside the display and Max, applied last, keeps x at least one label width;
                     // with width 10, display width 100 and a note from 0 to 6, (6 - 10) / 2 = -2
                     // becomes 10.
                     geomToAdd.Transform = new TranslateTransform(Math.Max(formattedText.Width, Math.Min(displayWidth - formattedText.Width,
                        (display.StartPlace + display.EndPlace - formattedText.Width) / 2)),
                                                                  displayHeight - display.NoteHeight );
                     textGroup.Children.Add(geomToAdd);
                 }

                 // Fades all labels in together over 500 ms, since they share the one text brush.
                 DoubleAnimation opacityAnimation = new DoubleAnimation() { From = 0, To = 1, Duration = new Duration(TimeSpan.FromMilliseconds(500)) };
                 textGeometry.Brush.BeginAnimation(Brush.OpacityProperty, opacityAnimation);
             };
            textGroup.Dispatcher.BeginInvoke(handler);
        }

     
        #endregion

        #region Highlighting
        /// <summary>
        /// Queues the work on the UI thread; each queued call updates oldPlayBar inside the
        /// handler, so calls that run in order each compare against the position before them.
        /// </summary>
        public void setHighlight(double startTick)
        {
            NullGeoHandler handler = delegate
            {
                // Point queries return notes whose intervals contain the tick; if the bar moves
                // from 10 to 12 with note A spanning 0–11 and note B spanning 5–20, A loses its
                // highlight and B, already highlighted, is not added again.
                List<NoteDisplay> toBeHighlighted = Get(startTick);
                List<NoteDisplay> oldNotes = Get(oldPlayBar);

                // The differences keep highlight shapes from being added twice for a note that
                // stays under the bar.
                if (oldNotes.Count != 0)
                    dehighlightNotes(oldNotes.Where(x => !toBeHighlighted.Contains(x)).ToList());

                highlightNotes(toBeHighlighted.Where(x => !oldNotes.Contains(x)).ToList()); //Removing the notes that were already there.
                oldPlayBar = startTick;

            };
            highlightGeometry.Dispatcher.BeginInvoke(handler);
        }

        ///  <summary>
        ///  Don't ask why these are split up, nor highlightNotes/dehighlightNotes...
        /// </summary> 
        void highlightNotes(List<NoteDisplay> notesAtBarLocation)
        {
            // Adds each note's shapes to the yellow highlight groups, which are drawn above the
            // colored notes.
            foreach (NoteDisplay noteDisplay in notesAtBarLocation)
            {
                noteDisplay.addNoteTo(highlightGroup, highlightTickGroup);
            }

        }

        void dehighlightNotes(List<NoteDisplay> notesAtBarLocation)
        {
            foreach (NoteDisplay noteDisplay in notesAtBarLocation)
            {
                // Takes the note's shapes back out of the highlight groups, leaving only its
                // colored drawing visible.
                noteDisplay.removeNoteFrom(highlightGroup, highlightTickGroup);
            }
        }
        #endregion

        /// <summary>
        /// Disposing the timer stops a label callback that has not yet fired; setting the field to
        /// null makes later calls do nothing.
        /// </summary>
        public void clearDisplay()
        {
            if (timer != null)
                timer.Dispose();

            timer = null;
        }
        #endregion
    }
}
