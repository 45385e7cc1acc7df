namespace NEATVisuals
{
    using PrinoZa;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;
    using System.Windows.Documents;
    using System.Windows.Input;
    using System.Windows.Shapes;
    using System.Windows.Threading;
    using PrinoZa.Conversion;
    using PrinoZa.Sequencing;
    using PrinoZa.Playback;
using MaestroLibrary.MasterManagers;


    public partial class MidiOptionsBar : UserControl
    {
        /// <summary>
        /// A listener that fires every time songs are muted/unmuted
        /// </summary>
        public event ListStringDelegate MutedStringChange;

        public static readonly DependencyProperty ChosenFileProperty = DependencyProperty.Register("ChosenFile", typeof(String), typeof(MidiOptionsBar), new UIPropertyMetadata(null));
        
        /// <summary>
        /// Avoids having to have a listener, the name of the chosen file can still be accessed at any time, to be further manipulated
        /// </summary>
        public String ChosenFile
        {
            get { return (String)this.GetValue(ChosenFileProperty); }
            set { this.SetValue(ChosenFileProperty, value); }
        }

        /// <summary>
        /// Every new value runs optionPropertyChangedCallback, which rebuilds the option buttons.
        /// </summary>
        public static readonly DependencyProperty AllFilesProperty = DependencyProperty.Register("AllFiles", typeof(List<string>), typeof(MidiOptionsBar), new UIPropertyMetadata(null, optionPropertyChangedCallback));

        /// <summary>
        /// The list of all file options listed as options
        /// </summary>
        public List<String> AllFiles
        {
            get { return (List<String>)this.GetValue(AllFilesProperty); }
            set { this.SetValue(AllFilesProperty, value); }
        }


        /// <summary>
        /// A value that is not a List&lt;String&gt; arrives as null, which setOptionsList ignores.
        /// </summary>
        private static void optionPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            MidiOptionsBar mob = d as MidiOptionsBar;
            if (mob != null)
            {
                mob.setOptionsList(e.NewValue as List<String>);
            }
        }


        /// <summary>
        /// Options are keyed by the name from midiNameFromSource, so one name gives one button even
        /// if several sources share it.
        /// </summary>
        Dictionary<String, MidiOption> optionsAndStrings = new Dictionary<string, MidiOption>();

        /// <summary>
        /// The count from the last update lets an empty list tell a removal apart from a list that
        /// was always empty.
        /// </summary>
        private int previousCount = 0;
        public MidiOptionsBar()
        {
            // A failure here is only written to the console, which can leave the control without
            // its AllFiles binding.
            try
            {
                InitializeComponent();
                bindValues();
            }
            catch (Exception)
            {
                System.Console.Write("Exception in midi options");
            }
        }

        private MBTConverter mbt = new MBTConverter();

        private void bindValues()
        {
            // AllFiles follows BaseTrackCount through MBTConverter, so each change of track count
            // re-runs setOptionsList.
            Binding multiB = new Binding();
            multiB.Source = MaestroManager.SharedDataManager;
            multiB.Path = new PropertyPath("BaseTrackCount");
            multiB.Converter = mbt;
            SetBinding(AllFilesProperty, multiB);
        }

        /// <summary>
        /// Used with AllFiles bind to update the options
        /// </summary>
        /// <param name="fileList">a list with all file names</param>
        public void setOptionsList(List<String> fileList)
        {
            if (fileList == null) 
                return;
            if (fileList.Count == 0)
            {
                OptionChildren.Children.Clear();
                optionsAndStrings.Clear();
                // The list became empty through a removal, so ChosenFile takes the deleted marker
                // name; otherwise it is cleared.
                ChosenFile = (previousCount > fileList.Count) ? MaestroManager.DeletedStringName : null;
                previousCount = fileList.Count;
            }
            else
            {
                // A non-empty list adds buttons for new names and drops those of removed tracks.
                previousCount = fileList.Count;
                foreach (String gone in optionsAndStrings.Keys.Where(k => !fileList.Any(s => MidiToXML.midiNameFromSource(s) == k)).ToList())
                {
                    OptionChildren.Children.Remove(optionsAndStrings[gone]);
                    optionsAndStrings.Remove(gone);
                }
                foreach (String s in fileList)
                {
                    String xmlName = MidiToXML.midiNameFromSource(s);
                    
                    // Picks the first listed name when nothing is chosen yet.
                    if (ChosenFile == null)
                        ChosenFile = xmlName;

                    if (optionsAndStrings.ContainsKey(xmlName))
                    {
                    }
                    else
                    {
                        MidiOption mo = new MidiOption();
                        mo.ClickHandler += this.mo_MouseLeftButtonUp;
                        mo.MuteHandler += this.mo_MuteHandler;
                        mo.Margin = new Thickness(5, 0, 5, 2);
                        optionsAndStrings.Add(xmlName, mo);
                        // Passes this control and the name of its ChosenFile property to the
                        // option.
                        mo.setBindValues(s, xmlName, this, "ChosenFile");
                        OptionChildren.Children.Add(mo);
                    }
                }
            }
        }

        /// <summary>
        /// Holds MidiSource strings, with no duplicates as long as muteOption is the only place
        /// that adds.
        /// </summary>
        private List<string> mutedSongs = new List<string>();
        public List<string> MutedSongs { get { return mutedSongs; } }

        void mo_MuteHandler(object sender, MouseButtonEventArgs e)
        {
            MidiOption option = sender as MidiOption;
            if (option != null)
            {
                // Toggles the option; listeners are told after every click.
                if (option.IsMute)
                    unMuteOption(option);
                else
                    muteOption(option);
                if (MutedStringChange != null)
                    MutedStringChange(mutedSongs);
            }
        }
        /// <summary>
        /// Mutes this MidiOption and adds the source to the muted songs
        /// </summary>
        /// <param name="mo"></param>
        private void muteOption(MidiOption mo)
        {
            // The guard keeps a source from being listed twice.
            if (!mutedSongs.Contains(mo.MidiSource))
            {
                mo.IsMute = true;
                mutedSongs.Add(mo.MidiSource);
            }
        }

        /// <summary>
        /// Unmutes a midioption and removes it from the muted songs
        /// </summary>
        /// <param name="mo"></param>
        private void unMuteOption(MidiOption mo)
        {
            mo.IsMute = false;
            // Remove does nothing if the source is not listed.
            mutedSongs.Remove(mo.MidiSource);
        }

        /// <summary>
        /// Mutes all songs but the selected one
        /// </summary>
        /// <param name="selectedSourceFile"></param>
        internal void muteEverythingBut(string selectedSourceFile)
        {
            foreach (var mo in optionsAndStrings.Values)
            {
                // This is a substring match, so every option whose source contains the text stays
                // unmuted, not just one.
                if (mo.MidiSource.Contains(selectedSourceFile))
                    unMuteOption(mo);
                else
                    muteOption(mo);
            }
            // Listeners are told once, after all options are updated.
            if (MutedStringChange != null)
                MutedStringChange(mutedSongs);
        }
        /// <summary>
        /// Given some midioption, if it's not the the current option, call switch track
        /// to switch to that option
        /// </summary>
        /// <param name="sender">MidiOption from mouse left button up</param>
        /// <param name="e"></param>
        void mo_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            MidiOption m = sender as MidiOption;
            // Clicking the option already chosen does nothing; a track switch only happens on a
            // change.
            if (m != null && ChosenFile != m.SelectedMidi)
            {
                ChosenFile = m.SelectedMidi;

                MaestroManager.SharedDataManager.switchMasterTrack(m.SelectedMidi);    
            }
        }

        /// <summary>
        /// opens up a file dialog to add a track
        /// </summary>
        /// <param name="sender">unused</param>
        /// <param name="e">unused</param>
        private void Border_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // A null result means no file was picked, and nothing is added.
            String f = MaestroManager.GetFileDialogue("MIDI Files (*.mid)|*.mid; ", App.SongsFolder);
            if (f != null)
            {
                MaestroManager.SharedDataManager.addMidiTrackData(f);
                // This needs the add to have already produced an option under this name through
                // the AllFiles update; the dictionary indexer throws if it has not.
                ChosenFile = optionsAndStrings[MidiToXML.midiNameFromSource(f)].SelectedMidi;
                
            }
        }
    }
}
