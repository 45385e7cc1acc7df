using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Linq;
using System.Windows.Media.Animation;

using MaestroLibrary;
using NEAT.MasterManagers;
using PrinoZa;
using PrinoZa.Base;
using PrinoZa.Sequencing;
using MaestroLibrary.MasterManagers;
using MaestroLibrary.Sequencing;
using MaestroLibrary.TimelessData;
using PrinoZa.Playback;
using PrinoZa.Interfaces;

namespace NEATVisuals {
	/// <summary>
	/// This class is for displaying a LibraryObject that has some WPF functionality
	/// </summary>
	public partial class LibraryDisplayPanel : UserControl, iPairingDisplay, iKeyObject {
		/// <summary>
		/// Length of a move animation in seconds.
		/// </summary>
		public static readonly double SecondsInMoveAnimation = 0.3;

		/// <summary>
		/// Tick marks are drawn between these two sizes; tickSizeVariation is their spread, here 30
		/// - 2 = 28.
		/// </summary>
		public static readonly int minimumTickSize = 2;
		public static readonly int maximumTickSize = 30;
		public static readonly int tickSizeVariation = maximumTickSize - minimumTickSize;

		/// <summary>
		/// Bound to the shared playback position in the constructor; every change runs
		/// updateCurPlay, so this is what makes the panel follow playback.
		/// </summary>
		public readonly static DependencyProperty currentPlaybackPositionProperty = DependencyProperty.Register (
			"currentPlaybackPosition", typeof (double), typeof (LibraryDisplayPanel),
			new UIPropertyMetadata (0.0, LibraryDisplayPanel.currentPlayPropertyChangedCallback)
			);

		/// <summary>
		/// Bound to the shared SyncDisplays flag. While true, updateCurPlay scrolls even before any
		/// notes have been drawn or the library is loaded.
		/// </summary>
		public readonly static DependencyProperty ForceUpdateDisplayProperty = DependencyProperty.Register (
			"ForceUpdateDisplay", typeof (bool), typeof (LibraryDisplayPanel),
			new UIPropertyMetadata (true)
			);

		/// <summary>
		/// Changing this property calls animateMoveStartTick with the new value.
		/// </summary>
		public readonly static DependencyProperty AnimatedStartTickProperty = DependencyProperty.Register (
			"AnimatedStartTick", typeof (double), typeof (LibraryDisplayPanel),
			new UIPropertyMetadata (0.0, LibraryDisplayPanel.startTickChange)
			);

		/// <summary>
		/// Bound to GlobalAutoScroll; when true the window follows the play position instead of
		/// only moving the highlight.
		/// </summary>
		public readonly static DependencyProperty AutoScrollProperty = DependencyProperty.Register (
			"AutoScroll", typeof (bool), typeof (LibraryDisplayPanel),
			new UIPropertyMetadata (true));

		protected Color _baseFillColor;
		protected Color _baseDisableFillColor;
		protected Color _basePitchFillColor;

		protected Pen _genoBorderPen;
		protected Pen _dividerLinePen;
		protected Pen _measureDividerLinePen;
		protected Pen _outputLevelLinePen;

		protected bool _dTrack;
		protected Color _drumFillColor;
		protected Color _drumDisableFillColor;
		protected Color _drumPitchFillColor;

		int displayIndex = 0;
		bool drawDisplayIndex = false;

		protected LibraryFilter libraryFilter;
		protected LibraryObject libraryData;
		protected double displayStartTime;
		protected double displayEndTime;

		protected bool drawNoteText = true;

		RandomColorGenerator randomColorGen = new RandomColorGenerator ();

		private bool whatNetworkSees;

		/// <summary>
		/// bufferPerc is a fraction of the whole song and is used by moveStartingTickWithBuffer;
		/// bufferAbs is in ticks and is used by moveStartingTickAbsWithBuffer.
		/// </summary>
		protected double bufferPerc = 0.05;
		protected double bufferAbs = 1000;

		/// <summary>
		/// The most recently built note tree. It stays null until a draw has found notes, and
		/// updateCurPlay treats that as "nothing drawn yet".
		/// </summary>
		protected NoteDisplayTree oldNotesOnDisplay;

		protected bool _disabledMode = false;

