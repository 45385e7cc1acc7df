namespace NEATVisuals
{
    using System.IO;
    using System.Windows;
    using MaestroLibrary.MasterManagers;
    using NEAT.MasterManagers;
    using PrinoZa.Playback;

    /// <summary>
    /// Interaction logic for MainWindow.xaml: the start screens pick a song or a saved session,
    /// then the evolution screen is joined to the managers.
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();

            StartScreen.LoadMidiClick = (s, e) => startSong(MaestroManager.GetFileDialogue("MIDI Files (*.mid)|*.mid; ", App.SongsFolder));
            StartScreen.QuickstartClick = (s, e) => showScreen(SongScreen);
            StartScreen.LoadFileClick = (s, e) =>
            {
                if (MaestroManager.LoadManagerDialogue(this))
                    startEvolution(MasterEvolutionManager.SharedEvolutionManager.AllMultiEvolutionKeys[0]);
            };

            SongScreen.ScarboroughFairClick = (s, e) => startSong(Path.Combine(App.SongsFolder, "ScarboroughFair.mid"));
            SongScreen.BadGirlsLamentClick = (s, e) => startSong(Path.Combine(App.SongsFolder, "BadGirlsLament.mid"));
            SongScreen.NancyWhiskeyClick = (s, e) => startSong(Path.Combine(App.SongsFolder, "NancyWhiskey.mid"));
            SongScreen.CancelClick = (s, e) => showScreen(StartScreen);

            Playback.setSettingsView(Settings);
            CurrentInstrument.SelectedClick += (s, e) => InstrumentPopup.IsOpen = true;
            InstrumentSelector.DoneClick = (s, e) => InstrumentPopup.IsOpen = false;
            // The bar passes the sources of all muted tracks; muting the master track mutes the base track.
            MidiOptions.MutedStringChange += muted =>
            {
                if (muted.Contains(MaestroManager.SharedDataManager.MasterMidiTrack?.MidiSource))
                    MasterPlaybackManager.SharedPlaybackManager.muteBaseTrack();
                else
                    MasterPlaybackManager.SharedPlaybackManager.unmuteBaseTrack();
                MasterPlaybackManager.SharedPlaybackManager.ReloadLibrary = true;
            };
        }

        void showScreen(UIElement screen)
        {
            StartScreen.Visibility = SongScreen.Visibility = EvolutionScreen.Visibility = Visibility.Collapsed;
            screen.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// The song's tracks become the input library of a new multi-evolution, named after the
        /// file, and its first generation is started. A null file means the dialog was cancelled.
        /// </summary>
        void startSong(string midiFile)
        {
            if (midiFile == null || !MaestroManager.SharedDataManager.addMidiTrackData(midiFile))
                return;

            var track = MaestroManager.SharedDataManager.getMidiTrackData(midiFile);
            MaestroManager.SharedDataManager.addMidiTracksToLibraryCollection(midiFile, midiFile, track.DecomposedMidi.AllMidiInfo);

            int memKey = MasterEvolutionManager.SharedEvolutionManager.createMultiEvolution(midiFile);
            // A failed start has already told the user why; MIDI Inputs -> Done starts it again.
            MasterEvolutionManager.SharedEvolutionManager.initStartMultiGeneration(memKey);
            startEvolution(memKey);
        }

        /// <summary>
        /// The network view and instrument selector must reach the canvas before
        /// setEvolutionKeys, which shows the population and loads its first individual.
        /// </summary>
        void startEvolution(int memKey)
        {
            int semKey = MasterEvolutionManager.SharedEvolutionManager.FirstSingleEvolutionKey(memKey);

            EvolutionCanvas.setNetworkView(NetworkView);
            EvolutionCanvas.setInstrumentSelector(InstrumentSelector, CurrentInstrument);
            EvolutionCanvas.setInstrumentEvolution(memKey);

            showScreen(EvolutionScreen);
            EvolutionCanvas.setEvolutionKeys(memKey, semKey, 0,
                MaestroManager.SharedDataManager.sensorsForEvolution(semKey).TotalObjectTime);
        }
    }
}
