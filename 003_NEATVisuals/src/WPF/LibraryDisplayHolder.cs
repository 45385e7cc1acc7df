/*
 * Shows one library object as a draggable, trimmable bar on a canvas whose full width spans
 * maxMilliSecondDisplayCount milliseconds. A left press on the inner panel picks a mode from where
 * it lands, a right press picks content shifting, and mouse moves on this canvas feed pixel deltas
 * into cursorMove, which converts them to milliseconds through WidthPerMilliSecond.
 * LibraryTickOffset, LeftShorten and RightShorten are the shared state. updateLibraryDisplayEnd
 * turns that state back into a pixel offset (LibraryOffset, bound to the panel's Canvas.Left) and
 * a panel width. OnDrag and OnShorten let an owner rebuild its output after each change.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using PrinoZa.Playback;
using PrinoZa.Sequencing;
using MaestroLibrary.Sequencing;
using System.Windows.Data;

namespace NEATVisuals.WPF
{
    public class LibraryDisplayHolder : Canvas
    {
        /// <summary>
        /// Mode chosen on button down and cleared on button up; cursorMove acts only on the current
        /// mode.
        /// </summary>
        enum CanvasEvent { None, Dragging, LeftShorten, RightShorten, Shifting }

        /// <summary>
        /// Pixel form of LibraryTickOffset; bindHeightOffset binds the panel's Canvas.Left to it.
        /// </summary>
        public static readonly DependencyProperty LibraryOffsetProperty =
            DependencyProperty.Register("LibraryOffset", typeof(double), typeof(LibraryDisplayHolder), new UIPropertyMetadata(0.0));

        private LibraryObject libraryData;
        private LibraryDisplayPanel libraryDisplay;

        private double initialStartTime;

        double maxMilliSecondDisplayCount = -1;
        /// <summary>
        /// Pixels per millisecond, derived from the current width; it stays 0 until layout gives a
        /// width, and cursorMove ignores input until then.
        /// </summary>
        double WidthPerMilliSecond = 0;

        /// <summary>
        /// Set once resetDisplayStartEndTick runs; from then on the explicit start and end are kept
        /// instead of being derived from the trims.
        /// </summary>
        bool overrideStartEnd = false;

        CanvasEvent mouseEvent = CanvasEvent.None;

        Point lastMousePosition = new Point();

        double shortenPerc = .15;

        public LibraryDisplayHolder(double maxMilliSecondCount, LibraryObject lObject, bool drawText = true)
        {
            libraryData = lObject;
            maxMilliSecondDisplayCount = maxMilliSecondCount;
            libraryDisplay = new TimelessDisplayShell();
            this.DataContext = libraryDisplay;
            libraryDisplay.MouseLeftButtonDown += new MouseButtonEventHandler(libraryDisplay_MouseLeftButtonDown);
            libraryDisplay.MouseLeftButtonUp += new MouseButtonEventHandler(libraryDisplay_MouseLeftButtonUp);
            this.MouseMove += new MouseEventHandler(LibraryDisplayHolder_MouseMove);
            this.MouseRightButtonUp += new MouseButtonEventHandler(LibraryDisplayHolder_MouseRightButtonUp);
            this.MouseRightButtonDown += new MouseButtonEventHandler(LibraryDisplayHolder_MouseRightButtonDown);
            bindHeightOffset(libraryDisplay);
            this.Children.Add(libraryDisplay);
            this.SizeChanged += new SizeChangedEventHandler(LibraryDisplayHolder_SizeChanged);
            // ActualWidth is normally 0 here, so updateLibraryDisplayEnd returns early and the
            // SizeChanged handler does the first real sizing.
            setData(lObject, drawText);
        }

        void LibraryDisplayHolder_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            updateLibraryDisplayEnd(e.NewSize.Width);
        }

        public void setData(LibraryObject lObject, bool drawText)
        {
            libraryDisplay.DrawNoteText = drawText;

            libraryDisplay.setData(lObject, 0, lObject.TotalObjectTime, null);

            updateLibraryDisplayEnd(this.ActualWidth);
            libraryDisplay.refreshDisplay();
            // Base time to which updateLibraryDisplayEnd adds LeftShorten to find the first
            // visible time.
            initialStartTime = libraryDisplay.CurrentStartTime;
        }

        double libraryTickOffset = 0;

        public double LeftShorten { get; set; }
        public double RightShorten { get; set; }

        public double LibraryTickOffset
        {
            get { return libraryTickOffset; }
            set
            {
                // Keeps the trimmed bar inside the window: with 10000 ms shown, a 4000 ms object
                // and 500 ms of total trim, the offset is held between 0 and 6500.
                double newVal = Math.Max(0, Math.Min(value, maxMilliSecondDisplayCount - libraryData.TotalObjectTime + TotalShortenAmount));
                libraryTickOffset = newVal;
                libraryDisplay.PlayBarOffset = libraryTickOffset - LeftShorten;
                // At 0.1 px per ms, 6500 ms becomes 650 px; the LibraryOffset setter also resizes
                // the panel.
                LibraryOffset = newVal * WidthPerMilliSecond;
            }
        }

        public double TotalShortenAmount
        {
            get
            {
                return LeftShorten + RightShorten;
            }
        }

        private double LibraryOffset
        {
            get { return (double)GetValue(LibraryOffsetProperty); }
            set
            {
                SetValue(LibraryOffsetProperty, value);
                updateLibraryDisplayEnd(this.ActualWidth);
            }
        }

        private void updateLibraryDisplayEnd(double thisWidth)
        {
            if (thisWidth == 0) return;

            WidthPerMilliSecond = thisWidth / maxMilliSecondDisplayCount;
            if (WidthPerMilliSecond == 0) return;

            double leftVal = LibraryOffset;
            // Despite its name, left is the bar's right edge. Example: 1000 px over 10000 ms gives
            // 0.1 px/ms; a 4000 ms object with 500 ms trimmed at offset 200 px ends at min(1000,
            // 3500*0.1+200) = 550, so the panel is 350 px wide; at offset 800 px it clips to 1000
            // and only 200 px show.
            double left = Math.Min(thisWidth, (libraryData.TotalObjectTime - TotalShortenAmount) * WidthPerMilliSecond + leftVal);
            if (overrideStartEnd)
                left = Math.Min(this.ActualWidth, (libraryDisplay.CurrentEndTime) * WidthPerMilliSecond);


            // Converts the visible pixels back to milliseconds (350 / 0.1 = 3500) and rounds to
            // five places so floating-point noise does not count as a change in the comparison
            // below.
            double matchTotalTimeVal = (double)decimal.Round((decimal)((left - leftVal) / WidthPerMilliSecond), 5);

            if (!overrideStartEnd && libraryDisplay.TotalTimeToDisplay != matchTotalTimeVal)
            {
                // The visible range starts after the left trim and covers only what fits before
                // the canvas edge.
                libraryDisplay.setStartAndEnd(initialStartTime + LeftShorten, initialStartTime + LeftShorten + matchTotalTimeVal);
            }

            if (libraryDisplay.Width != left - leftVal)
                libraryDisplay.Width = Math.Max(0,left - leftVal);

            // Uses SetValue instead of the LibraryOffset setter, which would call this method
            // again; this re-derives the pixel offset whenever the scale changes.
            SetValue(LibraryOffsetProperty, LibraryTickOffset * WidthPerMilliSecond);

        }

        public void resetDisplayStartEndTick(double startTick, double endTick)
        {
            libraryDisplay.setStartAndEnd(startTick, endTick);
            overrideStartEnd = true;
            updateLibraryDisplayEnd(this.ActualWidth);
        }

        public event EventHandler OnDrag;
        public event EventHandler OnShorten;

        private void bindHeightOffset(FrameworkElement fe)
        {
            Binding heightBind = new Binding();
            heightBind.Source = this;
            heightBind.Path = new PropertyPath("ActualHeight");
            heightBind.Mode = BindingMode.OneWay;
            heightBind.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;

            if (BindingOperations.IsDataBound(fe, FrameworkElement.HeightProperty)) BindingOperations.ClearBinding(fe, FrameworkElement.HeightProperty);

            fe.SetBinding(FrameworkElement.HeightProperty, heightBind);

            Binding leftBind = new Binding();
            leftBind.Source = this;
            leftBind.Path = new PropertyPath("LibraryOffset");
            leftBind.Mode = BindingMode.OneWay;
            leftBind.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;

            if (BindingOperations.IsDataBound(fe, Canvas.LeftProperty)) BindingOperations.ClearBinding(fe, Canvas.LeftProperty);

            fe.SetBinding(Canvas.LeftProperty, leftBind);
        }




        public void cursorMove(double deltaX)
        {
            if (WidthPerMilliSecond <= 0) return;

            switch (mouseEvent)
            {
                case CanvasEvent.Dragging:
                    {
                        // Adds the delta to the pixel offset and converts back; the setter clamps
                        // the result.
                        LibraryTickOffset = (LibraryOffset + deltaX) / WidthPerMilliSecond;
                        if (OnDrag != null)
                            OnDrag(this, new EventArgs());
                        break;
                    }
                case CanvasEvent.LeftShorten:
                    {
                        double dX = deltaX / WidthPerMilliSecond;
                        double old = LeftShorten;
                        // Moving right trims more, never below 0; at 0.1 px/ms a 10 px move adds
                        // 100 ms.
                        LeftShorten = Math.Max(0,LeftShorten + dX);
                        if (old != LeftShorten)
                        {
                            // The bar moves right by the amount trimmed, so the remaining content
                            // keeps its place on the timeline.
                            LibraryTickOffset += LeftShorten - old;
                            if (OnShorten != null)
                                OnShorten(this, new EventArgs());
                        }

                        break;
                    }
                case CanvasEvent.RightShorten:
                    {
                        double dX = deltaX / WidthPerMilliSecond;
                        var old = RightShorten;
                        // Moving right reduces the right trim, since the handle is dragged
                        // outward; the trim never drops below 0.
                        RightShorten = Math.Max(0,RightShorten - dX);
                        if (RightShorten - old != 0)
                        {
                            double junkVal = LibraryTickOffset;
                            // Re-assigning the same value reruns the setter, re-clamping against
                            // the new TotalShortenAmount and refreshing the play bar and pixel
                            // offset.
                            LibraryTickOffset = junkVal;
                            if (OnShorten != null)
                                OnShorten(this, new EventArgs());
                            updateLibraryDisplayEnd(this.ActualWidth);
                        }

                        break;
                    }
                case CanvasEvent.Shifting:
                    {
                        // Moves the content inside the object rather than the bar: 10 px right at
                        // 0.1 px/ms shifts components by -100 ms.
                        libraryData.shiftComponents(-deltaX / WidthPerMilliSecond);
                        libraryDisplay.refreshDisplay();
                        if (OnDrag != null) OnDrag(this, new EventArgs());
                        break;
                    }
                case CanvasEvent.None:
                    {

                        break;
                    }

            }

        }

        public void cursorClick(double lastXPosition, double percLocation)
        {

            determineMouseEvent(percLocation);
            // The click X becomes the reference for the first delta of the next move.
            lastMousePosition = new Point(lastXPosition, lastMousePosition.Y);
        }

        public void cursorUp()
        {
            clearMouseEvent();

        }

        void libraryDisplay_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            cursorUp();
            UIElement asElement = sender as UIElement;
            asElement.ReleaseMouseCapture();
        }

        void libraryDisplay_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var asShell = sender as TimelessDisplayShell;
            double percClick = e.GetPosition((IInputElement)asShell).X / asShell.ActualWidth;
            cursorClick(e.GetPosition((IInputElement)this).X, percClick);

            UIElement asElement = sender as UIElement;
            // Capture keeps move and up events arriving after the pointer leaves the panel.
            asElement.CaptureMouse();
        }

        void LibraryDisplayHolder_MouseMove(object sender, MouseEventArgs e)
        {
            // The delta is measured from the last recorded position, so that position is updated
            // on every move even when no mode is active.
            cursorMove(e.GetPosition((IInputElement)this).X - lastMousePosition.X);

            lastMousePosition = e.GetPosition((IInputElement)this);
        }

        void LibraryDisplayHolder_MouseLeave(object sender, MouseEventArgs e)
        {
        }

        private void clearMouseEvent()
        {
            mouseEvent = CanvasEvent.None;
        }

        private void determineMouseEvent(double percLocation)
        {
            // With .15, a click at 50% of the width drags, at 90% trims the right end and at 10%
            // trims the left end.
            if (percLocation > shortenPerc && percLocation < (1 - shortenPerc))
            {
                mouseEvent = CanvasEvent.Dragging;

            }
            else if (percLocation > (1 - shortenPerc))
            {
                mouseEvent = CanvasEvent.RightShorten;

            }
            else
            {
                mouseEvent = CanvasEvent.LeftShorten;

            }
        }

        void LibraryDisplayHolder_MouseRightButtonDown(object sender, MouseButtonEventArgs mouseEvents)
        {
            mouseEvent = CanvasEvent.Shifting;
            UIElement asElement = sender as UIElement;
            asElement.CaptureMouse();
        }

        void LibraryDisplayHolder_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            UIElement asElement = sender as UIElement;
            asElement.ReleaseMouseCapture();

            clearMouseEvent();
        }
    }
}
