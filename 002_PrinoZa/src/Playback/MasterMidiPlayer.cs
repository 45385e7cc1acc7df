/*
 * Creates one FluidSynth synthesizer on first use, set up for DirectSound at 44.1 kHz with
 * MaxChannelCount channels, loads whichever of three soundfonts exist on disk, and wraps the
 * synthesizer in a SequencerSoundManager. Its IsPlaying and CurrentPlaceInSong are bound two-way
 * to the manager's properties, so setting them here starts, pauses or moves playback there.
 * Loading, playing, seeking and stopping are forwarded to the manager; a second sequencer on the
 * same synthesizer serves only the soundfont test.
 */
using System;
using System.Collections.Generic;

using System.Windows;
using System.Windows.Threading;
using System.Timers;
using System.Windows.Data;
using PrinoZa.Conversion;
using FluidSynth;
using FluidSynth.Event;
using iT = IntervalTreeLib;

namespace PrinoZa.Playback {
    /// <summary>
    /// Singleton created on first access of SharedMidiPlayer; all control calls forward to one
    /// SequencerSoundManager.
    /// </summary>
    public sealed class MasterMidiPlayer : DependencyObject {
        /// <summary>
        /// The constructor reads this for the synthesizer's channel count and the manager's pause
        /// loop reads it too, so a change after first use reaches only the pause loop.
        /// </summary>
        public static int MaxChannelCount = 256;
        /// <summary>
        /// Read inside the private constructor, so it must be set before SharedMidiPlayer is first read
        /// to take effect.
        /// </summary>
        public static bool isDemo = false;
        FluidSynth.Settings fluidSettings;
        FluidSynth.Synthesizer synth;
        FluidSynth.Sequencer mSequencer;
        int seqID;

        /// <summary>
        /// Bound in the constructor to the manager's IsPlaying, so writing true here runs the
        /// manager's play callback through the binding.
        /// </summary>
        public static readonly DependencyProperty IsPlayingProperty =
           DependencyProperty.Register("IsPlaying", typeof(bool), typeof(MasterMidiPlayer), new UIPropertyMetadata(false));

        public static readonly DependencyProperty CurrentPlaceInSongProperty =
           DependencyProperty.Register("CurrentPlaceInSong", typeof(double), typeof(MasterMidiPlayer), new UIPropertyMetadata(0.0));


        string genUser;
        string vintageDream;
        public bool IsPlaying {
            get { return (bool)GetValue(IsPlayingProperty); }
            set { SetValue(IsPlayingProperty, value); }
        }
        public double CurrentPlaceInSong {
            get { return (double)GetValue(CurrentPlaceInSongProperty); }
            set { SetValue(CurrentPlaceInSongProperty, value); }
        }

        public void seekPlayback(double p) {
            ssm.seekPlayback(p);
        }


        static MasterMidiPlayer instance;
        SequencerSoundManager ssm;
        /// <summary>
        /// Holds a font for each path that existed, in path order, so its indices match
        /// soundFontPaths only when no file was missing.
        /// </summary>
        private List<Soundfont> fontIds = new List<Soundfont>();
        /// <summary>
        /// Ends as the index of the last loaded font, or 0 when none loaded; alternateSoundFont
        /// raises it without bound and takes it modulo the path count.
        /// </summary>
        private int currentFontId = 0;
        private DispatcherTimer timer = new DispatcherTimer();
        private double currentTime = 0;
        private string[] soundFontPaths;
        static MasterMidiPlayer() {
        }

