using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Input;
using MaestroLibrary.TimelessData;
using MaestroLibrary.MasterManagers;
using PrinoZa.Sequencing;
using System.Collections.ObjectModel;
using PrinoZa.Midi;
using System.ComponentModel;
using PrinoZa.MasterManagers;
using PrinoZa.Base;
using PrinoZa.Playback;

/*
 * This Control creates a C solo/C rhythm/C Either toggle 
 * InPitch referes to solo: the C solo toggle
 * InRhythm referes to rhythm: the C rhythm toggle
 * thisInfo: the MidiInfo instrument for the C solo 
 * midiInfoContainer: the Collection we add thisInfo to if solo OR rhythm or solo and rhythm
 * 
 * ****/

namespace NEATVisuals
{
    /// <summary>
    /// Interaction logic for InputPanel.xaml
    /// </summary>
    public partial class InputPanel : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Raised alongside the dependency property changes so plain INotifyPropertyChanged
        /// bindings also see the toggles.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        public static readonly DependencyProperty IsInPitchProperty = DependencyProperty.Register("IsInPitch", typeof(bool), typeof(InputPanel), new UIPropertyMetadata(false));
        public static readonly DependencyProperty IsInRhythmProperty = DependencyProperty.Register("IsInRhythm", typeof(bool), typeof(InputPanel), new UIPropertyMetadata(false));
        public static readonly DependencyProperty IsEitherProperty = DependencyProperty.Register("IsEither", typeof(bool), typeof(InputPanel), new UIPropertyMetadata(false));

        public bool IsInPitch
        {
            get { return (bool)GetValue(IsInPitchProperty); }
            // IsEither is computed from the new value before it is stored, because IsInPitch still
            // holds the old value here.
            set
            {
                // the Either property is an or between either the solo and Rhythm
                IsEither = value || IsInRhythm;
                SetValue(IsInPitchProperty, value);
                OnPropertyChanged("IsInPitch");

            }
        }

        public bool IsInRhythm
        {
            get { return (bool)GetValue(IsInRhythmProperty); }
            set
            {
                // Same ordering as IsInPitch: the new rhythm value is combined with the current
                // pitch value before storing.
                IsEither = IsInPitch || value;
                SetValue(IsInRhythmProperty, value);
                OnPropertyChanged("IsInRhythm");

            }
        }

        /// <summary>
        /// This Either property is set to either the solo or Rhythm of itself.
        /// Either can be set to true, in which case it toggles both solo and Rhythm
        /// </summary>
        public bool IsEither
        {
            get { return (bool)GetValue(IsEitherProperty); }
            set
            {
                // The record is added or removed only after the value is stored, since the check
                // below reads IsEither back.
                SetValue(IsEitherProperty, value);
                // keep track of is Either and add or remove record accordingly
                if (thisInfo == null)
                    return;
                // Never adds thisInfo twice, so toggling pitch and rhythm on together leaves a
                // single entry in the container.
                if (IsEither)
                {
                    if (!midiInfoContainer.Contains(thisInfo))
                        midiInfoContainer.Add(thisInfo);
                }
                else
                    midiInfoContainer.Remove(thisInfo);
            }
        }

        /// <summary>
        /// For the INotifyProperty interface so we can bind to the
        /// property
        /// </summary>
        /// <param name="propName"></param>
        void OnPropertyChanged(string propName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }

        /*
         * Member Variables
         * 
         * */

        PrinoZa.Sequencing.LComponent addComp;

        private MidiTimelessData pitchMtd;
        private MidiTimelessData rhythmMtd;
        private int pitchKey;
        private int rhythmKey;

        ObservableCollection<MidiInfo> midiInfoContainer;

        MidiInfo thisInfo;

