/*
 * Schedules loaded note events on its own FluidSynth sequencer relative to a play position, and
 * tracks that position while sound plays. Writing IsPlaying drives everything: true schedules
 * events from CurrentPlaceInSong, and false silences the channels and drops pending events. The
 * song position is derived as the sequencer Tick minus startScheduleTick plus lastPlayedTime, and
 * a 60 ms dispatcher timer copies it into CurrentPlaceInSong until it passes loopLength. Events
 * must be loaded before IsPlaying turns true, or nothing is scheduled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PrinoZa.Conversion;
using FluidSynth;
using FluidSynth.Event;
using System.Windows;
using System.Timers;
using System.Windows.Threading;
using iT = IntervalTreeLib;
using PrinoZa.Base;

namespace PrinoZa.Playback {
    public class SequencerSoundManager : DependencyObject {
        /// <summary>
        /// The callback runs only when the value actually changes, so setting true while already
        /// playing does not reschedule.
        /// </summary>
        public static readonly DependencyProperty IsPlayingProperty =
            DependencyProperty.Register("IsPlaying", typeof(bool), typeof(SequencerSoundManager), new UIPropertyMetadata(false, playPropertyChangedCallback));

        public static readonly DependencyProperty CurrentPlaceInSongProperty =
            DependencyProperty.Register("CurrentPlaceInSong", typeof(double), typeof(SequencerSoundManager), new UIPropertyMetadata(0.0));

        private Synthesizer synth;
        Sequencer masterSequencer = new Sequencer(true);
        Dictionary<int, int> channelToSoundID = new Dictionary<int, int>();
        int mSynthID;
        Dictionary<string, string> fontNameToPath = new Dictionary<string, string>();
        Dictionary<string, int> fontNameToID = new Dictionary<string, int>();
        /// <summary>
        /// Song position at the moment the current schedule began, in sequencer ticks.
        /// </summary>
        double lastPlayedTime = 0;
        uint startScheduleTick;
        long lastPos = long.MinValue;
        /// <summary>
        /// End of the song: the largest FinishEventEnd over all loaded intervals.
        /// </summary>
        double loopLength = 0;
        double totalTickCount = 0;
        bool isDispatched = false;

        double lastSeen = 0;
        DispatcherTimer timer;
        List<EventIntervalList> evlList;
        public Dictionary<int, Dictionary<int, int>> channelRemap;
        double lastSeenCurrentPlaceInSong {
            get {
                DoubleRetHandler getter = new DoubleRetHandler(() => {
                    return lastSeen;
                });
                object ret = Dispatcher.Invoke(getter);
                return (double)ret;
            }
            set {
                NullDoubleMethodHandler setter = new NullDoubleMethodHandler((inp) => {
                    lastSeen = inp;
                });
                Dispatcher.Invoke(setter, value);
            }
        }
        public SequencerSoundManager(Synthesizer synth) {
            this.synth = synth;
            masterSequencer.Synthesizer = synth;
            mSynthID = masterSequencer.SynthID;
        }
        delegate double DoubleRetHandler();

        /// <summary>
        /// Silences every MIDI channel the player addresses, the remapped ones above 15 included.
        /// </summary>
        public void pauseSound() {
            for (int i = 0; i < MasterMidiPlayer.MaxChannelCount; ++i)
                masterSequencer.SilenceNotes(i);
            // Folds the elapsed ticks into the position: a schedule begun at tick 10000 from
            // position 2500 and paused at tick 13000 leaves 5500.
            lastPlayedTime = (int)(masterSequencer.Tick - startScheduleTick + lastPlayedTime);
            // Drops scheduled events that have not fired yet, so a later play starts from an empty
            // queue.
            masterSequencer.RemoveEvents();
        }
        public void playSound() {
            playLoadedEvents();
        }
        /// <summary>
        /// If it was playing, setting IsPlaying false runs the pause callback first, and the resets
        /// after it overwrite the position that pause computed.
        /// </summary>
        public void stopPlaying() {
            IsPlaying = false;
            lastPlayedTime = 0;
            CurrentPlaceInSong = 0;
            lastPos = long.MinValue;
        }
        public bool IsPlaying {
            get { return (bool)GetValue(IsPlayingProperty); }
            set { SetValue(IsPlayingProperty, value); }
        }
        private static void playPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e) {
            SequencerSoundManager ssm = d as SequencerSoundManager;
            if (ssm != null) {
                var isPlaying = (bool)e.NewValue;
                if (isPlaying)
                    ssm.playSound();
                else
                    ssm.pauseSound();
            }
        }

        public double CurrentPlaceInSong {
            get { return (double)GetValue(CurrentPlaceInSongProperty); }
            set { SetValue(CurrentPlaceInSongProperty, value); }
        }
        public double TotalSongTime { get { return loopLength; } }
        /// <summary>
        /// Pauses even when stopped, which clears pending events; restarting calls playLoadedEvents
        /// directly because IsPlaying itself does not change.
        /// </summary>
        public void seekPlayback(double seekPlace) {
            var toPlayMore = IsPlaying;
            pauseSound(); // to make sure nothing is playing
            CurrentPlaceInSong = seekPlace;
            if (toPlayMore)
                playLoadedEvents();
        }

        public Dictionary<int, Dictionary<int, int>> ChannelRemapForLoaded { get { return channelRemap; } }
        public List<EventIntervalList> LoadedEventList {
            get { return evlList; }
        }

        /// <summary>
        /// Every list needs at least one interval, since Max over an empty sequence throws; a null
        /// or empty evlList leaves loopLength unchanged.
        /// </summary>
        public void loadMidiEvents(List<EventIntervalList> evlList, Dictionary<int, Dictionary<int, int>> channelRemap) {
            this.evlList = evlList;
            if (evlList != null && evlList.Count > 0)
                loopLength = evlList.Max(x => x.Intervals.Max(y => y.Data.FinishEventEnd));
            this.channelRemap = channelRemap;
        }
        /// <summary>
        /// If IsPlaying was already true the callback does not fire, so the new events are stored
        /// but not scheduled.
        /// </summary>
        public void playAbsoluteMidiEvents(List<EventIntervalList> evlList, Dictionary<int, Dictionary<int, int>> channelRemap) {
            loadMidiEvents(evlList, channelRemap);

            IsPlaying = true;
        }


        /// <summary>
        /// Sends non-voice events first and voice notes second, all with times relative to the
        /// current tick, then starts the position timer.
        /// </summary>
        public void playLoadedEvents() {
            if (evlList == null || evlList.Count == 0) return;
            var playforward = CurrentPlaceInSong;
            loopLength = evlList.Max(x => x.Intervals.Max(y => y.Data.FinishEventEnd));

            startScheduleTick = masterSequencer.Tick;
            int maxChannelCount = channelRemap.Keys.Last();
            SequencerEvent evt;

            // Tracks intervals already sent, so an interval found again, judged by the interval
            // type's equality, is sent only once; each check is a linear scan.
            List<iT.Interval<NoteEvent, double>> list = new List<iT.Interval<NoteEvent, double>>();
            int notePlayed;
            foreach (EventIntervalList evl in evlList) {
                foreach (var notes in from x in evl.Intervals
                                      where x.Data.NoteType == NoteType.NonVoice
                                      orderby x.Start ascending
                                      select x) {
                    if (list.Contains(notes))
                        continue;
                    notePlayed = -1;
                    // channelRemap must hold an entry for this list's UniqueKey, or the lookup
                    // throws.
                    evt = MidiToFluidSynth.midiEventToPlayEvent(mSynthID, notes.Data.BeginEventInterval.Data, channelRemap[evl.UniqueKey], out notePlayed);
                    // Example: when playing from 5000, an event at 3000 is sent at offset 0 and
                    // one at 8000 is sent at offset 3000.
                    if (evt != null) {
                        // Non-voice events are sent even when before the play position; those go out
                        // at once.
                        masterSequencer.SendAt(evt, (uint)Math.Max(0, notes.Start - playforward), false, true);
                    }
                    list.Add(notes);
                }
            }

            var fontWaveLinks = PrinoZa.MasterManagers.MasterDataManager.SharedDataManager.UUIDtoInformation;

            foreach (EventIntervalList evl in evlList) {
                foreach (var note in from x in evl.Intervals
                                     where x.Data.NoteType == NoteType.Voice
                                     orderby x.Start ascending
                                     select x) {
                    // Notes that begin before the play position are skipped whole, so a note held
                    // across a seek point is not resumed.
                    if (note.Start < playforward)
                        continue;
                    evt = MidiToFluidSynth.midiEventToPlayEvent(mSynthID, note.Data.BeginEventInterval.Data, channelRemap[evl.UniqueKey], out notePlayed);
                    if (evt != null) {

                        // Offsets are taken from the play position: from 5000, a note beginning at
                        // 6000 and finishing at 6500 sounds at 1000 and stops at 1500.
                        masterSequencer.SendAt(evt, (uint)(note.Data.BeginEventStart - playforward), false, true);
                    }
                    notePlayed = -1;
                    evt = MidiToFluidSynth.midiEventToPlayEvent(mSynthID, note.Data.FinishEventInterval.Data, channelRemap[evl.UniqueKey], out notePlayed);
                    if (evt != null) {
                        masterSequencer.SendAt(evt, (uint)(note.Data.FinishEventStart - playforward), false, true);
                    }
                }
            }
            // Both are set to the start point so the timer's Tick-based formula begins counting
            // from there.
            CurrentPlaceInSong = playforward;
            lastPlayedTime = playforward;
            // A new timer is created each call, and the one before it is stopped.
            NullMethodHandler nmh = new NullMethodHandler(() => {
                if (timer != null) timer.Stop();
                timer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(60) };
                timer.Tick += timer_Tick;
                timer.Start();
            });
            // BeginInvoke creates the timer on the dispatcher thread, which the DispatcherTimer
            // ticks on, without blocking the caller.
            Dispatcher.BeginInvoke(nmh);
        }
        private void timer_Tick(object sender, EventArgs e) {
            onTimerTick();
        }
        private void timer_Elapsed(object sender, ElapsedEventArgs e) {
            onTimerTick();
        }
        /// <summary>
        /// Updates the position only when it differs by more than 30 ticks: from 1000, a new time
        /// of 1020 is ignored and 1060 is stored.
        /// </summary>
        private void onTimerTick() {
            if (!IsPlaying)
                return;
            var newTime = masterSequencer.Tick - startScheduleTick + lastPlayedTime;
            if (Math.Abs(CurrentPlaceInSong - newTime) > 30) {
                isDispatched = false;
            } else
                return;
            CurrentPlaceInSong = newTime;
            // Past the end, setting IsPlaying false pauses through the callback; the timer keeps
            // ticking but returns at once while stopped.
            if (CurrentPlaceInSong > loopLength) {
                IsPlaying = false;
            }
        }
    }
}
