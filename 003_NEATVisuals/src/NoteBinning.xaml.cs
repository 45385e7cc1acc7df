/*
 * Draws the bins of a BinSettings object as vertical dividers across a canvas and lets the user
 * resize a bin by dragging. Hovering picks the bin under the mouse and highlights it. Pressing the
 * left button captures the mouse, and each move turns pixel movement into a proportion change,
 * rebalances the other bins, refreshes the cumulative summations and slides the dividers and
 * highlight to match. canvasDraw rebuilds everything from BinSummations on a new settings object
 * or a resize, while dragging only repositions existing lines.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using MaestroLibrary.Settings;
using System.Collections.Generic;
using System.Windows.Shapes;
using System.Windows.Input;

namespace NEATVisuals
{
    /// <summary>
    /// Interaction logic for NoteBinning.xaml
    /// </summary>
    public partial class NoteBinning : UserControl
    {
        /// <summary>
        /// Assigning a different settings object runs binPropertyChangedCallback and a full redraw;
        /// edits inside the same object do not.
        /// </summary>
        public static readonly DependencyProperty BinningSettingsProperty =
            DependencyProperty.Register("BinningSettings", typeof(BinSettings), typeof(NoteBinning), new UIPropertyMetadata(null, binPropertyChangedCallback));
        public BinSettings BinningSettings
        {
            get { return (BinSettings)GetValue(BinningSettingsProperty); }
            set { SetValue(BinningSettingsProperty, value); }
        }

        /// <summary>
        /// The smallest share a bin can be dragged down to. With BinCount bins, the dragged bin is
        /// capped at 1 - 0.015 × BinCount, for example 0.955 for three bins.
        /// </summary>
        private static double MinimumProportion = .015;

        /// <summary>
        /// Divider lines in bin order: entry i sits at BinSummations[i] times the width, and the
        /// last bin has no divider because the right border already closes it.
        /// </summary>
        private List<Line> LineObjects = new List<Line>();
        private Rectangle selectedRectangle;

        private bool isDragging = false;
        private double xDownPos;
        /// <summary>
        /// The bin under the mouse when not dragging; it stays fixed during a drag so only one bin
        /// is resized.
        /// </summary>
        private int currentNoteIx = 0;

        public NoteBinning()
        {
            InitializeComponent();
        }

        #region DependencyProperties
        private static void binPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            NoteBinning nb = d as NoteBinning;
            if (nb != null)
                nb.canvasDraw();
        }
        #endregion

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
            canvasDraw();
        }

        public void canvasDraw()
        {
            BinCanvas.Children.Clear();
            LineObjects.Clear();


            // Nothing is drawn without settings, without bins, or before layout has given the
            // canvas a width; the canvas is left empty in those cases.
            if (BinningSettings == null || BinningSettings.BinCount == 0 || BinCanvas.ActualWidth == 0)
                return;
            double lineWidth = 3;
            double canvasWidth = BinCanvas.ActualWidth;
            double canvasHeight = BinCanvas.ActualHeight;



            // BinSummations holds cumulative fractions of the width that give each bin's right
            // edge; with [0.25, 0.6, 1.0] and width 400, dividers land at 100 and 240.
            List<double> ranges = BinningSettings.BinSummations;
            Brush linearBrush = (Brush)Resources["K3Brush"];
            Brush colSelectedBrush = (isDragging) ? (Brush)Resources["K4Brush"] : (Brush)Resources["K2Brush"];

            // A Transparent (rather than null) fill makes the whole canvas hit-testable, so mouse
            // events arrive over the empty space between dividers.
            BinCanvas.Children.Add(new Rectangle()
            {
                Fill = Brushes.Transparent,
                Width = BinCanvas.ActualWidth,
                Height = BinCanvas.ActualHeight
            });

            #region Lines Around the Canvas
            Line l = new Line()
            {
                StrokeThickness = lineWidth,
                Stroke = linearBrush,
                X1 = 0,
                Y1 = 0,
                X2 = BinCanvas.ActualWidth,
                Y2 = 0,
            };
            BinCanvas.Children.Add(l);

            l = new Line()
            {
                StrokeThickness = lineWidth,
                Stroke = linearBrush,
                X1 = 0,
                Y1 = canvasHeight,
                X2 = BinCanvas.ActualWidth,
                Y2 = canvasHeight,
            };
            BinCanvas.Children.Add(l);

            l = new Line()
            {
                StrokeThickness = lineWidth,
                Stroke = linearBrush,
                X1 = 0,
                Y1 = 0,
                X2 = 0,
                Y2 = canvasHeight,
            };
            BinCanvas.Children.Add(l);

            l = new Line()
            {
                StrokeThickness = lineWidth,
                Stroke = linearBrush,
                X1 = 0,
                Y1 = 0,
                X2 = 0,
                Y2 = canvasHeight,
            };
            BinCanvas.Children.Add(l);
            // The right border is built at x 0 like the left one and then shifted to the canvas
            // width.
            Canvas.SetLeft(l, BinCanvas.ActualWidth);

            #endregion

            for (int i = 0; i < ranges.Count; i++)
            {
                double recSize = (ranges[i]) * canvasWidth;
                double y = 0;

                if (i != ranges.Count - 1)
                {
                    l = new Line()
                    {
                        StrokeThickness = lineWidth,
                        Stroke = linearBrush,
                        X1 = 0,
                        Y1 = 0,
                        X2 = 0,
                        Y2 = canvasHeight,
                    };
                    LineObjects.Add(l);
                    BinCanvas.Children.Add(l);
                    Canvas.SetLeft(l, recSize);
                    Canvas.SetTop(l, y);
                }
            }
        }
        private void setSelectedLocation(Brush fillBorder, double leftLocation, double recWidth, double recHeight)
        {
            if (selectedRectangle == null)
                selectedRectangle = new Rectangle()
                {
                    Fill = fillBorder,
                    Width = recWidth,
                    Height = recHeight,
                };
            else
            {
                selectedRectangle.Fill = fillBorder;
                selectedRectangle.Width = recWidth;
                selectedRectangle.Height = recHeight;
            }
            // leftLocation is the bin's right edge taken from BinSummations, so subtracting the
            // width gives the left side; summation 0.6, proportion 0.35 and width 400 place the
            // rectangle from 100 to 240.
            Canvas.SetLeft(selectedRectangle, leftLocation - recWidth);
            // The rectangle is re-added only when missing, because canvasDraw may have cleared it
            // and adding the same child twice would throw.
            if (!BinCanvas.Children.Contains(selectedRectangle))
                BinCanvas.Children.Add(selectedRectangle);
        }

        /// <summary>
        /// Moves all the line objects to the position specified by BinSummations
        /// Needs to have BinSummations updated before moving otherwise the positions
        /// will be incorrect.
        /// </summary>
        private void moveAllObjects()
        {
            for (int i = 0; i < LineObjects.Count; i++)
            {
                moveLineObject(i, BinningSettings.BinSummations[i] * this.ActualWidth);
            }
        }

        private void moveLineObject(int ix, double location)
        {
            Canvas.SetLeft(LineObjects[ix], location);
        }

        private void BinCanvas_MouseMove(object sender, MouseEventArgs e)
        {
            if(isDragging)
            {
                // Pixel movement since the last step, as a fraction of the width; a 10 px move on
                // a 500 px canvas adds 0.02 to the dragged bin.
                double changeAmount = (e.GetPosition(BinCanvas).X - xDownPos) / BinCanvas.ActualWidth;
                changeProportions(currentNoteIx, changeAmount);
                xDownPos = e.GetPosition(BinCanvas).X;
                moveAllObjects();
                autoSetSelectedRectangle();
            }
            else
            {
                int prevIx = currentNoteIx;
                // The fraction is clamped to 0..1 because the mouse x can fall outside the canvas;
                // the highlight is redrawn only when the index changes.
                currentNoteIx = BinningSettings.indexForDouble(clamp(e.GetPosition(BinCanvas).X / BinCanvas.ActualWidth, 0, 1));
                if(prevIx != currentNoteIx)
                    autoSetSelectedRectangle();
            }
        }

        private double clamp(double value, double min, double max)
        {
            return Math.Max(min, Math.Min(max, value));
        }

        

        /// <summary>
        /// Clamps the dragged bin between MinimumProportion and 1 - MinimumProportion × BinCount
        /// and keeps the change actually applied. The opposite change is spread over the other bins
        /// by their share of the rest, so the total stays the same. For example, [0.5, 0.3, 0.2]
        /// with ix 0 and +0.1 gives 0.6 and prevTotal 0.5, so bin 1 drops by 0.06 to 0.24 and bin 2
        /// by 0.04 to 0.16.
        /// </summary>
        private void changeProportions(int ix, double changeAmount)
        {
            double prevTotal = 1 - BinningSettings.BinProportions[ix];
            double oldProp = BinningSettings.BinProportions[ix];
            BinningSettings.BinProportions[ix] = Math.Max(NoteBinning.MinimumProportion,
                                        Math.Min((1 - (NoteBinning.MinimumProportion * BinningSettings.BinCount)), oldProp + changeAmount));
            changeAmount = BinningSettings.BinProportions[ix] - oldProp;

            for (int i = 0; i < BinningSettings.BinProportions.Count; i++)
            {
                if (i != ix)
                {
                    BinningSettings.BinProportions[i] -= changeAmount * (BinningSettings.BinProportions[i] / prevTotal);
                }
            }
            // Summations are rebuilt from the new proportions before moveAllObjects reads them.
            BinningSettings.resetBinSummations();
        }

        /// <summary>
        /// Prepare to resize bins when the mouse is put down
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BinCanvas_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            xDownPos = e.GetPosition(BinCanvas).X;
            // Capturing keeps move and button-up events arriving when the pointer leaves the
            // canvas, so the drag can still end in MouseLeftButtonUp.
            BinCanvas.CaptureMouse();
            isDragging = true;
            autoSetSelectedRectangle();
        }

        private void autoSetSelectedRectangle()
        {
            // K4Brush marks a bin being dragged, and K2Brush marks one that is only hovered.
            Brush colSelectedBrush = (isDragging) ? (Brush)Resources["K4Brush"] : (Brush)Resources["K2Brush"];
            double left = BinningSettings.BinSummations[currentNoteIx] * BinCanvas.ActualWidth;
            // The width is floored at zero because a Rectangle rejects negative sizes.
            double width = Math.Max(0, BinningSettings.BinProportions[currentNoteIx] * BinCanvas.ActualWidth);
            setSelectedLocation(colSelectedBrush, left, width, BinCanvas.ActualHeight);
        }
        /// <summary>
        /// Stop resizing the bins when the mouse is released
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BinCanvas_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (BinCanvas.IsMouseCaptured)
                BinCanvas.ReleaseMouseCapture();
            isDragging = false;
            autoSetSelectedRectangle();
        }
    }
}
