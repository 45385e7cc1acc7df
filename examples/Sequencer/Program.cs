namespace SequencerExample
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using MaestroLibrary.MasterManagers;
    using NEATVisuals;
    using NEATVisuals.WPF;

    /// <summary>
    /// Example host for SequencerControl: one row per song above a SingleLibraryObject that shows
    /// and plays the merged clip.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Takes the .mid files on the command line, or else the demo songs. Each row holds the
        /// song's whole-track library object, which the program also plays as its base track (its
        /// input library, getLibraryCollection, also holds bias sensors that need an evolution).
        /// </summary>
        [STAThread]
        public static void Main(string[] args)
        {
            var songs = args.Length > 0 ? args : Directory.GetFiles(App.SongsFolder, "*.mid").OrderBy(x => x).ToArray();
            var manager = MaestroManager.SharedDataManager;
            var libraries = songs.Where(manager.addMidiTrackData)
                .Select(song => manager.getMidiTrackData(song).DecomposedMidi.FullMidiLibraryObject).ToList();

            // The first song became the master track, whose base track would play it a second
            // time beside the merged clip, so the output clears it.
            var output = new SingleLibraryObject { AutoLoadForPlayback = true, AutoPlayAfterLoading = true, ClearAccompaniment = true, Height = 150 };
            var sequencer = new SequencerControl();
            sequencer.Height = (libraries.Count + 1) * (sequencer.ItemDisplayHeight + 16);
            sequencer.setDataTimeAndOutputObject(libraries.Max(x => x.TotalObjectTime), output);
            libraries.ForEach(x => sequencer.insertLibraryData(x));

            var panel = new StackPanel();
            panel.Children.Add(sequencer);
            panel.Children.Add(output);
            new Application().Run(new Window { Title = "Sequencer", Width = 1000, SizeToContent = SizeToContent.Height, Content = panel });
        }
    }
}
