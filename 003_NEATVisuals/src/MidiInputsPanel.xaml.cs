/*
 * Runs an editing session on one library collection through a MIDI panel and a conductor panel,
 * showing one panel at a time. startWithLibrary records whether the base track was muted, then
 * mutes it. It also keeps a cloned snapshot of the library and points both panels at the library
 * key. Done restores the recorded mute state, stops sounds and detaches the panels, keeping the
 * edits. Cancel stops sounds, detaches the panels and rebuilds the library from the snapshot.
 * DoneClick or CancelClick is raised last.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MaestroLibrary.Settings;
using System.Windows.Controls.Primitives;
using MaestroLibrary.MasterManagers;
using MaestroLibrary.Sequencing;
using PrinoZa.Playback;
using PrinoZa;
using PrinoZa.Sequencing;
using NEAT.MasterManagers;

namespace NEATVisuals
{
    /// <summary>
    /// Interaction logic for MidiInputsPanel.xaml
    /// </summary>
    public partial class MidiInputsPanel : UserControl
    {
        int memKey;
        LibraryObject oLibraryClone;
        bool baseMuted;

        public EventHandler DoneClick { get; set; }
        public EventHandler CancelClick { get; set; }

        public MidiInputsPanel()
        {
            InitializeComponent();
        }
        int libraryKey;
        public int startWithLibrary(int lKey)
        {
            baseMuted = MasterPlaybackManager.SharedPlaybackManager.BaseTrackMuted;
            MasterPlaybackManager.SharedPlaybackManager.muteBaseTrack();

            libraryKey = lKey;
            oLibraryClone = MaestroManager.SharedDataManager.getLibraryCollection(libraryKey);
            // The clone is taken before either panel works on the library, so
            // RemoveSensorAdjustments can restore the starting contents.
            oLibraryClone = oLibraryClone.Clone();
            MidiPanel.setLibraryObject(libraryKey);
            ConductorPanel.setLibraryObject(libraryKey);
            return libraryKey;
        }
        public int startWithLibrary(string libraryName)
        {
            // Looks up the collection by name, creating it if needed, then continues with its key.
            return startWithLibrary(MaestroManager.SharedDataManager.getOrCreateLibraryCollection(libraryName));
        }

        internal void RemoveSensorAdjustments()
        {
            LibraryObject lo = MaestroManager.SharedDataManager.getLibraryCollection(libraryKey);
            // The live collection is cleared in place and the snapshot's partial objects are added
            // back, so anyone holding the same LibraryObject sees the restored contents. It needs
            // the snapshot from startWithLibrary, which both exit paths set back to null.
            lo.Clear();
            foreach (LPartialObject lPO in oLibraryClone.Objects)
                lo.Add(lPO);
        }

        private void prepareToExit()
        {
            MasterPlaybackManager.SharedPlaybackManager.BaseTrackMuted = baseMuted;

            MasterPlaybackManager.SharedPlaybackManager.stopAllSounds();
            MidiPanel.depairAndCleanDisplays();
            ConductorPanel.depairAndCleanDisplays();
            oLibraryClone = null;
        }


        private void Done_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            prepareToExit();
            if (DoneClick != null)
                DoneClick(this, new EventArgs());
        }

        private void Cancel_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            MasterPlaybackManager.SharedPlaybackManager.stopAllSounds();
            MidiPanel.depairAndCleanDisplays();
            ConductorPanel.depairAndCleanDisplays();
            RemoveSensorAdjustments();

            oLibraryClone = null;

            if (CancelClick != null)
                CancelClick(this, new EventArgs());
        }

        private void Conductors_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            MasterPlaybackManager.SharedPlaybackManager.stopAllSounds();

            // Only sounds and panel visibility change here; the library is not touched.
            MidiPanel.Visibility = Visibility.Hidden;
            ConductorPanel.Visibility = Visibility.Visible;
        }

        private void LoadEvolution_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {

        }

        private void LoadMidi_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            ConductorPanel.Visibility = Visibility.Hidden;
            MidiPanel.Visibility = Visibility.Visible;
        }

        public void ClearSelectedTracks()
        {
            MidiPanel.ClearSelectedTrack();
        }
    }
}
