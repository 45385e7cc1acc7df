using System.Collections.ObjectModel;
using System.Windows.Controls;
using PrinoZa;
using PrinoZa.Midi;
using PrinoZa.Sequencing;
using MaestroLibrary.MasterManagers;
using MaestroLibrary.Sequencing;

namespace NEATVisuals
{
    /// <summary>
    /// Interaction logic for MidiInputs.xaml
    /// One MidiInput row per channel of every loaded MIDI source; the rows toggle that channel's
    /// pitch and rhythm keys in the library's MIDI component for the source.
    /// </summary>
    public partial class MidiInputs : UserControl
    {
        LibraryObject inputLibraryObject;
        double standardElementHeight = 100;

        /// <summary>
        /// The channels whose pitch or rhythm is on, filled by the rows' InputPanels.
        /// </summary>
        ObservableCollection<MidiInfo> selectedInfo = new ObservableCollection<MidiInfo>();

        public MidiInputs()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Rebuilds the rows for the library with this key. Each source's rows share one clone of
        /// its whole-song library for display, filtered per row to the row's two keys.
        /// </summary>
        public void setLibraryObject(int uniqueLibraryKey)
        {
            depairAndCleanDisplays();
            MaestroManager msm = MaestroManager.SharedDataManager;
            inputLibraryObject = msm.getLibraryCollection(uniqueLibraryKey);

            foreach (string source in msm.SourceFileList)
            {
                MasterMidiTrack track = msm.getMidiTrackData(source);
                LComponent midiComp = inputLibraryObject.getOrCreateMidiComponent(source, 0, track.SongLength);
                LibraryObject displayClone = track.DecomposedMidi.FullMidiLibraryObject.Clone();
                foreach (MidiInfo mInfo in track.DecomposedMidi.AllMidiInfo)
                {
                    MidiInput row = new MidiInput();
                    row.Height = standardElementHeight;
                    InputStack.Children.Add(row);
                    row.setMidiInformation(displayClone, midiComp, 0, track.SongLength,
                        track.midiDataKey(GenotypeNetworkType.Pitch, mInfo), track.midiDataKey(GenotypeNetworkType.Rhythm, mInfo), selectedInfo);
                }
            }
        }

        /// <summary>
        /// Turns every row off, removing its keys from the library.
        /// </summary>
        public void ClearSelectedTrack()
        {
            foreach (MidiInput row in InputStack.Children)
                row.DeselectAll();
        }

        internal void depairAndCleanDisplays()
        {
            foreach (MidiInput row in InputStack.Children)
                row.depairDisplays();
            InputStack.Children.Clear();
            selectedInfo.Clear();
        }
    }
}