		/// <summary>
		/// Colors and the note text geometry are set up before the bindings, because a binding can
		/// fire updateCurPlay at once.
		/// </summary>
		public LibraryDisplayPanel () {

			NetworkDisplayType = GenotypeNetworkType.Pitch;

			setColors ();

			// The derived XAML refers to this group with StaticResource, so it has to exist before
			// InitializeComponent runs there.
			Resources.Add ("GeometryDrawingGroup", new DrawingGroup ());

			Typeface noteTypeface = new Typeface (FontFamily, FontStyle, FontWeight, FontStretch);

			TextGeometryHelper.BuildNoteGeometry (noteTypeface);

            // Reading the shared playback manager can throw when the sound library fails to load.
            // The panel is then still built, but it has no bindings and does not follow playback.
            try {
                if (sharedPlayback != null)
                {
                    Binding tPosBind = new Binding ();
                    tPosBind.Source = sharedPlayback;
                    tPosBind.Path = new PropertyPath ("CurrentPlaceInSong", null);
                    SetBinding (currentPlaybackPositionProperty, tPosBind);

                    Binding autoBind = new Binding ();
                    autoBind.Source = MaestroManager.SharedDataManager;
                    autoBind.Path = new PropertyPath ("GlobalAutoScroll", null);
                    SetBinding (AutoScrollProperty, autoBind);

                    Binding refreshBind = new Binding ();
                    refreshBind.Source = MaestroManager.SharedDataManager;
                    refreshBind.Path = new PropertyPath ("SyncDisplays", null);
                    SetBinding (ForceUpdateDisplayProperty, refreshBind);

                    MaestroManager.SharedDataManager.registerDisplayBound (this);
                }
            } catch (Exception e) {
                Console.WriteLine ("Error " + e.ToString () + " creating Library Display, likely a sound library issue (e.g. fluidwrapper)");
            }
        }

		protected MasterSettingsManager sharedSettings {
			get {
				return MasterSettingsManager.SharedSettingsManager;
			}
		}

		protected MasterOutputManager sharedOutputs {
			get {
				return MasterOutputManager.SharedOutputManager;
			}
		}

		protected MasterEvolutionManager sharedEvolution {
			get {
				return MasterEvolutionManager.SharedEvolutionManager;
			}
		}

		protected MasterPlaybackManager sharedPlayback {
			get {
				return MasterPlaybackManager.SharedPlaybackManager;
			}
		}

		public double currentPlaybackPosition {
			get { return (double)GetValue (currentPlaybackPositionProperty); }
			set { SetValue (currentPlaybackPositionProperty, value); }
		}

		private static void currentPlayPropertyChangedCallback (DependencyObject d, DependencyPropertyChangedEventArgs e) {

			// The cast is checked because the callback is static and could get any
			// DependencyObject.
			LibraryDisplayPanel libraryDisplay = d as LibraryDisplayPanel;

			if (libraryDisplay != null) {

				libraryDisplay.updateCurPlay ();
			}
		}

		public bool DrawNoteText {
			get { return drawNoteText; }
			set { drawNoteText = value; }
		}

		public bool ForceUpdateDisplay {
			get { return (bool)GetValue (ForceUpdateDisplayProperty); }
			set { SetValue (ForceUpdateDisplayProperty, value); }
		}

		/// <summary>
		/// Greatest absolute time (in ticks) of playing note in library
		/// </summary>
		public double TotalDataTime {
			get {
                // Returns -1 when there is no data, so range math that uses this value gives a
                // negative upper bound in that case.
                if (libraryData != null) {
                    return libraryData.TotalObjectTime;
                } else
                    return -1;
			}
		}

		/// <summary>
		/// The range of ticks that is currently displayed
		/// </summary>
		public double TotalTimeToDisplay {
			get { return displayEndTime - displayStartTime; }
		}

		/// <summary>
		/// For timeless displays, set up the data to be displayed
		/// </summary>
		/// <param name="lObject">L object.</param>
		/// <param name="initStart">Init start.</param>
		/// <param name="initEnd">Init end.</param>
		/// <param name="libFilter">Lib filter.</param>
		public void setTimelessDisplayData (LibraryObject lObject, double initStart, double initEnd, LibraryFilter libFilter = null) {
			setData (lObject, initStart, initEnd, libFilter);
			redrawLibraryData ();
		}

