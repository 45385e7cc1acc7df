/*
 * Hosts three conductor panels, for time, beat and measure inputs, and attaches them to a
 * library's conductor component. A caller passes a library key to setLibraryObject, which looks
 * the library up through the shared data manager and gets or creates its conductor component. On
 * the first call initConductors creates a pitch and a rhythm conductor for each input type and
 * stores their keys; every later call hands the same stored keys to the panels along with the new
 * component. The IsPlaying, HasTime, HasBeat and HasMeasure dependency properties default to
 * false, and setConductorBinding can tie IsPlaying two-way to the shared MIDI player.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using PrinoZa;
using PrinoZa.Base;
using PrinoZa.Sequencing;
using MaestroLibrary;
using MaestroLibrary.Settings;
using MaestroLibrary.MasterManagers;
using MaestroLibrary.Sequencing;
using NEAT.Evolution;
using Toub.Sound.Midi;
using NEAT.Enums;
using NEAT.Networks;
using PrinoZa.Playback;
using PrinoZa.Interfaces;

namespace NEATVisuals 
{
    /// <summary>
    /// Interaction logic for ConductorInputs.xaml
    /// </summary>
    public partial class ConductorInputs : System.Windows.Controls.UserControl, iPlaybackAwareDisplay, iPairingDisplay, iKeyObject
    {
        #region DependencyProperties&Instance Variables)
        /// <summary>
        /// Registered as a dependency property so it can be the target of the binding made in
        /// setConductorBinding; defaults to false until bound or set.
        /// </summary>
        public static readonly DependencyProperty IsPlayingProperty =
                DependencyProperty.Register("IsPlaying", typeof(bool),
                typeof(ConductorInputs), new UIPropertyMetadata(false));
        public bool IsPlaying { get { return (bool)GetValue(IsPlayingProperty); } set { SetValue(IsPlayingProperty, value); } }

        /// <summary>
        /// HasTime, HasBeat and HasMeasure follow the same pattern: each is a bool dependency
        /// property that defaults to false, read and written through its CLR wrapper.
        /// </summary>
        public static readonly DependencyProperty HasTimeProperty =
                DependencyProperty.Register("HasTime", typeof(bool),
                typeof(ConductorInputs), new UIPropertyMetadata(false));
        public bool HasTime { get { return (bool)GetValue(HasTimeProperty); } set { SetValue(HasTimeProperty, value); } }

        public static readonly DependencyProperty HasBeatProperty =
                DependencyProperty.Register("HasBeat", typeof(bool),
                typeof(ConductorInputs), new UIPropertyMetadata(false));
        public bool HasBeat { get { return (bool)GetValue(HasBeatProperty); } set { SetValue(HasBeatProperty, value); } }

        public static readonly DependencyProperty HasMeasureProperty =
                DependencyProperty.Register("HasMeasure", typeof(bool),
                typeof(ConductorInputs), new UIPropertyMetadata(false));
        public bool HasMeasure { get { return (bool)GetValue(HasMeasureProperty); } set { SetValue(HasMeasureProperty, value); } }

        private string selectedSourceFile;
        private string libraryName;
        private LComponent relevantMidiComponent;
        LibraryObject inputLibraryObject;
        LComponent conductorComp;

        /// <summary>
        /// Keys returned by createCustomConductor for the pitch and rhythm network of each input
        /// type; filled once in initConductors and reused on later setLibraryObject calls, so the
        /// same conductors are reattached to each new conductor component.
        /// </summary>
        int timePitch, timeRhythm;
        int beatPitch, beatRhythm;
        int measurePitch, measureRhythm;

        int timeKey;
        int measureKey;
        int beatKey;
        #endregion
        /// <summary>
        /// Guards initConductors so the six conductors are created only on the first
        /// setLibraryObject call; later calls go to the else branch.
        /// </summary>
        bool initialized = false;
        #region Init
        public ConductorInputs()
        {
            InitializeComponent();
            
        }

        /// <summary>
        /// Binds IsPlaying two-way to the shared MIDI player's IsPlaying, so a change on either
        /// side updates the other; if binding throws, the exception is swallowed and IsPlaying
        /// keeps its current value.
        /// </summary>
        private void setConductorBinding()
        {
            try
            {
                Binding b = new Binding();
                b.Source = MasterMidiPlayer.SharedMidiPlayer;
                b.Path = new System.Windows.PropertyPath("IsPlaying");
                b.Mode = BindingMode.TwoWay;
                SetBinding(IsPlayingProperty, b);
            }
            catch (Exception e)
            {
                //Since not all DataPanel Tabs are bound to the IsPlaying property of the MasterMidiPlayer.
            }
        }

        public void setLibraryObject(int uniqueLibraryKey)
        {
            // The result is dereferenced on the next line, so the key must name an existing
            // library collection.
            inputLibraryObject = MaestroManager.SharedDataManager.getLibraryCollection(uniqueLibraryKey);
            // Reassigned on every call, so the panels always receive the component of the library
            // just looked up.
            conductorComp = inputLibraryObject.getOrCreateConductorComponent();
            // Conductors are created only once per control. Each later call hands the panels the
            // new conductorComp: Done leaves a cloned library to edit, and Cancel refills the
            // library with cloned components.
            if(!initialized)
                initConductors();
            else
            {
                TimeConductor.setLibraryModifier("Time", conductorComp, timePitch, timeRhythm);
                BeatConductor.setLibraryModifier("Beat", conductorComp, beatPitch, beatRhythm);
                MeasureConductor.setLibraryModifier("Measure", conductorComp, measurePitch, measureRhythm);
            }
        }

        /// <summary>
        /// Sets initialized first, then for each input type creates a pitch and a rhythm conductor
        /// and passes both keys, the input's name and conductorComp to its panel; conductorComp
        /// must already be set, which setLibraryObject does before calling here.
        /// </summary>
        private void initConductors()
        {
            initialized = true;
            timePitch = MaestroManager.SharedDataManager.createCustomConductor(PrinoZa.GenotypeNetworkType.Pitch, "X", InputDefinitionType.Time);
            timeRhythm = MaestroManager.SharedDataManager.createCustomConductor(PrinoZa.GenotypeNetworkType.Rhythm, "X", InputDefinitionType.Time);
            TimeConductor.setLibraryModifier("Time", conductorComp, timePitch, timeRhythm);

            beatPitch = MaestroManager.SharedDataManager.createCustomConductor(PrinoZa.GenotypeNetworkType.Pitch, "X", InputDefinitionType.Beat);
            beatRhythm = MaestroManager.SharedDataManager.createCustomConductor(PrinoZa.GenotypeNetworkType.Rhythm, "X", InputDefinitionType.Beat);
            BeatConductor.setLibraryModifier("Beat", conductorComp, beatPitch, beatRhythm);

            measurePitch = MaestroManager.SharedDataManager.createCustomConductor(PrinoZa.GenotypeNetworkType.Pitch, "X", InputDefinitionType.Measure);
            measureRhythm = MaestroManager.SharedDataManager.createCustomConductor(PrinoZa.GenotypeNetworkType.Rhythm, "X", InputDefinitionType.Measure);
            MeasureConductor.setLibraryModifier("Measure", conductorComp, measurePitch, measureRhythm);
        }
        #endregion
        private void bd_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {

        }

        public void redrawRequested(iPairingData ipd, double rewindValue)
        {
        }

        public void dataCacheCleared(iPairingData ipd)
        {
        }

        public void tickClock(iPairingData ipd, double locationInSong, double totalTime)
        {
            
        }
        public int UniqueKey
        { 
            get;
            set; 
        }

        internal void depairAndCleanDisplays()
        {
        }

        private void checkBoolInLibrary()
        {
        }

        public void removeData(IntList dataToRemove)
        {
        }

        private void Time_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
        }

        private void Beat_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
        }

        private void Measure_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
        }



    }
}
