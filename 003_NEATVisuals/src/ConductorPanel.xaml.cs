/*
 * Shows whether one conductor's pitch and rhythm data keys are members of an LComponent's KeyList,
 * and lets clicks add or remove them. setLibraryModifier must run first: it loads both
 * ConductorTimelessData entries from the shared data manager, stores the component and syncs the
 * flags. Each toggle goes through the KeyList and then CheckIsInContainer, which reads membership
 * back into IsInPitch and IsInRhythm. Their setters keep IsEither true while at least one key is
 * present. The mouse-up handlers act only after ID_MouseLeftButtonDown has set sawDown, and each
 * one clears it again.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.ComponentModel;

using PrinoZa.Midi;
using PrinoZa.Sequencing;
using PrinoZa.MasterManagers;
using MaestroLibrary.TimelessData;
using PrinoZa.Base;
using MaestroLibrary.MasterManagers;

namespace NEATVisuals
{
    /// <summary>
    /// Conductor Panel
    /// Presents a way to visualize and toggle pitch and rhythm conductors for a given evolution
    /// </summary>
    public partial class ConductorPanel : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Raised through OnPropertyChanged by the IsInPitch and IsInRhythm setters; the other
        /// properties notify only through the dependency property system.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

         public static readonly DependencyProperty IsInPitchProperty
         = DependencyProperty.Register("IsInPitch", typeof(bool), typeof(ConductorPanel),
     new UIPropertyMetadata(false));


         public bool IsInPitch
         {
             get { return (bool)GetValue(IsInPitchProperty); }
             set
             {
                 // IsEither is computed from the new pitch value and the rhythm value as currently
                 // stored, before SetValue records the pitch flag.
                 IsEither = value || IsInRhythm;
                 SetValue(IsInPitchProperty, value);
                 OnPropertyChanged("IsInPitch");
             }
         }

         public static readonly DependencyProperty IsInRhythmProperty
     = DependencyProperty.Register("IsInRhythm", typeof(bool), typeof(ConductorPanel),
 new UIPropertyMetadata(false));


         public bool IsInRhythm
         {
             get { return (bool)GetValue(IsInRhythmProperty); }
             set
             {
                 // Reads IsInPitch as already stored. Because CheckIsInContainer sets pitch first
                 // and rhythm second, IsEither ends as pitch OR rhythm: pitch false and rhythm
                 // true gives true, and both false gives false.
                 IsEither = IsInPitch ? true : value;
                 SetValue(IsInRhythmProperty, value);
                 OnPropertyChanged("IsInRhythm");
             }
         }

         public static readonly DependencyProperty IsEitherProperty
= DependencyProperty.Register("IsEither", typeof(bool), typeof(ConductorPanel),
    new UIPropertyMetadata(false));


         /// <summary>
         /// Derived flag. Within this class it is written only by the IsInPitch and IsInRhythm
         /// setters.
         /// </summary>
         public bool IsEither
         {
             get { return (bool)GetValue(IsEitherProperty); }
             set
             {
                 SetValue(IsEitherProperty, value);
             }
         }


         public static readonly DependencyProperty ConductorNameProperty
= DependencyProperty.Register("ConductorName", typeof(string), typeof(ConductorPanel),
    new UIPropertyMetadata("Custom Conductor"));


         /// <summary>
         /// Holds the default "Custom Conductor" until setPitchRhythm replaces it with the given
         /// name.
         /// </summary>
         public string ConductorName
         {
             get { return (string)GetValue(ConductorNameProperty); }
             set
             {
                 SetValue(ConductorNameProperty, value);
             }
         }

        void OnPropertyChanged(String propName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }

        /// <summary>
        /// Set by a left-button press and cleared by the mouse-up handler that acts on it, so a
        /// release without a recorded press does nothing.
        /// </summary>
        private bool sawDown = false;
        public ConductorPanel()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The conductor name becomes the panel's label; both keys must resolve to
        /// ConductorTimelessData or the casts throw.
        /// </summary>
        private void setPitchRhythm(string conductorName, int p, int r)
        {
            ConductorName = conductorName;
            pitchKey = p;
            rhythmKey = r;
            pitchMtd = (ConductorTimelessData)MasterDataManager.SharedDataManager.getDataFromKey(pitchKey);
            rhythmMtd = (ConductorTimelessData)MasterDataManager.SharedDataManager.getDataFromKey(rhythmKey);

            // The MIDI channel information comes from the pitch conductor, and the pitch data also
            // becomes the DataContext that the panel's bindings read.
            thisInfo = pitchMtd.ChannelInformation;
            DataContext = pitchMtd;
        }
        /// <summary>
        /// Component whose KeyList holds the selected keys. It stays null until setLibraryModifier
        /// runs, and every membership and toggle method dereferences it.
        /// </summary>
        LComponent addComp;
        ConductorTimelessData pitchMtd;
        ConductorTimelessData rhythmMtd;
        int pitchKey;
        int rhythmKey;
        MidiInfo thisInfo;
        /// <summary>
        /// Selects the LComponent in which to make toggles recorded, assumes already created, useful for video feed.
        /// </summary>
        /// <param name="conductorName"></param>
        /// <param name="addToComponent"></param>
        public void setLibraryModifier(string conductorName, LComponent addToComponent, int pitchKey, int rhythmKey)
        {
            // Keys must be stored before CheckIsInContainer looks them up in the component's
            // KeyList.
            setPitchRhythm(conductorName, pitchKey, rhythmKey);
            addComp = addToComponent;
            CheckIsInContainer();
        }
        /// <summary>
        /// Re-reads membership from addComp.KeyList whenever it runs, ignoring the event details.
        /// </summary>
        void oll_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            CheckIsInContainer();
        }

        private void CheckIsInContainer()
        {
            IsInPitch = addComp.KeyList.Contains(pitchKey);
            IsInRhythm = addComp.KeyList.Contains(rhythmKey);
        }

        /// <summary>
        /// Returns true as soon as any IntList in oll contains the key, and false for an empty oll.
        /// </summary>
        private bool isContained(int key, ObservableLibraryList oll)
        {
            foreach (IntList jmd in oll)
                if(jmd.Contains(key)) return true;
            return false;
        }

        private void InPitch_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Ignores a release that had no press recorded on this panel.
            if (!sawDown) return;
            addRemoveKey(IsInPitch,pitchKey);
            sawDown = false;
        }

        private void InRhythm_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (!sawDown) return;
            addRemoveKey(IsInRhythm, rhythmKey);
            sawDown = false;
        }

        private void ID_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            sawDown = true;
        }
        /// <summary>
        /// alreadyInside is the flag from before the click: true removes the key and false adds it.
        /// Either way the flags are re-read so the display matches the list.
        /// </summary>
        private void addRemoveKey(bool alreadyInside, int key)
        {
            if (alreadyInside) // remove
            {
                removeKeyList(key);
                CheckIsInContainer();
            }
            else
            {
                addKeyToList(key);
                CheckIsInContainer();
            }
        }

        /// <summary>
        /// Adds only when the key is absent, so repeated SelectAll calls do not duplicate keys.
        /// </summary>
        private void ensureInside(int key)
        {
            if (!addComp.KeyList.Contains(key))
                addComp.KeyList.Add(key);
        }

        /// <summary>
        /// Removes the key whatever the current flags say; DeselectAll relies on this.
        /// </summary>
        private void ensureRemoved(int key)
        {
            addComp.KeyList.Remove(key);
        }

        /// <summary>
        /// Adds without a membership check; addRemoveKey calls it only when the flag says the key
        /// is absent.
        /// </summary>
        private void addKeyToList(int key)
        {
            addComp.KeyList.Add(key);
        }

        private void removeKeyList(int key)
        {
            addComp.KeyList.Remove(key);
        }

        public void SelectAll()
        {
            ensureInside(pitchKey);
            ensureInside(rhythmKey);
            CheckIsInContainer();
        }

        public void DeselectAll()
        {
            ensureRemoved(pitchKey);
            ensureRemoved(rhythmKey);
            CheckIsInContainer();
        }

        /// <summary>
        /// A click on the whole panel cycles the pair. Both present becomes neither; exactly one
        /// present adds the missing key so both are present; neither becomes both. Example: pitch
        /// in and rhythm out makes IsEither true, so only the rhythm key is added.
        /// </summary>
        private void Border_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if(!sawDown) return;
            if (IsInPitch && IsInRhythm)
            {
                //set neither
                addRemoveKey(IsInPitch, pitchKey);
                // IsInRhythm here is read after the pitch removal's re-sync and is still true,
                // because only the pitch key was removed.
                addRemoveKey(IsInRhythm, rhythmKey);
            }
            else if (IsEither == true)
            {
                // Each guard adds only the key that is missing; the key already present is left
                // alone.
                if (!IsInPitch) addRemoveKey(IsInPitch, pitchKey);
                if (!IsInRhythm) addRemoveKey(IsInRhythm, rhythmKey);
            }
            else // neither
            {
                addRemoveKey(IsInPitch, pitchKey);
                addRemoveKey(IsInRhythm, rhythmKey);
            }
            CheckIsInContainer();
            sawDown = false;
        }
    }
}
