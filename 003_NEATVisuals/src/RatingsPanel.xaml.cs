/*
 * Control panel for one library piece. It shows and edits the piece's volume as a masked bar and
 * toggles its like or dislike fitness. It starts or stops playback through the shared playback
 * manager and loads or unloads the piece on canvas clicks. It saves MIDI and manager data to files
 * and raises NetworkView with the genotype key. setMultiIdentifier must be called first, since
 * most handlers use LibraryData without a null check. Volume drags share the sawDown flag: mouse
 * down captures the mouse and sets the flag, moves update the volume while it is set, and mouse up
 * writes the final value and clears it.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shapes;
using PrinoZa.Playback;
using MaestroLibrary.MasterManagers;
using MaestroLibrary.Sequencing;
using NEAT.Genetics;
using Toub.Sound.Midi;

namespace NEATVisuals
{
	/// <summary>
	/// Interaction logic for RatingsPanel.xaml
	/// </summary>
	public partial class RatingsPanel : UserControl
	{
        public static readonly DependencyProperty LibraryDataProperty =
            DependencyProperty.Register("LibraryData", typeof(LibraryObject), 
                                        typeof(RatingsPanel), new UIPropertyMetadata(null));


        /// <summary>
        /// The data context of this associated piece that represents a specific
        /// piece of music trapped within the midi guy view model.
        /// </summary>
        public LibraryObject LibraryData
        {
            get { return (LibraryObject) GetValue (LibraryDataProperty); }
            set { SetValue (LibraryDataProperty, value); }
        }

        /// <summary>
        /// Top of the volume range; the bar's full width stands for 0 to 3.
        /// </summary>
        private double maxVol = 3;

        public RatingsPanel()
		{
            InitializeComponent();
		}

        public void setMultiIdentifier( LibraryObject libObject )
        {
            // Clearing first makes the next assignment a real change even when the same object is
            // passed again, so its bindings refresh.
            LibraryData = null;

            var existingFitness = libObject.GenotypeFitness;

            DataContext = MasterPlaybackManager.SharedPlaybackManager;
            this.LibraryData = libObject;

            setVisualVolume(LibraryData.LibraryVolume);

            // Writes back the fitness read before rebinding, so the piece keeps its earlier rating
            // whatever happened in between.
            libObject.GenotypeFitness = existingFitness;
        }


        private void LikeButton_MouseDown(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
            // A liked piece becomes disliked; any other fitness, including an unrated one, becomes
            // liked.
            if (LibraryData.GenotypeFitness == Genotype.LikeFitness)
                LibraryData.GenotypeFitness = Genotype.DislikeFitness;
            else LibraryData.GenotypeFitness = Genotype.LikeFitness;
        }

        private void PlayPause_MouseDown(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
            
            // If anything is playing, playback stops. Otherwise this piece plays from 0 to its
            // total time, paired with the master track's full library object when a master track
            // exists, else with null.
            if (MasterPlaybackManager.SharedPlaybackManager.IsPlaying)
                MasterPlaybackManager.SharedPlaybackManager.IsPlaying = false;
            else
            {
                MasterPlaybackManager.SharedPlaybackManager.playLibraryObjectWithMaster(LibraryData, 0, LibraryData.TotalObjectTime, null, MaestroManager.SharedDataManager.MasterMidiTrack != null ? MaestroManager.SharedDataManager.MasterMidiTrack.DecomposedMidi.FullMidiLibraryObject : null );
            }
        }

        private void PlayPause_MouseRightButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            e.Handled = true;
        }

        /// <summary>
        /// The user wants to save the midi, so we will open up a dialogue screen for saving. 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SaveMidi_PreviewMouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Loads the piece first by reusing the canvas handler, which does not read its null
            // arguments.
            if (!LibraryData.IsLoaded)
                CanvasMain_MouseLeftButtonUp(null, null);

            e.Handled = true;

            string filePath = MaestroManager.GetSaveDialogue("midi", "MidSave", @"C:\Program Files (x86)\MaestroGenesis\Sample MIDIs");

            if (filePath != null)
            {
                // trim off the file extension
                filePath = filePath.Contains('.') ? filePath.Substring(0, filePath.LastIndexOf('.')) : filePath;

                // Example: "C:\x\song.mid" is trimmed to "C:\x\song", giving song.mid,
                // songIsolated.mid when a master track exists, and songData.xml.
                var dataNameSave = filePath;

                // With a master track, both sequences use its format and division. Without one,
                // only the isolated sequence is saved, with format 1 and division 240, under the
                // plain name.
                if (MaestroManager.SharedDataManager.MasterMidiTrack != null)
                {
                    var seq = MaestroManager.SharedDataManager.MasterMidiTrack.MidiSequence;
                    var fullSequence = MaestroManager.SharedDataManager.SaveFullMidiToSequence(seq.Format, seq.Division);

                    // A failed sequence returns early, so no data XML is written.
                    if (fullSequence == null)
                    {
                        MessageBox.Show("Error saving midi!");
                        return;
                    }
                    else
                    {
                        fullSequence.Save(filePath + ".mid");

                        var seqIso = MaestroManager.SharedDataManager.SaveIsolatedMidiToSequence(seq.Format, seq.Division);
                        if ( seqIso == null )
                        {
                            MessageBox.Show("Error saving isolated midi!");
                            return;
                        }
                        seqIso.Save(filePath + "Isolated.mid");
                    }
                }
                else
                {
                    var seqIso = MaestroManager.SharedDataManager.SaveIsolatedMidiToSequence(1, 240);
                    if ( seqIso == null )
                    {
                        MessageBox.Show("Error saving isolated midi!");
                        return;
                    }
                    else
                        seqIso.Save(filePath + ".mid");
                }

                dataNameSave += "Data.xml";

                MaestroManager.SaveAllManagers(dataNameSave);
            }
        }

        void setVisualVolume(double vol)
        {
            // Clamps to 0..3; the mask covers the unfilled part, so volume 1.5 on a 120-wide bar
            // gives a 60-wide mask.
            vol = Math.Max(0, Math.Min(vol, maxVol));

            Rectangle r = (Rectangle) VolumeBar.Template.FindName("Mask", VolumeBar);

            // The template part may not exist until the template is applied, so apply it and
            // search again.
            if (r == null)
            {
                VolumeBar.ApplyTemplate();
                
                r= (Rectangle) VolumeBar.Template.FindName("Mask", VolumeBar);
            }

            r.Width = (1 - vol/maxVol) * VolumeBar.Width;
        }

        private void VolumeBar_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            e.Handled = true;

            // Maps the x position to volume: x = 60 with a 120-wide bar gives 1.5. Only the drawn
            // bar is clamped; the stored value is the raw one.
            var newVol = maxVol*e.GetPosition(this).X/VolumeBar.Width;

            setVisualVolume(newVol);
            LibraryData.LibraryVolume = newVol;

            (sender as UIElement).ReleaseMouseCapture();

            sawDown = false;


            // A reload is flagged only for a piece that is already loaded.
            if (LibraryData.IsLoaded)
                MasterPlaybackManager.SharedPlaybackManager.ReloadLibrary = true;
        }

        private void VolumeBar_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            e.Handled = true;

            // Size changes can arrive before setMultiIdentifier, when there is no piece to draw.
            if (LibraryData == null) return;

            setVisualVolume(LibraryData.LibraryVolume);
        }

        
        private void VolumeBar_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            e.Handled = true;

            // Acts only while a press that began on the bar is held; every intermediate value is
            // stored.
            if (sawDown)
            {
                var newVol = maxVol * e.GetPosition(this).X / VolumeBar.Width;

                setVisualVolume(newVol);
                LibraryData.LibraryVolume = newVol;
            }
        }

        bool sawDown = false;
        void VolumeBar_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            e.Handled = true;
            sawDown = true;
            (sender as UIElement).CaptureMouse();
        }

        private void CanvasMain_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Left click toggles the piece: it loads it over its full length, or unloads it if it
            // is already loaded.
            if (!LibraryData.IsLoaded)
            {
                MasterPlaybackManager.SharedPlaybackManager.loadLibraryObject(LibraryData, 0, LibraryData.TotalObjectTime, null);
            }
            else
            {
                MasterPlaybackManager.SharedPlaybackManager.unloadLibraryObject(LibraryData);
            }
        }

        private void CanvasMain_MouseRightButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Right click appends the piece instead of loading it; a loaded piece is unloaded as
            // with a left click.
            if (!LibraryData.IsLoaded)
            {
                MasterPlaybackManager.SharedPlaybackManager.appendLibraryObject(LibraryData, 0, LibraryData.TotalObjectTime, null);
            }
            else
            {
                MasterPlaybackManager.SharedPlaybackManager.unloadLibraryObject(LibraryData);
            }
        }

        public event ViewDelegate NetworkView;


        private void Investigate_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            e.Handled = true;
            // Skips the event when no handler is attached or the key is -1.
            if (NetworkView != null && LibraryData.GenotypeKey != -1)
            {
                NetworkView(sender as UIElement, LibraryData.GenotypeKey);
            }
        }


    }
}