        /// <summary>
        /// For mouse down event
        /// </summary>
        private bool sawDown = false;
        public InputPanel()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Sets the Pitch and Rhythm based on the keys passed in
        /// Also sets the pitch and rhythm member variable of this
        /// control with static class holding the data for the
        /// two key values
        /// </summary>
        /// <param name="p"></param>
        /// <param name="r"></param>
        /// <param name="mInfoCollection"></param>
        void setPitchRhythm(int p, int r, ObservableCollection<MidiInfo> mInfoCollection)
        {
            // Both keys must resolve to MidiTimelessData; any other stored type makes the cast
            // throw.
            pitchKey = p;
            rhythmKey = r;
            pitchMtd =(MidiTimelessData) MasterDataManager.SharedDataManager.getDataFromKey(pitchKey);
            rhythmMtd =(MidiTimelessData) MasterDataManager.SharedDataManager.getDataFromKey(rhythmKey);
            midiInfoContainer = mInfoCollection;
            // The container entry and the DataContext both come from the pitch data, never from
            // the rhythm data.
            thisInfo = pitchMtd.ChannelInformation;
            this.DataContext = pitchMtd;
        }

        /// <summary>
        /// This method gets called right after this control
        /// is created. This sets which library component it is
        /// adding to by keeping a reference to it. The component
        /// also contains the collection of keys which get added or removed
        /// according to the users input to either solo, rhythm or both
        /// of the two componenets this control is created with
        /// </summary>
        /// <param name="addToComponent"></param>
        /// <param name="pitchKey"></param>
        /// <param name="rhythmKey"></param>
        /// <param name="mInfoCollection"></param>
        public void setLibraryModifier(LComponent addToComponent, int pitchKey, int rhythmKey, ObservableCollection<MidiInfo> mInfoCollection)
        {
            // Must run before CheckIsInContainer, which reads addComp and both keys; calling
            // CheckIsInContainer first would fail on a null addComp.
            setPitchRhythm(pitchKey, rhythmKey, mInfoCollection);
            addComp = addToComponent;
            CheckIsInContainer();
        }

