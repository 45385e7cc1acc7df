/*
 * Draws a playback timeline with tick marks and a seek line, and wires its buttons to the shared
 * playback and Maestro managers. The constructor binds the seek line's horizontal position two-way
 * to CurrentPlaceInSong through a PlaybarConverter. It also binds IsPlaying, AutoScroll and
 * SyncDisplays to manager properties, so the button handlers only flip the manager values and the
 * panel follows them. Ticks are redrawn on each size change of the image or border, and each
 * redraw clears and rebuilds the tick and seek drawing groups taken from the control's resources.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using PrinoZa.Playback;
using MaestroLibrary.FunctionEvaluation;
using MaestroLibrary.TimelessData;
using MaestroLibrary.MasterManagers;
using MaestroLibrary.Sequencing;

namespace NEATVisuals
{
    public partial class PlaybackBar : UserControl
    {
        public static readonly DependencyProperty IsPlayingProperty
= DependencyProperty.Register("IsPlaying", typeof(bool), typeof(PlaybackBar),
    new UIPropertyMetadata(false));


        public bool IsPlaying
        {
            get { return (bool)GetValue(IsPlayingProperty); }
            set
            {
                SetValue(IsPlayingProperty, value);
            }
        }

        public static readonly DependencyProperty AutoScrollProperty
   = DependencyProperty.Register("AutoScroll", typeof(bool), typeof(PlaybackBar),
       new UIPropertyMetadata(true));


        public bool AutoScroll
        {
            get { return (bool)GetValue(AutoScrollProperty); }
            set
            {
                SetValue(AutoScrollProperty, value);
            }
        }

        public static readonly DependencyProperty SyncDisplaysProperty
= DependencyProperty.Register("SyncDisplays", typeof(bool), typeof(PlaybackBar),
    new UIPropertyMetadata(true));


        public bool SyncDisplays
        {
            get { return (bool)GetValue(SyncDisplaysProperty); }
            set
            {
                SetValue(SyncDisplaysProperty, value);
            }
        }
        /// <summary>
        /// Built around MainImage; it converts between the song position and the seek line's
        /// Canvas.Left.
        /// </summary>
        PlaybarConverter pBarConverter;
        /// <summary>
        /// When this is null or lacks a base tempo map, ticks fall back to a fixed scale of 0 to
        /// 99.
        /// </summary>
        LibraryObject libraryData;
        /// <summary>
        /// Refers to the latest seek line geometry; drawSeekBar replaces it on each redraw.
        /// </summary>
        LineGeometry tickGeometry;
        ProgramSettings programSettings;
        /// <summary>
        /// Last clicked position as a fraction of the image width, 0 to 1 for clicks inside it.
        /// </summary>
        double seekPlace = 0.5;
        /// <summary>
        /// Fraction of the inner height that each tick covers, measured up from the bottom edge.
        /// </summary>
        double tickHeight = 0.25;
        public PlaybackBar()
        {
            InitializeComponent();
            // Binding or drawing errors during construction are swallowed, so the bar can still
            // appear without some bindings or ticks.
            try
            {
                setBindings();
                drawTickMarks();
            }
            catch (Exception) { }
        }

        private void setBindings()
        {
            pBarConverter = new PlaybarConverter(MainImage);
            Binding b = new Binding();
            b.Source = MasterPlaybackManager.SharedPlaybackManager;
            b.Path = new PropertyPath("CurrentPlaceInSong");
            // TwoWay, so moving the seek line can write CurrentPlaceInSong as well as follow it.
            b.Mode = BindingMode.TwoWay;
            b.Converter = pBarConverter;
            BindingOperations.SetBinding(SeekBar, Canvas.LeftProperty, b);

            b = new Binding();
            b.Source = MasterPlaybackManager.SharedPlaybackManager;
            b.Path = new PropertyPath("IsPlaying");
            // This is the default one-way binding: PlayButton changes the manager's IsPlaying, and
            // this property picks up the new value.
            BindingOperations.SetBinding(this, PlaybackBar.IsPlayingProperty, b);

            //binding for autoscroll
            b = new Binding();
            b.Source = MaestroManager.SharedDataManager;
            b.Path = new PropertyPath("GlobalAutoScroll");
            // Follows the manager value that the Autoscroll handler toggles.
            BindingOperations.SetBinding(this, PlaybackBar.AutoScrollProperty, b);

            //binding for syncdisplays
            b = new Binding();
            b.Source = MaestroManager.SharedDataManager;
            b.Path = new PropertyPath("SyncDisplays");
            // Follows the manager value that the Sync button toggles.
            BindingOperations.SetBinding(this, PlaybackBar.SyncDisplaysProperty, b);

        }

        private void drawTickMarks()
        {
            List<double> tickPoints;
            double maxValue;
            // Fallback scale: 100 ticks at 0, 1, ... 99 over a maximum of 100, so they sit evenly
            // spaced across the width.
            if (libraryData == null || !libraryData.HasBaseTempoMap)
            {
                tickPoints = new List<double>();
                for (int i = 0; i < 100; i++) tickPoints.Add(i);
                maxValue = 100;
            }
            else
            {
                // The song length is the latest interval end in the tempo map. Tick positions come
                // from GetNotesFromTotalSong with argument 1.
                maxValue = libraryData.MasterTempoMap.Intervals.Max(x => x.End);
                tickPoints = GenotypeActivator.GetNotesFromTotalSong(libraryData.MasterTempoMap, 1);
            }
            drawTicks(tickPoints, maxValue);
        }

        private void drawTicks(List<double> tickPoints, double maxValue)
        {
            DrawingGroup dg = (DrawingGroup)Resources["GeometryDrawingGroup"];
            // The group is cleared first so that redraws after each resize do not stack ticks on
            // the old ones.
            dg.Children.Clear();

            GeometryGroup gg = addGeometryGroup(Brushes.Maroon, new Pen(Brushes.Maroon, 3), dg);
            double height = ActualImageHeight;
            double t;
            foreach (double tic in tickPoints)
            {
                // Maps a tick to a horizontal pixel position using the border's full ActualWidth.
                // Example: tick 25 with maxValue 100 and width 400 gives 100.
                t = tic / maxValue * border.ActualWidth;
                // Each tick runs from the bottom edge up to 75% of the height. With a height of 40
                // it spans y = 40 to y = 30.
                gg.Children.Add(new LineGeometry(new Point(t, height), new Point(t, (1 - tickHeight) * height)));
            }
            // The seek line is rebuilt on every tick redraw so it also picks up the new height.
            drawSeekBar();
        }

        /// <summary>
        /// Wraps a new GeometryGroup in a GeometryDrawing appended to dg. A null brush or pen
        /// leaves that part unset, and callers add shapes to the returned group.
        /// </summary>
        private GeometryGroup addGeometryGroup(Brush brush, Pen pen, DrawingGroup dg)
        {
            GeometryDrawing gd = new GeometryDrawing();
            GeometryGroup gg = new GeometryGroup();
            if (brush != null) gd.Brush = brush;
            if (pen != null) gd.Pen = pen;

            gd.Geometry = gg;
            dg.Children.Add(gd);
            return gg;
        }

        private double ActualImageHeight
        {
            get
            {
                // Inner height between the border edges: 50 with top and bottom thickness 2 each
                // gives 46.
                return border.ActualHeight - border.BorderThickness.Top - border.BorderThickness.Bottom;

            }
        }
        private double ActualImageWidth
        {
            get
            {
                return (border.ActualWidth - border.BorderThickness.Left - border.BorderThickness.Right);
            }
        }


        private void drawSeekBar()
        {
            DrawingGroup dg = (DrawingGroup)Resources["SeekDrawingGroup"];
            dg.Children.Clear();

            GeometryGroup gg = addGeometryGroup(Brushes.Blue, new Pen(Brushes.Blue, 3), dg);

            // Vertical line at x = 0 spanning the full inner height, from the bottom edge to the
            // top.
            gg.Children.Add(tickGeometry=new LineGeometry(new Point(0, ActualImageHeight), new Point(0, 0)));
        }

        private void PlayButton_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Only the manager is flipped; IsPlaying here updates through the binding.
            MasterPlaybackManager.SharedPlaybackManager.IsPlaying = !MasterPlaybackManager.SharedPlaybackManager.IsPlaying;
        }

        private void Autoscroll_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            MaestroManager.SharedDataManager.GlobalAutoScroll = !MaestroManager.SharedDataManager.GlobalAutoScroll;
        }

        private void Reset_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Stops playback before rewinding the position to 0.
            MasterPlaybackManager.SharedPlaybackManager.IsPlaying = false;
            MasterPlaybackManager.SharedPlaybackManager.CurrentPlaceInSong = 0;
        }


        private void MainImage_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            drawTickMarks();
        }

        private void border_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            drawTickMarks();
        }

        private void border_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // A zero width would make the fraction below divide by zero, so the click is ignored
            // then.
            if (MainImage.ActualWidth > 0)
            {
                // Example: a click at x = 150 on a 600-wide image gives 0.25 of the song.
                seekPlace = e.GetPosition(MainImage).X / MainImage.ActualWidth;
                MasterPlaybackManager.SharedPlaybackManager.setFractionalPlaybackTime(seekPlace);
            }
        }

        private void SeekBar_SizeChanged(object sender, SizeChangedEventArgs e)
        {
        }

        private void SettingsButton_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // setSettingsView must have supplied programSettings first, or this dereferences null.
            programSettings.ShowHandlerDialog(null);
        }

        private void SyncButton_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            MaestroManager.SharedDataManager.SyncDisplays = !MaestroManager.SharedDataManager.SyncDisplays;
        }

        public void setSettingsView(ProgramSettings SettingsView)
        {
            programSettings = SettingsView;
        }
    }
}
