using System;
using System.Linq;
using System.Windows.Controls;
using System.Windows;
using MaestroLibrary.Sequencing;
using System.Threading;
using PrinoZa.Base;
using PrinoZa.Playback;
using System.Windows.Threading;

/* Interaction logic for code behind file for SingleLibraryObject.xaml
 * This class is the UI class to show the child panels related to loading
 *only one library piece.
 *
 * Flags:
 * AutoPlayAfterLoading: auto plays the single library object loaded by this
 * AutoLoadForPlayback: insertLibraryData automatically calls MPM.loadInstrument
 * ClearAccompaniment: clears the accompaniment before loading
 * 
 * insertLibraryData: called from the libraryBlock which has a reference to this object
 * */         
namespace NEATVisuals.WPF
{
    /// <summary>
    /// Interaction logic for SingleLibraryObject.xaml
    /// </summary>
    public partial class SingleLibraryObject : UserControl, iLibraryDataInserter, iSelectableObject
    {

        public static readonly DependencyProperty IsSelectedProperty = DependencyProperty.Register("IsSelected", typeof(bool), typeof(SingleLibraryObject), new UIPropertyMetadata(false));

        /// <summary>
        /// True if we are selected. False otherwise
        /// </summary>
        public bool IsSelected
        {
            get { return (bool)GetValue(IsSelectedProperty); }
            set { SetValue(IsSelectedProperty, value); }
        }

        /// <summary>
        /// true if we should auto load for accompaniment after clicked
        /// </summary>
        public bool AutoLoadForPlayback
        {
            get;
            set;
        }

        /// Begin Member Variables
        /// <summary>
        /// true if we should auto play after clicked
        /// </summary>
        public bool AutoPlayAfterLoading
        {
            get;
            set;
        }
       
        /// <summary>
        /// true if we should clear the previous accompaniment
        /// </summary>
        public bool ClearAccompaniment
        {
            get;
            set;
        }

        /// <summary>
        /// Delay in milliseconds before playback starts
        /// after loading
        /// </summary>
        private int tempMilliSecondPlayDelay = 500;

        /// <summary>
        /// Since MPM is now its own thread, this Timer initiated after this object
        /// is loaded via a click is used to trigger MPM.isplaying = true;
        /// If we don't delay, the MPM will spin and try to play non-existent blocks
        /// </summary>
        System.Threading.Timer tempPlayTimer;

        // this is a ref so we can reload from time stamp
        MaestroLibrary.Sequencing.LibraryObject savedObject = null;

        private double lastStart;

        private double lastEnd;

        /// End Member Variables

        public SingleLibraryObject()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Will auto load for accompaniment / auto play if these flags are on.
        /// </summary>
        /// <param name="libObject"></param>
        /// <param name="startTime"></param>
        /// <param name="endTime"></param>
        /// <returns></returns>
        public bool insertLibraryData(MaestroLibrary.Sequencing.LibraryObject libObject, double startTime, double endTime)
        {
            // Display updates first; the fields below keep the values so the timer callback can
            // reload the same range.
            TimelessDataShell.setTimelessDisplayData(libObject, startTime, endTime, null);
            lastStart = startTime;
            lastEnd = endTime;
            savedObject = libObject;

            // Removal runs before the load below, so the newly loaded object is not cleared with
            // the old accompaniment.
            if (ClearAccompaniment)
                MasterPlaybackManager.SharedPlaybackManager.permanentRemoveBaseTrack();
            if (AutoLoadForPlayback)
                MasterPlaybackManager.SharedPlaybackManager.loadLibraryObject(libObject, startTime, endTime, null);
            if (AutoPlayAfterLoading)
            {
                // this part decouples the loading between the playback manager and this method, which is called
                // from a different thread (GUI/ProcessEvt)
                if (tempPlayTimer != null)
                    tempPlayTimer.Dispose();
                // One-shot: Timeout.Infinite stops repeats, and disposing the previous timer means
                // only the last insert starts playback.
                tempPlayTimer = new System.Threading.Timer(playTimerCallback, null, tempMilliSecondPlayDelay, Timeout.Infinite);
            }
            return true;
        }

        /// <summary>
        /// Callback on a new thread from the timer
        /// This goes back to the main thread to execute the
        /// reload and playIsPlaying = true
        /// </summary>
        /// <param name="state"></param>
        private void playTimerCallback(object state)
        {
            // we are on a new thread created here!
            NullMethodHandler nmh = () =>
            {
                // Runs on the playback manager's dispatcher, so the load and IsPlaying change
                // happen on that thread, not the timer thread.
                if (savedObject != null)
                {
                    // Loads here when AutoLoadForPlayback was off, so auto play still has data to
                    // play.
                    if (!savedObject.IsLoaded) // it won't be loaded unless this pic is clicked (maybe it was loaded elsewere)
                        MasterPlaybackManager.SharedPlaybackManager.loadLibraryObject(savedObject, lastStart, lastEnd, null);
                    MasterPlaybackManager.SharedPlaybackManager.IsPlaying = true;
                }
            };
            MasterPlaybackManager.SharedPlaybackManager.Dispatcher.BeginInvoke(nmh);
        }
    }
}