        void oll_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            CheckIsInContainer();
            
        }

        /// <summary>
        /// Checks if the solo and rhythm keys are inside the library.
        /// Called when the library changed collection raised or when
        /// the toggles changed states.
        /// Reload the library is the containment stated has changed,
        /// so the changing midi attributes will get updated
        /// </summary>
        private void CheckIsInContainer()
        {
            // Old states are captured first so a reload is requested only when membership actually
            // changed.
            bool wasInPitch = IsInPitch;
            bool wasInRhythm = IsInRhythm;

            // The toggles always mirror the component's key list rather than the click, so
            // external list changes are reflected here.
            IsInPitch = addComp.KeyList.Contains(pitchKey);
            IsInRhythm = addComp.KeyList.Contains(rhythmKey);
            
            // update the library
            if (wasInPitch != IsInPitch || wasInRhythm != IsInRhythm)
            {
                // Requested only on change, so repeated checks with no change do not force a
                // library reload.
                MasterPlaybackManager.SharedPlaybackManager.ReloadLibrary = true;
            }

        }

        /// <summary>
        /// Checks if a key is inside contained components passed in
        /// </summary>
        /// <param name="key"></param>
        /// <param name="oll"></param>
        /// <returns></returns>
        private bool isContained(int key, ObservableLibraryList oll)
        {
            // Returns true on the first list holding the key; an empty oll gives false.
            foreach (IntList il in oll)
            {
                if (il.Contains(key))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Mouse up on the solo property
        /// This gets called after mouse down is true and
        /// mouse up on the child textboxes
        /// 
        /// The way the mouse ups and downs are dealt with is by using
        /// the sawDown private field and setting it to true on a mouse down
        /// event. Then mouse up will get triggered on the children the first time
        /// so if sawDown is not true then exit out of this method.
        /// AFter executing this method we set sawDown back to false so the mouse
        /// up will be ignored until a new mouse down trigger comes up to restart
        /// the process
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void InPitch_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // this is so it only gets called once
            if (!sawDown)
                return;
            // The current state decides the action: when already in, the key is removed, otherwise
            // added.
            addRemoveKey(IsInPitch, pitchKey);
            // Clearing the flag stops the parent border's mouse-up from acting on the same click.
            sawDown = false; // so it doesnt get called until next mouse down
        }

        /// <summary>
        /// Mouse up on the Rhythm property score
        /// This gets called after mouse down is true and
        /// mouse up on the child textboxes
        /// 
        /// The way the mouse ups and downs are dealt with is by using
        /// the sawDown private field and setting it to true on a mouse down
        /// event. Then mouse up will get triggered on the children the first time
        /// so if sawDown is not true then exit out of this method.
        /// AFter executing this method we set sawDown back to false so the mouse
        /// up will be ignored until a new mouse down trigger comes up to restart
        /// the process
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void InRhythm_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (!sawDown)
                return;
            // The flag is cleared here too so the border handler does not toggle rhythm a second
            // time.
            addRemoveKey(IsInRhythm, rhythmKey);
            sawDown = false;
        }

        /// <summary>
        /// Sets sawDown so the next 'Mouseup' will add / remove
        /// keys from the component properly
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ID_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Shared by the border and all text blocks; any left press arms the next mouse-up.
            sawDown = true;
        }

        /// <summary>
        /// Add or remove the key from the Library pertinent 
        /// to the keyList we have. This is set up at the beginning
        /// of the output program creation
        /// </summary>
        /// <param name="alreadyInside"></param>
        /// <param name="key"></param>
        private void addRemoveKey(bool alreadyInside, int key)
        {
            // Each branch rechecks membership right away so the toggles and IsEither match the key
            // list before the next call.
            if (alreadyInside)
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
        /// Ensures the component has in inside itself
        /// </summary>
        /// <param name="key"></param>
        private void ensureInside(int key)
        {
            // Guards against duplicate keys, unlike addKeyToList, which adds unconditionally.
            if (!addComp.KeyList.Contains(key))
                addComp.KeyList.Add(key);
        }

        /// <summary>
        /// Ensures that the component does not have the component
        /// </summary>
        /// <param name="key"></param>
        private void ensureRemoved(int key)
        {
            addComp.KeyList.Remove(key);
        }

        /// <summary>
        /// Simple add to list method
        /// </summary>
        /// <param name="key"></param>
        private void addKeyToList(int key)
        {
            // Adds even when present; callers rely on the alreadyInside flag to avoid duplicates.
            addComp.KeyList.Add(key);
            
        }

        /// <summary>
        /// Simple remove from the list
        /// </summary>
        /// <param name="key"></param>
        private void removeKeyList(int key)
        {
            addComp.KeyList.Remove(key);
        }

        /// <summary>
        /// Convenience method to select all input panels 
        /// Can be called from any other class if you have a reference
        /// to this object
        /// </summary>
        public void SelectAll()
        {
            // Idempotent: safe to call when keys are already in the list.
            ensureInside(pitchKey);
            ensureInside(rhythmKey);
            CheckIsInContainer();
        }

        /// <summary>
        /// Convenience method to deselect all the input panels
        /// can be called from any other class if you have a reference
        /// to this object
        /// </summary>
        public void DeselectAll()
        {
            ensureRemoved(pitchKey);
            ensureRemoved(rhythmKey);
            CheckIsInContainer();
        }

        /// <summary>
        /// Only way a user can access the
        /// Either key: by clicking on the border
        /// so the next mouse up on the border
        /// behaves differently depending on the state
        /// of solo / rhthm / Either toggles
        /// the following if clauses explain
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Border_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // The child text blocks clear sawDown first, so a click on them is not handled again
            // here.
            if (!sawDown)
                return;
            // if both on, turn both off
            if (IsInPitch && IsInRhythm)
            {
                // Both flags are true here, so both keys are removed.
                addRemoveKey(IsInPitch, pitchKey);
                addRemoveKey(IsInRhythm, rhythmKey);
            }
            // if either on, turn on the one that is off
            else if (IsEither)
            {
                // Only the missing key is added; a key already in is left alone.
                if (!IsInPitch) addRemoveKey(IsInPitch, pitchKey);
                if (!IsInRhythm) addRemoveKey(IsInRhythm, rhythmKey);
            }
            // if either off and both off,turn both on
            else
            {
                // Both flags are false here, so both keys are added.
                addRemoveKey(IsInPitch, pitchKey);
                addRemoveKey(IsInRhythm, rhythmKey);
            }
            // Final recheck so the toggles reflect the list after both keys were changed.
            CheckIsInContainer();
            sawDown = false;
        }


    }
}