		/// <summary>
		/// A wrapper to simplify setting of data 
		/// </summary>
		/// <param name="lObject">L object.</param>
		/// <param name="initStart">Init start.</param>
		/// <param name="initEnd">Init end.</param>
		/// <param name="libFilter">Lib filter.</param>
		public virtual void setData (LibraryObject lObject, double initStart, double initEnd, LibraryFilter libFilter = null) {
			// Unpairs from the previous object so it stops sending callbacks to this panel. Data
			// is only stored, not drawn; callers redraw themselves.
			if (libraryData != null)
				libraryData.depair (this);
			libraryFilter = libFilter;
			DataContext = lObject;
			// Assumes lObject is not null; pair is called on it directly.
			lObject.pair (this);
			libraryData = lObject;
			displayStartTime = initStart;
			displayEndTime = initEnd;
		}

		public void moveStartingTickAbsWithBuffer (double absStart) {
			// Starts the window bufferAbs ticks before absStart. For absStart 5000, the window
			// starts at 4000, which leaves context on the left of the play bar.
			moveStartingTickAbs (absStart - bufferAbs);
		}

		public void moveStartingTickWithBuffer (double nStartTick) {
			// nStartTick is a fraction of the song, so the buffer is 5% of the song. For 0.30 the
			// start is 0.25, and clipping keeps it at 0 or more.
			moveStartingTick (nStartTick - bufferPerc);

		}

		public void moveStartingTick (double nStartTick) {

			// clip
			nStartTick = Math.Max (0, Math.Min (1.0, nStartTick));

			double absStart = nStartTick * TotalDataTime;

			moveStartingTickAbs (absStart);
		}

		public void moveStartingTickAbs (double absStart) {
			// don't change time of display (keeps width the same)
			double tTime = TotalTimeToDisplay;

			// don't go before beginning of song
			displayStartTime = Math.Max (0, Math.Min (absStart, TotalDataTime - tTime));

			// extend time window by the same amount
			displayEndTime = displayStartTime + tTime;

			// don't have beginning be after end
			displayStartTime = Math.Min (displayStartTime, displayEndTime);

			// move all of the geometry
			redrawLibraryData ();
		}

		public virtual void updateCurPlay () {
			// With auto scroll, the redraw moves the window and the highlight comes from the new
			// tree. Without it, only the highlight moves, shifted by PlayBarOffset.
			if ((oldNotesOnDisplay != null && libraryData.IsLoaded) || ForceUpdateDisplay) {
				if (AutoScroll)
					moveStartingTickAbsWithBuffer(currentPlaybackPosition);
				else if (oldNotesOnDisplay != null) {
					oldNotesOnDisplay.setHighlight (currentPlaybackPosition - PlayBarOffset);
				}
			}

		}

		/// <summary>
		/// Animateds the start tick.
		/// </summary>
		public double AnimatedStartTick {
			get { return (double)GetValue (AnimatedStartTickProperty); }
			set { SetValue (AnimatedStartTickProperty, value); }
		}

		private static void startTickChange (DependencyObject d, DependencyPropertyChangedEventArgs e) {

			LibraryDisplayPanel libraryDisplay = d as LibraryDisplayPanel;

			// No null check here, unlike currentPlayPropertyChangedCallback.
			libraryDisplay.animateMoveStartTick ((double)e.NewValue);

		}

		/// <summary>
		/// Moves the window to each start tick the AnimatedStartTick animation passes through.
		/// </summary>
		public void animateMoveStartTick (double startTick) {
			moveStartingTickAbs (startTick);
		}

		/// <summary>
		/// Gets or sets a value indicating whether this <see cref="NEATVisuals.LibraryDisplayPanel"/> show what network sees.
		/// </summary>
		/// <value><c>true</c> if show what network sees; otherwise, <c>false</c>.</value>
		public bool WhatNetworkSees {
			get { return whatNetworkSees; }
			set { whatNetworkSees = value; redrawLibraryData (); }
		}

		public double CurrentStartTime {
			get { return displayStartTime; }
		}

		public double CurrentEndTime {
			get { return displayEndTime; }
		}

		public bool DrawDisplayIndex {
			get { return drawDisplayIndex; }
			set {
				drawDisplayIndex = value;
			}
		}

		public int DisplayIndex {
			get { return displayIndex;}
			set { displayIndex = value; } 
		}

		int uniqueKey;
		public int UniqueKey {
			get => uniqueKey;
			set => uniqueKey = value;
		}

