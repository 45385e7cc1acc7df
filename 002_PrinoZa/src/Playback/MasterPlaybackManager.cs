/*
 * Keeps one shared playback manager that sits between the UI and the shared MIDI player. Its
 * IsPlaying and CurrentPlaceInSong properties are bound two-way to the player's properties in the
 * constructor, and each change of place is passed on to the registered tick handlers. Library
 * objects are loaded by querying their note event lists into loadedEventList, and
 * loadIntoSequencer then sends all those lists and a shared channel map to the player. A base
 * track can be added, muted or banned, and is kept out of or put back into the loaded events to
 * match. SequenceFromLoadedTracks turns loaded event lists into a MIDI sequence, one track per
 * output port, converting millisecond times to ticks through a tempo tree.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Toub.Sound.Midi;
using Toub.Sound;
using System.Windows;
using System.Windows.Data;
using IntervalTreeLib;
using PrinoZa.Base;
using PrinoZa.Sequencing;
using PrinoZa.IntervalTrees;

namespace PrinoZa.Playback
{
    public sealed class MasterPlaybackManager : DependencyObject
    {

        #region MasterPlaybackManager-Specific Keys

        /// <summary>
        /// Defaults to false; once the constructor's two-way binding is in place, values set here
        /// reach the shared player's IsPlaying.
        /// </summary>
        public static readonly DependencyProperty IsPlayingProperty = DependencyProperty.Register("IsPlaying", typeof(bool), typeof(MasterPlaybackManager), new UIPropertyMetadata(false));

        public bool IsPlaying
        {
            get
            {
                return (bool)base.GetValue(IsPlayingProperty);
            }
            set
            {
                base.SetValue(IsPlayingProperty, value);
            }
        }

        /// <summary>
        /// Every change, including ones pushed from the bound player, runs placeChange.
        /// </summary>
        public static readonly DependencyProperty CurrentPlaceInSongProperty = DependencyProperty.Register("CurrentPlaceInSong",
            typeof(double), typeof(MasterPlaybackManager), new UIPropertyMetadata(0.0, new PropertyChangedCallback(placeChange)));
        public double CurrentPlaceInSong
        {
            get
            {
                return (double)base.GetValue(CurrentPlaceInSongProperty);
            }
            set
            {
                // A negative place is stored as 0, so -3.5 becomes 0.0; values coming in through
                // the binding do not pass through this setter.
                if (value < 0.0)
                    value = 0.0;
                base.SetValue(CurrentPlaceInSongProperty, value);
            }
        }
        /// <summary>
        /// Reads the place and total time from the shared player instead of from e, and hands them
        /// to the tick handlers through setSongTime.
        /// </summary>
        private static void placeChange(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            MasterPlaybackManager mpm = (MasterPlaybackManager)d;
            mpm.setSongTime(MasterMidiPlayer.SharedMidiPlayer.CurrentPlaceInSong, MasterMidiPlayer.SharedMidiPlayer.TotalSongTime);
        }



        /// <summary>
        /// Defaults to 1.0; addBaseTrack binds it two-way to the base track's LibraryVolume.
        /// </summary>
        public static readonly DependencyProperty BaseTrackVolumeProperty = DependencyProperty.Register("BaseTrackVolume", typeof(double),
            typeof(MasterPlaybackManager), new UIPropertyMetadata(1.0));

        public double BaseTrackVolume
        {
            get
            {
                return (double)base.GetValue(BaseTrackVolumeProperty);
            }
            set
            {
                base.SetValue(BaseTrackVolumeProperty, value);
            }
        }

        #endregion

        #region Variables
        /// <summary>
        /// Created when the class is first used, so the constructor's bindings to the shared player
        /// are made at that point.
        /// </summary>
        private static readonly MasterPlaybackManager instance = new MasterPlaybackManager();
        /// <summary>
        /// While true, the base track's events are kept out of loadedEventList by loadTheBaseTrack,
        /// unmuteBaseTrack and the requery in loadIntoSequencer.
        /// </summary>
        private bool baseTrackMuted = false;
        /// <summary>
        /// Set by permanentRemoveBaseTrack; once true, setBaseTrack can only remove the base track
        /// and never add one.
        /// </summary>
        private bool banBaseTrack = false;

        /// <summary>
        /// Objects whose IsPlaying flag the play methods have set; their flags are reset and the
        /// list is cleared when a different object is played.
        /// </summary>
        private List<BaseLibraryObject> playingObjects = new List<BaseLibraryObject>();
        private BaseLibraryObject playingObject = null;

        /// <summary>
        /// Multicast delegate of all registered tick handlers, invoked by setSongTime.
        /// </summary>
        private TickHandler HandleTickCallback;
        private BaseLibraryObject baseTrack = null;

        private Boolean reload = false;
        /// <summary>
        /// Filter passed to NotesToDisplay when loadIntoSequencer requeries; it starts as the
        /// default filter.
        /// </summary>
        private LibraryFilter queryFilter = LibraryFilter.DefaultFilter;

        /// <summary>
        /// Loaded library objects in load order; loadIntoSequencer returns at once while this is
        /// empty.
        /// </summary>
        private List<BaseLibraryObject> loadedObjects = new List<BaseLibraryObject>();
        /// <summary>
        /// Event lists per object sent to the player; it can also hold the base track, which is not
        /// in loadedObjects.
        /// </summary>
        private Dictionary<BaseLibraryObject, List<EventIntervalList>> loadedEventList = new Dictionary<BaseLibraryObject, List<EventIntervalList>>();
        /// <summary>
        /// Query each object last ran, kept so a filter change can rerun it with the new filter.
        /// </summary>
        private Dictionary<BaseLibraryObject, QueryLibraryObject> loadedLibraryQueries = new Dictionary<BaseLibraryObject, QueryLibraryObject>();
        #endregion

        /// <summary>
        /// If any binding step throws, the exception is caught and only a fixed message is written
        /// to the console, leaving the later binding unset.
        /// </summary>
        private MasterPlaybackManager()
        {
            try
            {


                var myMPM = MasterMidiPlayer.SharedMidiPlayer;

                var myBinding = new System.Windows.Data.Binding();
                myBinding.Source = myMPM;
                myBinding.Path = new PropertyPath("IsPlaying");
                myBinding.Mode = BindingMode.TwoWay;
                BindingOperations.SetBinding(this, MasterPlaybackManager.IsPlayingProperty,
                    myBinding);

                myBinding = new System.Windows.Data.Binding();
                myBinding.Source = myMPM;
                myBinding.Path = new PropertyPath("CurrentPlaceInSong");
                myBinding.Mode = BindingMode.TwoWay;
                BindingOperations.SetBinding(this, MasterPlaybackManager.CurrentPlaceInSongProperty,
                    myBinding);



            }
            catch (Exception ex)
            {
                System.Console.WriteLine("Derr");
            }

        }
        public static MasterPlaybackManager SharedPlaybackManager
        {
            get
            {
                return instance;
            }
        }
        /// <summary>
        /// Short name for the shared MIDI player used throughout this class.
        /// </summary>
        private MasterMidiPlayer mmp
        {
            get
            {
                return MasterMidiPlayer.SharedMidiPlayer;
            }
        }

        /// <summary>
        /// Matches on the runtime type's short name only, so NoteOn or PitchWheel give true and any
        /// other event type, such as a tempo event, gives false.
        /// </summary>
        public static bool isEventPlayable(MidiEvent midiEvent)
        {
            switch (midiEvent.GetType().Name)
            {
                case "NoteOn":
                case "NoteOff":
                case "Controller":
                case "ProgramChange":
                case "PitchWheel":
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Counts entries in loadedEventList, so a loaded, unmuted base track is counted as well.
        /// </summary>
        public int LibraryCount
        {
            get
            {
                return loadedEventList.Count;
            }
        }
        /// <summary>
        /// Returns the live dictionary itself, so callers see and can change the manager's loaded
        /// events.
        /// </summary>
        public Dictionary<BaseLibraryObject, List<EventIntervalList>> LibrariesAndEvents
        {
            get
            {
                return loadedEventList;
            }
        }
        public BaseLibraryObject BaseTrack
        {
            get
            {
                return baseTrack;
            }
        }
        public double TotalSongLength
        {
            get
            {
                return mmp.TotalSongTime;
            }
        }
        #region Handle Tick of Timer
        public void registerForTimerCallback(TickHandler tickhandling)
        {
            this.HandleTickCallback += tickhandling;
        }
        public void deregisterForTimerCallback(TickHandler tickhandling)
        {
            this.HandleTickCallback -= tickhandling;
        }
        /// <summary>
        /// Does nothing while no tick handler is registered.
        /// </summary>
        public void setSongTime(double timeInSong, double totalTicks)
        {
            this.HandleTickCallback?.Invoke(timeInSong, totalTicks);
        }
        /// <summary>
        /// seekTime is a fraction of the song: 0.25 with a total length of 200 seeks to 50.
        /// </summary>
        public void setFractionalPlaybackTime(double seekTime)
        {
            mmp.seekPlayback(seekTime * this.TotalSongLength);
        }
        #endregion
        #region Base Track Handling
        #region Mute

        /// <summary>
        /// Unlike muteBaseTrack and unmuteBaseTrack, this setter only changes the flag and does not
        /// add or remove the base track's events.
        /// </summary>
        public bool BaseTrackMuted
        {
            get
            {
                return baseTrackMuted;
            }
            set
            {
                baseTrackMuted = value;
            }
        }

        /// <summary>
        /// The flag is set even with no base track, so a base track added later is loaded muted;
        /// the sequencer is not reloaded here, so the change takes effect on the next
        /// loadIntoSequencer.
        /// </summary>
        public void muteBaseTrack()
        {
            baseTrackMuted = true;

            if (baseTrack == null)
                return; // We can't do anything else

            if (baseTrack != null)
                loadedEventList.Remove(baseTrack);
        }
        /// <summary>
        /// The ContainsKey check avoids the exception Dictionary.Add throws on a key that is
        /// already there.
        /// </summary>
        public void unmuteBaseTrack()
        {
            baseTrackMuted = false;
            if (baseTrack == null)
                return;
            if (!loadedEventList.ContainsKey(baseTrack))
                loadedEventList.Add(baseTrack, baseTrack.NotesToDisplay(GenotypeNetworkType.Pitch, null));
        }
        #endregion
        #region Set and Remove

        /// <summary>
        /// Works as a toggle: if a base track exists or base tracks are banned, the arguments are
        /// ignored and the current one is removed; otherwise baseObject becomes the base track.
        /// </summary>
        public void setBaseTrack(string baseTrackSource, BaseLibraryObject baseObject)
        {
            if (banBaseTrack || baseTrack != null) // We want to remove the base track
                internalRemoveBaseTrack();
            else // We want to actually set a current base track
                addBaseTrack(baseTrackSource, baseObject);
        }
        public void removeBaseTrack()
        {
            internalRemoveBaseTrack();
        }
        /// <summary>
        /// Clears the base track from both loaded collections; the sequencer is not reloaded here.
        /// </summary>
        private void internalRemoveBaseTrack()
        {
            if (baseTrack != null)
            {
                loadedObjects.Remove(baseTrack);
                loadedEventList.Remove(baseTrack);
                this.baseTrack = null;
            }
        }
        public void permanentRemoveBaseTrack()
        {
            internalRemoveBaseTrack();
            banBaseTrack = true;
        }
        /// <summary>
        /// The volume binding is set on the shared instance, which is this object; any earlier
        /// volume binding is cleared before the new one is set, then the track's events are loaded.
        /// </summary>
        private void addBaseTrack(string baseTrackSource, BaseLibraryObject baseLibraryObject)
        {
            baseTrack = baseLibraryObject;
            var volumeBinding = new Binding();
            volumeBinding.Source = baseTrack;
            volumeBinding.Path = new PropertyPath("LibraryVolume");
            volumeBinding.Mode = BindingMode.TwoWay;
            if (BindingOperations.IsDataBound(MasterPlaybackManager.SharedPlaybackManager, BaseTrackVolumeProperty))
                BindingOperations.ClearBinding(MasterPlaybackManager.SharedPlaybackManager, BaseTrackVolumeProperty);
            BindingOperations.SetBinding(MasterPlaybackManager.SharedPlaybackManager, BaseTrackVolumeProperty, volumeBinding);


            loadTheBaseTrack();

        }


        #region Base Track Misc Methods

        /// <summary>
        /// Adds the base track's full pitch event lists unless muted; Dictionary.Add throws if the
        /// base track is already a key.
        /// </summary>
        private void loadTheBaseTrack()
        {
            if (baseTrack == null)
                return;

            if (!baseTrackMuted)
                loadedEventList.Add(baseTrack, baseTrack.NotesToDisplay(GenotypeNetworkType.Pitch, null));
        }
        #endregion
        #endregion
        #endregion

        #region Playback and Seek

        public void stopAllSounds()
        {
            mmp.Stop();
        }
        /// <summary>
        /// Playing an object already in playingObjects keeps the others playing; a new object
        /// resets all their flags first.
        /// </summary>
        public void playLibraryObject(BaseLibraryObject libraryObject, double startTime, double endTime, LibraryFilter lFilter = null)
        {

            if (playingObjects.Count != 0 && !playingObjects.Contains(libraryObject))
            {
                playingObjects.ForEach(x => x.IsPlaying = false);
                playingObjects.Clear();
            }
            playingObjects.Add(libraryObject);

            PlayInputHandler d = (libObject) =>
            {
                libObject.IsPlaying = true;
            };
            // The flag is set through the object's own Dispatcher with BeginInvoke, so it changes
            // later on that object's thread rather than during this call.
            libraryObject.Dispatcher.BeginInvoke(d, libraryObject);

            // Only events between startTime and endTime, passed through lFilter, are played, with
            // a channel map built from an empty start.
            playEvlList(libraryObject, libraryObject.NotesToDisplay(GenotypeNetworkType.Pitch, startTime, endTime, lFilter), libraryObject.UniqueKeyChannelMapping(null));
        }
        public void playEvlList(BaseLibraryObject lo, List<EventIntervalList> evlList, Dictionary<int, Dictionary<int, int>> channelRemap)
        {
            this.playingObject = lo;
            // Stopping before handing over new events makes each call start playback afresh
            // instead of adding to what is playing.
            mmp.Stop(); // Reset
            mmp.playAbsoluteMidiEvents(evlList, channelRemap);
        }
        /// <summary>
        /// The base object's events and channel keys go in first, then the library's keys are added
        /// to the same map, so both sets of events share one channel mapping.
        /// </summary>
        public void playLibraryObjectWithMaster(BaseLibraryObject libraryObject, double startTime, double endTime, LibraryFilter lFilter = null,
            BaseLibraryObject baseLibObject = null)
        {
            if (playingObjects.Count != 0 && !playingObjects.Contains(libraryObject))
            {
                playingObjects.ForEach(x => x.IsPlaying = false);
                playingObjects.Clear();
            }

            List<EventIntervalList> playEVLs = new List<EventIntervalList>();
            Dictionary<int, Dictionary<int, int>> channelRemapping = new Dictionary<int, Dictionary<int, int>>();
            if (baseLibObject != null)
            {
                playEVLs.AddRange(baseLibObject.NotesToDisplay(GenotypeNetworkType.Pitch, startTime, endTime, lFilter));
                baseLibObject.UniqueKeyChannelMapping(channelRemapping);
                playingObjects.Add(baseLibObject);
                baseLibObject.IsPlaying = true;
            }
            // Time to remap the Keys!

            libraryObject.UniqueKeyChannelMapping(channelRemapping);


            playEVLs.AddRange(libraryObject.NotesToDisplay(GenotypeNetworkType.Pitch, startTime, endTime, lFilter));
            playingObjects.Add(libraryObject);
            libraryObject.IsPlaying = true;

            playEvlList(libraryObject, playEVLs, channelRemapping);

        }
        #endregion
        #region Library Loading
        #region The Reloading Please

        /// <summary>
        /// Any assignment, even false, reloads the sequencer with a requery under the current
        /// queryFilter.
        /// </summary>
        public bool ReloadLibrary
        {
            get
            {
                return this.reload;
            }
            set
            {
                this.reload = value;
                this.loadIntoSequencer(true);
            }
        }
        /// <summary>
        /// Reloads only when the new filter differs from the current one, so setting the same
        /// filter twice queries once.
        /// </summary>
        public void filterPlayback(LibraryFilter libraryFilter)
        {
            if (this.queryFilter != libraryFilter)
            {
                this.queryFilter = libraryFilter;
                this.ReloadLibrary = true;
            }
        }
        public void resetFilter()
        {
            if (this.queryFilter != LibraryFilter.DefaultFilter)
            {
                this.queryFilter = LibraryFilter.DefaultFilter;
                this.ReloadLibrary = true;
            }
        }
        #endregion
        /// <summary>
        /// Builds one track per output port from every loaded library except the base track.
        /// Remapped channels are packed 16 per port: channel 20 gives port 1 and channel 4 on that
        /// port. Returns null when nothing is loaded or when any library fails to convert.
        /// </summary>
        public static MidiSequence SequenceFromLoadedTracks(List<MidiTrack> startingTracks, int format, int division,
            Dictionary<BaseLibraryObject, List<EventIntervalList>> loadedEventList, BaseLibraryObject baseTrack = null, TempoIntervalTree masterTempo = null)
        {
            if (loadedEventList.Count == 0)
                return null;

            Dictionary<int, Dictionary<int, int>> remappingChannels = null;

            // outputting
            var eventLists = new List<EventIntervalList>();
            var tracks = startingTracks != null ? startingTracks : new List<MidiTrack>();

            TempoIntervalTree tint = null;
            if (baseTrack != null)
            {
                tint = masterTempo;
                remappingChannels = baseTrack.UniqueKeyChannelMapping(remappingChannels);
            }
            else
            {
                // With a division of 480 the tempo length is 500000 / 480 / 1000, about 1.042 ms
                // per tick, and the interval runs from 0 to 2e11 ms.
                tint = new TempoIntervalTree();
                // With no base track, one tempo interval covers the whole range. Like the base-track
                // tree it holds ms per tick, at the MIDI default tempo of 500000 us per quarter,
                // which a file without Tempo events plays at.
                tint.AddInterval(new IntervalTreeLib.Interval<double, double>(0, 1000.0 * 1000 * 1000 * 200, 500000.0 / division / 1000));
            }

            Dictionary<BaseLibraryObject, List<EventIntervalList>> tempLoadedEventList = new Dictionary<BaseLibraryObject, List<EventIntervalList>>();
            foreach (var kvp in loadedEventList)
            {
                // The base track's channel keys were mapped above, but its events are not written
                // as tracks.
                if (kvp.Key == baseTrack)
                    continue;
                remappingChannels = kvp.Key.UniqueKeyChannelMapping(remappingChannels);

                // Each library gets its own port-to-events map, so each library yields its own
                // tracks.
                MidiEventList mel = new MidiEventList();
                var melDict = new Dictionary<int, MidiEventList>();
                EventIntervalList evList = new EventIntervalList();
                try
                {

                    kvp.Value.ForEach(evl =>
                    {
                        // A unique key missing from the map throws here, and the catch below makes
                        // the whole method return null.
                        var tchanRemapping = remappingChannels[evl.UniqueKey];

                        // The library's port is chosen from its highest remapped channel, 16
                        // channels per port.
                        var libraryPort = tchanRemapping.Values.Max(x => x) / 16;
                        if (!melDict.ContainsKey(libraryPort))
                        {
                            mel = new MidiEventList();
                            melDict.Add(libraryPort, mel);
                        }
                        // A library whose highest channel is 37 starts on port 2, since 37 / 16 is
                        // 2.
                        mel = melDict[libraryPort];
                        MidiEvent me = null;
                        foreach (var intProcessed in evl.Intervals.OrderBy(x => x.Start))
                        {
                            // The finish event goes into the same port list as its begin event,
                            // whose channel chose the port.
                            if (intProcessed.Data.BeginEventInterval != null && intProcessed.Data.FinishEventInterval != null)
                            {
                                // Midi Event Remapping code
                                me = intProcessed.Data.BeginEventInterval.Data.Clone();

                                int chan = remapMidiEventChannel(me, tchanRemapping);
                                // Integer division gives the port: channel 20 goes to port 1, and
                                // -1 from an event without a Channel goes to port 0.
                                var device = chan / 16;
                                if (!melDict.ContainsKey(device)) melDict.Add(device, new MidiEventList());
                                mel = melDict[device];

                                mel.AddInterval(new IntervalTreeLib.Interval<MidiEvent, double>(intProcessed.Data.BeginEventStart,
                                intProcessed.Data.BeginEventEnd, me));

                                // And now the finalizing cap!
                                me = intProcessed.Data.FinishEventInterval.Data.Clone();
                                remapMidiEventChannel(me, tchanRemapping);
                                mel.AddInterval(new IntervalTreeLib.Interval<MidiEvent, double>(intProcessed.Data.FinishEventStart,
                                    intProcessed.Data.FinishEventEnd, me));
                            }
                            else
                            {
                                // An interval with no finish event still emits its begin event.
                                if (intProcessed.Data.BeginEventInterval != null) // It needs to have at least the beginning
                                {
                                    me = intProcessed.Data.BeginEventInterval.Data.Clone();

                                    var chan = remapMidiEventChannel(me, tchanRemapping);
                                    var device = chan / 16;
                                    if (!melDict.ContainsKey(device)) melDict.Add(device, new MidiEventList());
                                    mel = melDict[device];
                                    mel.AddInterval(new IntervalTreeLib.Interval<MidiEvent, double>(intProcessed.Data.BeginEventStart,
                                        intProcessed.Data.BeginEventEnd, me));
                                }
                            }
                        }
                    });
                    // A library with no event lists leaves melDict empty, so Max throws and the
                    // method returns null; a port above 16 also throws into the same catch.
                    var biggestDevice = melDict.Keys.Max(x => x);
                    if (biggestDevice > 16)
                        throw new InvalidOperationException("Can't create that many ports! Max 256 channels, and 16 ports. Sorry!");

                    foreach (var port in melDict.Keys)
                    {
                        var track = new MidiTrack();
                        // Port 0 tracks carry no port event; other ports start with a MidiPort
                        // event at delta 0.
                        if (port > 0)
                            track.Events.Add(new MidiPort(0, (byte)port));
                        mel = melDict[port];
                        var finalizeTrack = track.Events;

                        // The port's events are written in time order, non-note events before notes
                        // at the same time. Each event's tick is the previous event's tick plus the
                        // gap in ms over the tempo length (ms per tick) in force at the previous
                        // event; its delta is the difference of the two ticks, rounded.
                        double lastTime = 0, ticks = 0;
                        foreach (var interval in mel.Intervals.OrderBy(x => x.Start).ThenBy(x => x.Data is NoteOn || x.Data is NoteOff))
                        {
                            // At 1.042 ms per tick, events at 0, 500 and 750 ms reach ticks 0, 480
                            // and 720, giving deltas 480 and 240; rounding whole ticks, not gaps,
                            // keeps rounding error from building up.
                            double next = ticks + (interval.Start - lastTime) / tint.Get(lastTime, StubMode.Est)[0];
                            interval.Data.DeltaTime = (int)(Math.Round(next) - Math.Round(ticks));
                            ticks = next;
                            lastTime = interval.Start;
                            track.Events.Add(interval.Data);
                        }
                        track.Events.Add(new EndOfTrack(0));
                        tracks.Add(track);
                    }
                }
                catch (Exception ex)
                {
                    // Tracks already added for earlier libraries stay in the list, including a
                    // list passed in as startingTracks.
                    return null;
                }

            }

            // We're done! We can create the file now
            MidiSequence ms = new MidiSequence(1, division);

            // Starting tracks come first, followed by the new tracks in library and port order.
            tracks.ForEach(track => ms.AddTrack(track));

            return ms;
        }
        /// <summary>
        /// Sets the event's channel to its remapped value modulo 16 and returns the full remapped
        /// value so the caller can work out the port. Returns -1 for events without a Channel
        /// property, which the caller then uses as a port index.
        /// </summary>
        private static int remapMidiEventChannel(MidiEvent clone, Dictionary<int, int> remap)
        {

            // The property is looked up by name through reflection, as event types do not share a
            // channel member shown here.
            PropertyInfo pi = DataUtilities.GetProperty(clone, "Channel");
            if (pi != null) // This should never be null
            {

                var sourceChannel = (Byte)pi.GetValue(clone, null);
                try
                {
                    // A remapped value of 20 sets the event's channel to 4 and returns 20; a
                    // missing source channel shows a message box and then rethrows.
                    pi.SetValue(clone, (Byte)(remap[sourceChannel] % 16), null);
                    return remap[sourceChannel];
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Error remapping!");
                    throw ex;
                }
            }
            else
                return -1;


        }

        /// <summary>
        /// Clears all loaded objects except the base track, loads only this one for the given time
        /// range, then redraws it.
        /// </summary>
        public void loadLibraryObject(BaseLibraryObject lo, double startTime, double endTime, LibraryFilter lf = null)
        {
            clearPreviousLoaded();
            appendLibraryObject(lo, startTime, endTime, lf);
            lo.redrawData(0.1);
        }
        public void loadLibraryObject(BaseLibraryObject lo, LibraryFilter lf = null)
        {
            clearPreviousLoaded();
            appendLibraryObject(lo, lf);
            lo.redrawData(0.1);
        }
        /// <summary>
        /// Removes the object from all three collections and reloads without a requery; if no
        /// objects remain, loadIntoSequencer returns at once and the player is not sent anything.
        /// </summary>
        public void unloadLibraryObject(BaseLibraryObject LibraryData)
        {
            loadedEventList.Remove(LibraryData);
            LibraryData.IsLoaded = false;
            loadedObjects.Remove(LibraryData);
            loadedLibraryQueries.Remove(LibraryData);
            loadIntoSequencer(false);
        }

        /// <summary>
        /// -1.0 marks that no time range was given, so the object's events are loaded without start
        /// and end bounds.
        /// </summary>
        public void appendLibraryObject(BaseLibraryObject lo, LibraryFilter lf = null)
        {
            appendLibraryObject(lo, -1.0, -1.0, lf);
        }
        /// <summary>
        /// The object is added to loadedObjects before Dictionary.Add, which throws if it is
        /// already loaded.
        /// </summary>
        public void appendLibraryObject(BaseLibraryObject lo, double startTime, double endTime, LibraryFilter lf = null)
        {
            loadedObjects.Add(lo);
            if (startTime == -1.0)
                loadedEventList.Add(lo, lo.NotesToDisplay(GenotypeNetworkType.Pitch, lf));
            else
                loadedEventList.Add(lo, lo.NotesToDisplay(GenotypeNetworkType.Pitch, startTime, endTime, lf));
            // Read after the NotesToDisplay call above, and later rerun with the current filter
            // whenever loadIntoSequencer requeries.
            loadedLibraryQueries.Add(lo, lo.LastNoteQuery);
            loadIntoSequencer(false);
        }
        /// <summary>
        /// Resets each loaded object's IsLoaded flag and empties all three collections, then
        /// reloads the base track so it survives the clear; the sequencer is not reloaded here.
        /// </summary>
        public void clearPreviousLoaded()
        {

            foreach (var bLo in loadedObjects)
            {
                bLo.IsLoaded = false;
            }
            loadedObjects.Clear();
            loadedEventList.Clear();
            loadedLibraryQueries.Clear();

            loadTheBaseTrack();
        }

        /// <summary>
        /// Builds one channel map across every loaded object and then the base track, optionally
        /// requeries all event lists, sends them all to the player, marks the objects loaded and
        /// restarts playback if it was running.
        /// </summary>
        private void loadIntoSequencer(Boolean requery = false /* Mainly will be for updates to the filter */)
        {
            if (loadedObjects.Count == 0)
                return; // Do not execute this after all the media has been executed and closed off

            List<EventIntervalList> eventLists = new List<EventIntervalList>();
            Dictionary<int, Dictionary<int, int>> masterChannelMap = null;
            foreach (var libraryObject in loadedObjects)
                masterChannelMap = libraryObject.UniqueKeyChannelMapping(masterChannelMap);
            if (baseTrack != null)
                masterChannelMap = baseTrack.UniqueKeyChannelMapping(masterChannelMap);

            if (requery)
            {
                // Only objects with a stored query are requeried; the base track has none and is
                // added back separately, and only while it is unmuted.
                this.loadedEventList.Clear(); // Clear out the precast
                foreach (var libraryObject in this.loadedLibraryQueries.Keys) // Requery the objects
                    this.loadedEventList.Add(libraryObject, libraryObject.NotesToDisplay(this.loadedLibraryQueries[libraryObject], this.queryFilter));

                // Check the base track
                if (!this.baseTrackMuted)
                    if (baseTrack != null)
                        this.loadedEventList.Add(baseTrack, baseTrack.NotesToDisplay(GenotypeNetworkType.Pitch, null));
                
            }
            // All objects' lists are flattened into one list in the dictionary's enumeration
            // order.
            foreach (var eventLists_forLoadedLibraryObjects in loadedEventList.Values)
            {
                eventLists.AddRange(eventLists_forLoadedLibraryObjects);
            }

            this.mmp.loadIntoSequencer(eventLists, masterChannelMap);

            this.loadedObjects.ForEach(x => x.IsLoaded = true);

            // Reload music
            if (IsPlaying)
            {
                IsPlaying = false;
                IsPlaying = true;
            }
        }
        #endregion
    }
}