        private MasterMidiPlayer() {
            try {
                fluidSettings = new FluidSynth.Settings();
                fluidSettings.AudioDriver = "dsound";
                fluidSettings.SynthMidiChannels = MaxChannelCount;
                fluidSettings.SynthSampleRate = 44100;
                synth = new FluidSynth.Synthesizer(fluidSettings);
                ssm = new SequencerSoundManager(synth);
                Binding binding = new Binding();
                binding.Source = ssm;
                binding.Path = new PropertyPath("IsPlaying");
                binding.Mode = BindingMode.TwoWay;
                BindingOperations.SetBinding(this, IsPlayingProperty, binding);
                binding = new Binding();
                binding.Source = ssm;
                binding.Path = new PropertyPath("CurrentPlaceInSong");
                binding.Mode = BindingMode.TwoWay;
                BindingOperations.SetBinding(this, CurrentPlaceInSongProperty, binding);
                // Outside demo mode, the paths climb three folders up from the working directory
                // into a SoundFonts folder; in demo mode the files are expected in the working
                // directory itself.
                if (!isDemo)
                    genUser = @"..\..\..\SoundFonts\GeneralUser.sf2";
                else
                    genUser = "GeneralUser.sf2";

                if (!isDemo)
                    vintageDream = @"..\..\..\SoundFonts\VintageDreams.sf2";
                else
                    vintageDream = "VintageDreams.sf2";

                if (!isDemo)
                    soundFontPaths = new[] { @"..\..\..\SoundFonts\VintageDreams.sf2", @"..\..\..\SoundFonts\GeneralUser.sf2", @"..\..\..\SoundFonts\SteinPiano.sf2" };
                else
                    soundFontPaths = new[] { "VintageDreams.sf2", "GeneralUser.sf2", "SteinPiano.sf2" };
                // A missing file is skipped without any error.
                foreach (string path in soundFontPaths) {
                    if (System.IO.File.Exists(path)) {
                        var fontId = synth.LoadSoundfont(path, true);
                        fontIds.Add(fontId);
                        currentFontId = fontIds.Count - 1;
                    }
                }
                mSequencer = new Sequencer(true);
                mSequencer.Synthesizer = synth;
                seqID = mSequencer.SynthID;
            } catch (Exception e) {

                // A failure is only printed, and the half-built instance is still returned, with
                // the fields after the failing step left null.
                Console.WriteLine(e);
            }
        }
        public static MasterMidiPlayer SharedMidiPlayer {
            get {
                if (instance == null)
                    instance = new MasterMidiPlayer();
                return instance;
            }
        }
        /// <summary>
        /// Loads the next path again rather than reusing fontIds: with three fonts and
        /// currentFontId 2, it loads soundFontPaths[0] and the counter becomes 3.
        /// </summary>
        public void alternateSoundFont() {
            if (fontIds.Count > 1)
                synth.LoadSoundfont(soundFontPaths[(currentFontId + 1) % soundFontPaths.Length], true);
            currentFontId++;
        }
        public void closeMidiPlayer() {
        }
        public void Stop() {
            ssm.stopPlaying();
        }


        /// <summary>
        /// Gives channel i the i-th loaded font, then plays key 60 at velocity 127 on each channel
        /// in turn, each held 1000 ticks and spaced 2000 ticks apart.
        /// </summary>
        public void testPlaySounds() {
            SequencerEvent evt = new ProgramChangeEvent(0, 0);
            int i = 0;
            foreach (var f in fontIds) {
                synth.SetSoundfont(i++, f);
            }
            uint seqStart = mSequencer.Tick;
            i = 0;
            foreach (var f in fontIds) {

                var evtOn = new FluidSynth.Event.NoteOnEvent(i, 60, 127);
                var evtOff = new FluidSynth.Event.NoteOffEvent((i++), 60);
                mSequencer.SendAt(evtOn, seqStart, true, true);
                mSequencer.SendAt(evtOff, seqStart + 1000, true, true);
                seqStart += 2000;
            }
        }
        public double TotalSongTime { get { return ssm.TotalSongTime; } }
        /// <summary>
        /// Loads the events and then sets the manager's IsPlaying, whose callback schedules them;
        /// the outer keys of channelRemap are matched against each list's UniqueKey.
        /// </summary>
        public void playAbsoluteMidiEvents(List<EventIntervalList> list, Dictionary<int, Dictionary<int, int>> channelRemap) {
            ssm.playAbsoluteMidiEvents(list, channelRemap);
        }
        /// <summary>
        /// Only stores the events and computes the song length; nothing sounds until IsPlaying
        /// becomes true.
        /// </summary>
        public void loadIntoSequencer(List<EventIntervalList> evlList, Dictionary<int, Dictionary<int, int>> remappingChannels) {
            ssm.loadMidiEvents(evlList, remappingChannels);
        }
    }
}