		public LibraryObject LibraryData {
			get { return libraryData; }
		}

		/// <summary>
		/// Gets or sets a value indicating whether this <see cref="NEATVisuals.LibraryDisplayPanel"/> is in disabled mode.
		/// Disable mode means that all the notes are dimmed
		/// </summary>
		/// <value><c>true</c> if disabled mode; otherwise, <c>false</c>.</value>
		public bool DisabledMode {
			get { return _disabledMode; }
			set {
				_disabledMode = value;
				redrawLibraryData ();
			}
		}

        public void dataCacheCleared(iPairingData ipd) {
            redrawLibraryData();
        }

        public void removeData(IntList dataToDelete) {
	        libraryData.Remove(dataToDelete);
        }

        public void redrawRequested(iPairingData ipd, double rewindValue) {
	        // A zero rewind only refreshes the view. Otherwise the shared play position steps back
	        // by rewindValue and is clamped at 0, and that triggers updateCurPlay through the
	        // binding.
	        if (rewindValue == 0)
		        updateCurPlay ();
            else
                MasterPlaybackManager.SharedPlaybackManager.CurrentPlaceInSong = Math.Max(MasterPlaybackManager.SharedPlaybackManager.CurrentPlaceInSong - rewindValue, 0);
        }

        public void songTickLocation(double locationInSong) { }

        public virtual void tickClock (iPairingData ipd, double playbackPosition, double totalTicks) {
			LibraryObject lObject = ipd as LibraryObject;
			if (lObject != null) {

			}
		}


		/// <summary>
		/// Sets the start and end of the current display
		/// </summary>
		/// <param name="start">New start time</param>
		/// <param name="end">New end time</param>
		public void setStartAndEnd (double start, double end) {

			// No clamping to the song length. Only start > end is corrected, by collapsing the
			// start onto the end.
			displayStartTime = start;
			displayEndTime = end;

			displayStartTime = Math.Min (displayStartTime, displayEndTime);

			// move all of the geometry
			redrawLibraryData ();
		}

		private void setColors () {
			_dividerLinePen = new Pen (Brushes.Gray, 3);
			_outputLevelLinePen = new Pen (Brushes.Black, 3);
			_measureDividerLinePen = new Pen (Brushes.Red, 2);

			_genoBorderPen = new Pen (Brushes.Black, 5);

			_baseFillColor = Colors.Purple;

			_baseDisableFillColor = Colors.Gray;

			_basePitchFillColor = Colors.Pink;

			_drumPitchFillColor = Colors.HotPink;
			_drumFillColor = Colors.CadetBlue;
            _drumDisableFillColor = Colors.Honeydew;
		}

		public void refreshDisplay () {
			redrawLibraryData ();
		}

		protected void redrawLibraryData () {
            // Nothing is redrawn for missing or empty data, so the last drawn geometry stays on
            // screen.
            if (libraryData == null || libraryData.Objects.Count == 0)
                return;

            drawTimelessDataList (libraryData);
		}

		public GenotypeNetworkType NetworkDisplayType {
			get => networkDisplayType;
			set => networkDisplayType = value;
		}

		 GenotypeNetworkType networkDisplayType;

		public bool TakeRangeFromSong {
			get => takeRangeFromSong;
			set => takeRangeFromSong = value;
		}

		 bool takeRangeFromSong;

		/// <summary>
		/// For networks, set up the data to be displayed
		/// </summary>
		/// <param name="libraryInformation">L object.</param>
		public virtual void drawTimelessDataList (LibraryObject libraryInformation) {

		}

		/// <summary>
		/// Gets a value indicating whether auto scroll is on
		/// </summary>
		/// <value><c>true</c> if auto scroll; otherwise, <c>false</c>.</value>
		public bool AutoScroll {
			get { return (bool)GetValue (AutoScrollProperty); }
		}

		/// <summary>
		/// Copies all data to this panel from another panel
		/// </summary>
		/// <param name="oToCopy">O to copy.</param>
		public void copyData (LibraryDisplayPanel oToCopy) {
			// The source panel's filter is not copied; the filter is reset to null.
			setData (oToCopy.libraryData, oToCopy.displayStartTime, oToCopy.displayEndTime);
		}

		public double PlayBarOffset {
			get => playBarOffset;
			set => playBarOffset = value;
		}

		double playBarOffset;
	}
}
