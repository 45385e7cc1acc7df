/*
 * Hosts a library display panel and its info panel for one piece of MIDI material.
 * setMidiInformation must run first: it stores the time range, builds a reverse key filter from
 * the pitch and rhythm keys and hands the data to both panels. After that, song ticks and the
 * public move methods scroll the display, and a right-click flips it between pitch and rhythm
 * networks. lastSongPosition is shared by tick handling, the right-click toggle and the
 * auto-scroll refresh, so each can jump back to the last known position.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using PrinoZa.Sequencing;
using PrinoZa.Playback;
using PrinoZa.Base;
using PrinoZa;
using System.Windows.Input;
using MidiLibrary;
using MaestroLibrary.Sequencing;
using PrinoZa.Midi;
using System.Collections.ObjectModel;

namespace NEATVisuals
{
    /// <summary>
    /// Interaction logic for MidiInput.xaml
    /// </summary>
    public partial class MidiInput : UserControl
    {

        private bool isPitchDisplay = true;
        private bool registered = false;
        private int pitchKey;
        private int rhythmKey;
        /// <summary>
        /// Chooses the network type the next right-click will show; it flips after each click.
        /// </summary>
        private bool isPitch = true;
        private LibraryObject pitchRhythmHolder;
        private LComponent originalComponent;
        private LibraryFilter libFilter;
        private int multiKey = 0;
        /// <summary>
        /// -1.0 marks that no song tick has arrived yet, so the refresh paths skip moving the
        /// display.
        /// </summary>
        private double lastSongPosition = -1.0;
        private double startTime, endTime;

        private DataTypes dt;

        public MidiInput()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Removes the tick callback from the shared playback manager when one exists; the null
        /// check stops finalization from failing when no manager was created.
        /// </summary>
        ~MidiInput()
        {
            if (MasterPlaybackManager.SharedPlaybackManager != null)
                MasterPlaybackManager.SharedPlaybackManager.deregisterForTimerCallback(songTickHandler);
        }

        private void setMidiInfo(int pitchKey, int rhythmKey)
        {
            if (!registered)
            {
                
                registered = false;
            }
        }

        public void setMidiInformation(LibraryObject displayClone, LComponent libraryComponent, double startTime, double endTime, int pitchKey, int rhythmKey, ObservableCollection<MidiInfo> mInfoCollection)
        {
            this.startTime = startTime;
            this.endTime = endTime;
            originalComponent = libraryComponent;
            pitchRhythmHolder = displayClone;
            // The filter is built from both keys together and is passed to LibraryDisplay with the
            // clone and the range below.
            libFilter = LibraryFilter.CreateKeyFilter(new IntList { pitchKey, rhythmKey }, FilterType.ReverseFilter);
            
            

            
            setMidiInfo(pitchKey, rhythmKey);
            InfoPanel.setLibraryModifier(libraryComponent, pitchKey, rhythmKey, mInfoCollection);
            LibraryDisplay.setTimelessDisplayData(pitchRhythmHolder, startTime, endTime, libFilter);
            LibraryDisplay.ForceUpdateDisplay = true;
            LibraryDisplay.TakeRangeFromSong = true;
            // Right-clicks on the display drive the pitch/rhythm toggle in
            // NewTick_MouseRightButtonUp.
            LibraryDisplay.MouseRightButtonUp += NewTick_MouseRightButtonUp;
        }
        
        public void SelectAll()
        {
            InfoPanel.SelectAll();
        }
        public void DeselectAll()
        {
            InfoPanel.DeselectAll();
        }
        private void songTickHandler(double songPosition, double totalTimeInSong)
        {


            lastSongPosition = songPosition;
            // The position is kept even when not scrolling, so a later toggle or auto-scroll
            // refresh can jump to it.
            if (AutoScroll)
            {
                moveStartTick(songPosition);
            }

        }
        private void NewTick_MouseRightButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // The type is chosen from isPitch before it flips, so the first right-click shows
            // Pitch, the second Rhythm, and so on.
            if (isPitch)
                LibraryDisplay.NetworkDisplayType = GenotypeNetworkType.Pitch;
            else
                LibraryDisplay.NetworkDisplayType = GenotypeNetworkType.Rhythm;
            isPitch = !isPitch;
            // After the type change, the display is moved back to the last tick, but only if a
            // tick has been seen.
            if (lastSongPosition != -1.0)
                moveStartTick(lastSongPosition);
        }
        private void animateNewTick(object sender, double clickTick, double normalTickInSong)
        {
            System.Console.WriteLine("Clicking probably doesn't  work... AT ALL! MidiInput.130ish");
            double abstick;
            // While playing, the target is the song-relative tick; when stopped, it is the clicked
            // tick.
            if (MasterPlaybackManager.SharedPlaybackManager.IsPlaying)
            {
                abstick = normalTickInSong * 1.0;
            }
            else
                abstick = clickTick;
            // Animates AnimatedStartTickProperty from the display's current start to the target
            // over LibraryDisplayPanel.SecondsInMoveAnimation seconds.
            DoubleAnimation anim = new DoubleAnimation()
            {
                From = LibraryDisplay.CurrentStartTime,
                To = abstick,
                Duration = new Duration(TimeSpan.FromSeconds(LibraryDisplayPanel.SecondsInMoveAnimation))
            };
            LibraryDisplay.BeginAnimation(LibraryDisplayPanel.AnimatedStartTickProperty, anim);
        }

        public void moveStartAbsTick(double absTick, double normalTickInSong)
        {
            animateNewTick(this, absTick, normalTickInSong);
        }
        public void moveStartTickAbsWithBuffer(double absTime)
        {
            LibraryDisplay.moveStartingTickAbsWithBuffer(absTime);
        }
        public void moveStartTick(double nStartTick)
        {
            LibraryDisplay.moveStartingTick(nStartTick);
        }
        
        private void LikeButton_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
        }

        private void PlayPause_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
        }
        private void PlayPause_MouseRightButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
        }
        private void SaveMidi_PreviewMouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {


        }

        private bool autoscroll;
        public bool AutoScroll
        {
            get { return autoscroll; }
        }

        private void applyAutoScroll(bool value)
        {
            // Only moves when a tick has been recorded, so nothing changes before playback starts.
            if (lastSongPosition != -1.0)
                moveStartTick(lastSongPosition);
        }
        internal void depairDisplays()
        {
            System.Console.WriteLine("Deparing should do something, MidiInput.xaml around line 320");
        }
    }
}
