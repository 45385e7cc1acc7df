/*
 * Draws a library object's notes as geometry, keeps a seek bar over the playback position, and
 * turns mouse clicks and drags into seeking or scrolling. A redraw from the base panel calls
 * drawTimelessDataList, which works out a pitch range and pixel sizes and builds a
 * NoteDisplayTree. That tree is kept in oldNotesOnDisplay so updateCurPlay can highlight notes and
 * the next redraw can clear it. A mouse press captures the pointer and records its X. Moves add up
 * the distance to tell a drag from a click, and release either seeks or scrolls, then resets the
 * drag state.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Linq;
using System.Windows.Input;
using System.Windows.Media.Animation;

using MaestroLibrary;
using NEAT.MasterManagers;
using PrinoZa;
using PrinoZa.MasterManagers;
using PrinoZa.Sequencing;
using MaestroLibrary.MasterManagers;
using MaestroLibrary.MidiImport;
using MaestroLibrary.Sequencing;
using MaestroLibrary.Settings;
using MaestroLibrary.TimelessData;
using PrinoZa.Playback;

namespace NEATVisuals {
	/// <summary>
	/// Interaction logic for TimelessDisplayShell.xaml
	/// </summary>
	public partial class TimelessDisplayShell : LibraryDisplayPanel {
		#region Fields
		#region Private Fields
		// Stores the data converter
		//-------------------------
		AutoTickConverter pBarConverter;

		// stores the geometry needed for the play tick
		//---------------------------------------------
        LineGeometry tickGeometry = null;

		// stores starting information for drag operations
		bool mouseDown = false;
		/// <summary>
		/// Set once the added-up pointer movement passes dragThresh, which stops the button release
		/// from acting as a click.
		/// </summary>
		bool isDragging = false;
		double dragThresh = 5;
		double lastX;
		/// <summary>
		/// Total absolute horizontal movement in pixels since the button went down; clearDrag
		/// resets it.
		/// </summary>
		double xSum = 0;
		#endregion
		#endregion

        public TimelessDisplayShell()
        {
            // The XAML elements, such as SeekBar, must exist before setBindings refers to them.
            InitializeComponent();
			setBindings ();
        }

		/// <summary>
		/// Binds the seek bar's Canvas.Left to the shared playback position, passing the value
		/// through a converter built with this panel.
		/// </summary>
		private void setBindings () {
			// for the current play position
			pBarConverter = new AutoTickConverter (this);
			
			Binding pbarBind = new Binding();
			pbarBind.Source = MasterPlaybackManager.SharedPlaybackManager;
			pbarBind.Path = new PropertyPath("CurrentPlaceInSong", null);
			pbarBind.Converter = pBarConverter;
			BindingOperations.SetBinding(SeekBar, Canvas.LeftProperty, pbarBind);
		}

        #region Drawing Functions

        #region drawTimelessDataList(LibraryObject)

        /// <summary>
        /// For networks, set up the data to be displayed
        /// </summary>
        /// <param name="libraryInformation">L object.</param>
        public override void drawTimelessDataList (LibraryObject libraryInformation) {
	       
            List<EventIntervalList> lilList = libraryInformation.NotesToDisplay (NetworkDisplayType, displayStartTime, displayEndTime, libraryFilter);
			// Static counter, shared by every instance, that goes up once per draw request.
			reRequests++;
			//set up the geometry needed for drawing
			DrawingGroup geometryGroup = (DrawingGroup)Resources["GeometryDrawingGroup"];
			// If neither the genetic nor the midi branch runs, the span passed on is -2 - (-1) =
			// -1.
			double minInsPitch = -1;
			double maxInsPitch = -2;
            // The previous tree is cleared first, so an empty result below leaves nothing drawn.
            if (oldNotesOnDisplay != null)
                oldNotesOnDisplay.clearDisplay();

            if (lilList.Count == 0) {
				geometryGroup.Children.Clear ();
				return;
			}

			int evKey = -1;

			// Calc mins and maxes
			//--------------------------
			if (libraryInformation.Objects.Any (x => x.ComponentDataType == DataType.Genetic)) {
				// The range comes from the first key of the first genetic object only.
				int outKey = libraryInformation.Objects.Where (x => x.ComponentDataType == DataType.Genetic).First ().AllKeys.First ();
				OutputTimelessData dataForRanges = MasterDataManager.SharedDataManager.getDataFromKey (outKey) as OutputTimelessData;
				string insName = MasterOutputManager.SharedOutputManager.instrumentForEvolution (dataForRanges.SingleEvolutionKey);

				// Scales MIDI note numbers (0 to 127) to fractions; for example, a note range of
				// 48 to 84 gives about 0.378 to 0.661.
				minInsPitch = GeneratorConfiguration.NoteRanges [insName][0] / 127.0;
				maxInsPitch = GeneratorConfiguration.NoteRanges [insName][1] / 127.0;
                evKey = dataForRanges.SingleEvolutionKey;
            }

			// For midi, also take it from range of midi in the library
			if (TakeRangeFromSong) {
				if (libraryInformation.Objects.Any (x => x.ComponentDataType == DataType.Midi)) {
					// Uses the highest MaxNote and lowest MinNote over all midi objects, replacing
					// any range from the genetic branch.
					maxInsPitch = libraryInformation.Objects.Where (x => x.ComponentDataType == DataType.Midi)
								.Max (x => MaestroManager.SharedDataManager.getMidiTrackData (x.DataTypeIdentifier).DecomposedMidi.MaxNote);

					minInsPitch = libraryInformation.Objects.Where (x => x.ComponentDataType == DataType.Midi)
								.Min (x => MaestroManager.SharedDataManager.getMidiTrackData(x.DataTypeIdentifier).DecomposedMidi.MinNote);

				}
			}




			// With no explicit size, the actual size is used; otherwise the larger of the two,
			// minus the border. For example, width NaN, ActualWidth 400 and borders of 1 give 400
			// - 2 + 2 = 400.
			double parentHeight = ((double.IsNaN (Height)) ? ActualHeight : Math.Max (Height, ActualHeight)) - (border.BorderThickness.Top + border.BorderThickness.Bottom);
			double genoWidth = ((double.IsNaN (Width)) ? ActualWidth : Math.Max (Width, ActualWidth)) - (border.BorderThickness.Left + border.BorderThickness.Right) + 2;

			PlaybackSettings tPlay = sharedSettings.playSettingsForEvolution (-1);

			// For example, TPB 480 with 4 beats gives 1920 ticks per measure, and TicksPerBeat 96
			// gives a tickWidth of 5.
			double measureWidth = MasterSettingsManager.TPB * tPlay.midiSettings.BeatsPerMeasure;
			double tickWidth =  1.0 * MasterSettingsManager.TPB / tPlay.midiSettings.TicksPerBeat;

			NoteDisplayTree lDisplay = new NoteDisplayTree (geometryGroup, lilList, displayStartTime
				, displayEndTime, genoWidth, parentHeight, tickWidth, measureWidth, WhatNetworkSees, DrawNoteText, evKey, minInsPitch, maxInsPitch - minInsPitch);

			// Kept so updateCurPlay can highlight notes and the next draw can clear them.
			oldNotesOnDisplay = lDisplay;
		}

		/// <summary>
		/// Builds the draw data for the seek bar
		/// </summary>
		private void drawSeekBar () {

			// Set up geometries
			DrawingGroup geometryGroup = (DrawingGroup)Resources["SeekDrawingGroup"];

			// The line is built only while the group is empty, so its height is fixed at the
			// ActualImageHeight of the first call.
			if (geometryGroup.Children.Count == 0) {
				geometryGroup.Children.Clear ();

				GeometryGroup tickGeomGroup = addGeometryGroup(Brushes.Blue, new Pen(Brushes.Blue, 3), geometryGroup);

				tickGeomGroup.Children.Add (tickGeometry = new LineGeometry(new Point(0, ActualImageHeight), new Point(0,0)));


			}
		}

		/// <summary>
		/// Creates a geometry group based on a pen and brush
		/// </summary>
		/// <returns>The geometry group.</returns>
		/// <param name="brush">Brush.</param>
		/// <param name="pen">Pen.</param>
		/// <param name="dg">Draw Group.</param>
		GeometryGroup addGeometryGroup(Brush brush, Pen pen, DrawingGroup dg) {
			GeometryDrawing geoDrawing = new GeometryDrawing();
			GeometryGroup gGroup = new GeometryGroup();
			// A null brush or pen is simply left unset on the drawing.
			if (brush != null) geoDrawing.Brush = brush;
			if (pen != null) geoDrawing.Pen = pen;
			geoDrawing.Geometry = gGroup;
			dg.Children.Add(geoDrawing);
			return gGroup;
		}

        #endregion
        #endregion

        /// <summary>
        /// Gets the height of the frame minus the border thickness
        /// </summary>
        /// <value>The height of the actual image.</value>
        double ActualImageHeight {
			get {
				return border.ActualHeight - border.BorderThickness.Top - border.BorderThickness.Bottom;
			}
		}

		private void SeekBar_SizeChanged (object sender, SizeChangedEventArgs e) {
		}

		/// <summary>
		/// Unlike the base version, this draws the seek bar and highlights notes even while
		/// auto-scrolling.
		/// </summary>
		public override void updateCurPlay () {
			if ((oldNotesOnDisplay != null && libraryData.IsLoaded) || ForceUpdateDisplay) {
				if (AutoScroll)
					moveStartingTickAbsWithBuffer(currentPlaybackPosition);
			}

				drawSeekBar ();

			if (oldNotesOnDisplay != null)
				oldNotesOnDisplay.setHighlight (currentPlaybackPosition - PlayBarOffset);

		}


		private void MainImage_SizeChanged (object sender, SizeChangedEventArgs e) {
		}

		private void Main_Loaded (object sender, RoutedEventArgs e) {

		}

		private void Main_SizeChanged (object sender, SizeChangedEventArgs e) {

			// Fits the image inside the border, then redraws so the notes scale to the new size.
			MainImage.Width = border.ActualWidth - border.BorderThickness.Left - border.BorderThickness.Right;
			MainImage.Height = ActualImageHeight;



				redrawLibraryData ();
		}

		private void Main_MouseLeftButtonUp (object sender, MouseButtonEventArgs e) {
			ReleaseMouseCapture();
			// Width must be positive for the division below. A press that became a drag does
			// nothing here.
			if (MainImage.Width > 0 && !isDragging) {

				// For example, a click at 150 px of 300 gives 0.5. With a start of 1000 and a
				// window of 4000, that seeks to 3000.
				double clickPos = e.GetPosition(MainImage).X / MainImage.Width;

				if (libraryData.IsLoaded) {
					bool tPlaying = MasterPlaybackManager.SharedPlaybackManager.IsPlaying;
					// Playback is stopped while the position changes, then restarted only if it
					// had been playing.
					MasterPlaybackManager.SharedPlaybackManager.IsPlaying = false;
					MasterPlaybackManager.SharedPlaybackManager.CurrentPlaceInSong = CurrentStartTime + clickPos * TotalTimeToDisplay;

					if (tPlaying)
						MasterPlaybackManager.SharedPlaybackManager.IsPlaying = tPlaying;

				} else {
					// Without loaded data, the window scrolls so the clicked time, minus
					// bufferAbs, becomes the start, kept within 0 and TotalObjectTime.
					moveStartingTickAbsWithBuffer(Math.Min(Math.Max(0, CurrentStartTime + clickPos * TotalTimeToDisplay), libraryData.TotalObjectTime));
				}


			}

			clearDrag();
		}

		private void clearDrag () {
			isDragging = false;
			mouseDown = false;

			xSum = 0;
		}

		private void Main_MouseMove (object sender, MouseEventArgs e) {
			// A zero width would make timePerPixel infinite.
			if (!mouseDown || MainImage.Width == 0)
				return;
			
			double x = e.GetPosition (MainImage).X;

			// Playing with unloaded data counts as real-time. Here SyncDisplays is switched off,
			// the value the base panel binds to ForceUpdateDisplay.
			bool alreadyRealtimePlaying = MasterPlaybackManager.SharedPlaybackManager.IsPlaying && !libraryData.IsLoaded;
			if (alreadyRealtimePlaying)
				MaestroManager.SharedDataManager.SyncDisplays = false;
			
			if (!MasterPlaybackManager.SharedPlaybackManager.IsPlaying || alreadyRealtimePlaying) {
				// Dragging right gives a negative dx and moves back in time. For example, 10 px
				// right with 4000 ticks over 400 px moves by -100 ticks.
				double dx = lastX - x;

				xSum += Math.Abs (dx);

				if (xSum > dragThresh)
					isDragging = true;

				// Calculate (time per pixel
				double timePerPixel = TotalTimeToDisplay / MainImage.Width;


				if (libraryData.IsLoaded) {
					MasterPlaybackManager.SharedPlaybackManager.CurrentPlaceInSong = MasterPlaybackManager.SharedPlaybackManager.CurrentPlaceInSong
						+ dx * timePerPixel;
				} else
                    moveStartingTickAbs(Math.Min(Math.Max(0, CurrentStartTime + dx * timePerPixel), libraryData.TotalObjectTime));
			}

			lastX = x;
		}


		private void Main_MouseEnter (object sender, MouseEventArgs e) {
		}

		private void Main_MouseLeave (object sender, MouseEventArgs e) {
		}

		private void Main_MouseLeftButtonDown (object sender, MouseButtonEventArgs e) {
			// Capture keeps moves and the release arriving even when the pointer leaves the
			// control.
			CaptureMouse();
			mouseDown = true;
			lastX = e.GetPosition(MainImage).X;
		}

		public static int reRequests = 0;
	}
}
