using IntervalTreeLib;
using MaestroLibrary.Settings;
using NEAT.Enums;
using NEAT.MasterManagers;
using NEAT.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace MaestroLibrary.MasterManagers
{
    /// <summary>
    /// Process-wide singleton holding playback and evolution settings per evolution key, with key
    /// -1 reserved for the system default pair added in the constructor.
    /// </summary>
    public sealed class MasterSettingsManager : IXmlSerializable

    {
        /// <summary>
        /// Built once by the static initializer; every caller shares this one instance through
        /// SharedSettingsManager.
        /// </summary>
        private static readonly MasterSettingsManager instance = new MasterSettingsManager();

        /// <summary>
        /// Captured when the singleton is built, so masterTrackChanged always talks to the shared
        /// evolution manager, not one assigned later.
        /// </summary>
        private MasterEvolutionManager mem = MasterEvolutionManager.SharedEvolutionManager;

        #region static for test
        public static double TPB = 2d;
        #endregion

        //N.B. semPlaySettings[-1] holds the system default 
        // This is only a temporary measure as we move towards a PriorityQueue of settings for a given time

        // Settings for playback
        private Dictionary<Int32, PlaybackSettings> semPlaySettings = new Dictionary<Int32, PlaybackSettings>();
        // Settings for evolution
        private Dictionary<Int32, EvolutionSettings> semEvolutionSettings = new Dictionary<Int32, EvolutionSettings>();

        // We store default settings each time a new Evolution is instanced;
        private PlaybackSettings defaultPlaySettings = PlaybackSettings.DefaultPlaybackSettings();
        /// <summary>
        /// These templates are cloned for every new evolution, so editing a template only affects
        /// evolutions created afterwards.
        /// </summary>
        private EvolutionSettings defaultEvoSettings = EvolutionSettings.DefaultEvolutionSettings();

        /// <summary>
        /// Private so the singleton cannot be duplicated; it seeds key -1 with clones so the
        /// defaults and the -1 entry can change independently.
        /// </summary>
        private MasterSettingsManager()
        {
            semPlaySettings.Add(-1, defaultPlaySettings.Clone());
            semEvolutionSettings.Add(-1, defaultEvoSettings.Clone());
        }

        public static MasterSettingsManager SharedSettingsManager
        {	// the static property that controls access to the SharedInstance constructor
            get {	return instance;	}
        }

        /// <summary>
        /// Inserts copies of defaults into settings lookup dictionaries.
        /// </summary>
        /// <param name="semKey"></param>
        public void createPlaybackSettings(int semKey)
        {
            // Dictionary.Add throws on a key already present, so each semKey may be created only
            // once; playback and evolution entries are added together so both lookups stay in
            // step.
            semPlaySettings.Add(semKey, defaultPlaySettings.Clone());
            semEvolutionSettings.Add(semKey, defaultEvoSettings.Clone());
        }
        /// <summary>
        /// Lookup settings dictionary and return settings for playing this EV.
        /// </summary>
        /// <param name="semKey"></param>
        /// <returns></returns>
        public PlaybackSettings playSettingsForEvolution(int semKey)
        {
            // The indexer throws KeyNotFoundException for a semKey never passed to
            // createPlaybackSettings.
            return semPlaySettings[semKey];
        }
        /// <summary>
        /// Lookup Settings Dictionary and return settings for developing this EV, generating offspring, or assigning fitness.
        /// </summary>
        /// <param name="semKey"></param>
        /// <returns></returns>
        public EvolutionSettings settingsForEvolution(int semKey)
        {
            // Same rule as playback: an unknown semKey throws rather than falling back to key -1.
            return semEvolutionSettings[semKey];
        }

        #region Serialization
        public XmlSchema GetSchema()
        {
            // No schema is supplied; IXmlSerializable conventionally returns null here.
            return (null);
        }

        private const string _MasterSettingsManagerNode = "MasterSettingsManager";
        private const string _DefaultPlaybackSettings = "DefaultPlayback";
        private const string _DefaultEvoSettings = "DefaultEvoSettings";
        private const string _PlaybackSettings = "PlaybackSettings";
        private const string _EvolutionSettings = "EvolutionSettings";
        private const string _EvoKey = "SingleEvoKey";

        private const string _EvolutionKeyTreeNode = "EvolutionKeyTree";
        private const string _semKey = "semKey";
        private const string _MasterPlaybackSettingsDictionary = "EvolutionPlaySettingsDict";
        private const string _SingleEvolutionPlaybackSettings = "EvoPlaySetting";
        private const string _MasterEvolutionSettingsDictionary = "EvolutionSettingsDict";
        private const string _SingleEvolutionSetting = "EvoSetting";

        /// <summary>
        /// Element order matters to ReadXml: the two default blocks come first so the reader's
        /// default flag is set before their inner settings are met, then the per-key dictionaries
        /// clear that flag.
        /// </summary>
        public void WriteXml(XmlWriter writer)
        {
            writer.WriteStartElement(_MasterSettingsManagerNode);

            writer.WriteStartElement(_DefaultPlaybackSettings);
            defaultPlaySettings.WriteXml(writer);
            writer.WriteEndElement();

            writer.WriteStartElement(_DefaultEvoSettings);
            defaultEvoSettings.WriteXml(writer);
            writer.WriteEndElement();

            writer.WriteStartElement(_MasterPlaybackSettingsDictionary);
            foreach (var eachEvoPair in semPlaySettings)
            {
                writer.WriteStartElement(_SingleEvolutionPlaybackSettings);
                // The key is written as an attribute on the wrapper element, which ReadXml reads
                // before the nested settings element it applies to.
                writer.WriteAttributeString(_EvoKey, eachEvoPair.Key.ToString());
                eachEvoPair.Value.WriteXml(writer);
                writer.WriteEndElement();
            }
            writer.WriteEndElement();

            writer.WriteStartElement(_MasterEvolutionSettingsDictionary);
            foreach (var eachEvoPair in semEvolutionSettings)
            {
                writer.WriteStartElement(_SingleEvolutionSetting);
                writer.WriteAttributeString(_EvoKey, eachEvoPair.Key.ToString());
                eachEvoPair.Value.WriteXml(writer);
                writer.WriteEndElement();
            }
            writer.WriteEndElement();

            writer.WriteEndElement();
        }

        /// <summary>
        /// Rebuilds both dictionaries from scratch, so keys present before loading but absent from
        /// the file are dropped, including -1 if the file lacks it.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            semPlaySettings = new Dictionary<int, PlaybackSettings>();
            semEvolutionSettings = new Dictionary<int, EvolutionSettings>();

            PlaybackSettings upcomingPlaybackSettings = null;
            EvolutionSettings upcomingEvolutionSettings = null;
            // Tracks whether the next settings element belongs to a default block or to a keyed
            // entry; it is set by the wrapper element names, not by nesting depth.
            bool readDefaultSettings = false;
            // Holds the key from the last wrapper element; a settings element met before any
            // wrapper is stored under key 0.
            int tmpEvoKey = 0;

            while (reader.Read())
            {
                if (reader.IsStartElement())
                {
                    switch (reader.Name)
                    {
                        case _PlaybackSettings:
                            // Starts from defaults so any field the stored XML omits keeps its
                            // default value.
                            upcomingPlaybackSettings = PlaybackSettings.DefaultPlaybackSettings();
                            upcomingPlaybackSettings.ReadXml(reader);
                            if (readDefaultSettings)
                            {
                                defaultPlaySettings = upcomingPlaybackSettings;
                            }
                            else
                            {
                                // Add throws if the file repeats a key within one dictionary.
                                semPlaySettings.Add(tmpEvoKey, upcomingPlaybackSettings);
                            }
                            break;
                        case _EvolutionSettings:
                            upcomingEvolutionSettings = EvolutionSettings.DefaultEvolutionSettings();
                            upcomingEvolutionSettings.ReadXml(reader);

                            if (readDefaultSettings)
                            {
                                defaultEvoSettings = upcomingEvolutionSettings;
                            }
                            else
                            {
                                semEvolutionSettings.Add(tmpEvoKey, upcomingEvolutionSettings);
                            }

                            break;
                        case _DefaultPlaybackSettings:
                            readDefaultSettings = true;
                            break;
                        case _DefaultEvoSettings:
                            readDefaultSettings = true;
                            break;
                        case _MasterPlaybackSettingsDictionary:
                            readDefaultSettings = false;
                            break;
                        case _MasterEvolutionSettingsDictionary:
                            readDefaultSettings = false;
                            break;
                        case _SingleEvolutionSetting:
                        case _SingleEvolutionPlaybackSettings:
                            // Both wrapper kinds share the SingleEvoKey attribute, so one case
                            // reads the key for either dictionary.
                            reader.MoveToAttribute(_EvoKey);
                            tmpEvoKey = reader.ReadContentAsInt();
                            break;
                        default:
                            Console.WriteLine("Reached ignored name: " + reader.Name);
                            break;
                    }
                }
                // Stops at the manager's closing tag so a reader positioned inside a larger
                // document is not run past this section.
                if ((reader.NodeType == XmlNodeType.EndElement) && (reader.Name == _MasterSettingsManagerNode))
                {
                    return;
                }
            }
        }

        #endregion

        /// <summary>
        /// Write out details as Key parameter is changed.
        /// The List parameter, if it is non-null, contains a number of EVs that should also be updated at the same time.
        /// </summary>
        /// <param name="masterMidiTrack"></param>
        internal void masterTrackChanged(MasterMidiTrack masterMidiTrack, IList<Int32> multiKeyList)
        {
            //First of all deal with the detected key. The default such that newly added EVs use the triggering detected key.
            //Remember - we just set the output root track to detected key so that new items pick up the same defaults.
            // The "false" (e.g. "off") EV will need to be set explicitly here.
            String DetectedKey = masterMidiTrack.KeyDetected;
            // Updating the default's key means evolutions created afterwards start with the key
            // just detected.
            if (defaultPlaySettings.outTrackSettings.AutodetectKey)
                defaultPlaySettings.outTrackSettings.KeyConstraint = DetectedKey;
            
            List<KeyValuePair<int, int>> changedSettingsForEvo = new List<KeyValuePair<int, int>>();
            PlaybackSettings playSettings;

            double totalSongTickCount = masterMidiTrack.TotalTickCount;

            // The default is updated even when there is no list; only the per-evolution interval
            // and key updates are skipped.
            if (multiKeyList == null)
                return;

            foreach (Int32 each in multiKeyList)
            {
                // Each listed evolution has an interval tree whose interval data are semKeys into
                // semPlaySettings, one interval per song span.
                EvolutionKeyTree evoKeyTree = mem.getEvolutionKeyTree(each);

                // A new song has come into view, then update as necessary
                double prevTotalSongTickCount = evoKeyTree.MaxInterval;
                // Sorted by start so the next interval can bound the current one's end.
                List<Interval<int, double>> intervalList = evoKeyTree.GetIntervals(0,
                    evoKeyTree.MaxInterval).OrderBy(x => x.Start).ToList();
                // Computed but not read in this method.
                bool prevSongEnded = (totalSongTickCount < prevTotalSongTickCount);
                double EndTick = default(double);
                int index = 0;
                int intervalCount = intervalList.Count;
                foreach (Interval<int, double> eachInterval in intervalList)
                {
                    // Throws if an interval refers to a semKey with no playback settings.
                    playSettings = semPlaySettings[eachInterval.Data];
                    // Autodetect if the keySignature has just be set.
                    if (playSettings.outTrackSettings.AutodetectKey)
                    {
                        // Only changed keys are recorded, so cached outputs are flushed only for
                        // settings that really moved.
                        if (playSettings.outTrackSettings.KeyConstraint != DetectedKey)
                        {
                            playSettings.outTrackSettings.KeyConstraint = DetectedKey;
                            //now need to add to list
                            changedSettingsForEvo.Add(new KeyValuePair<int, int>(each, eachInterval.Data));
                        }
                    }
                    // Now to deal with the end of song and add another EV per-song of this multiplex.
                    if (totalSongTickCount < eachInterval.Start)
                        EndTick = eachInterval.End;
                    else if (index < intervalCount - 1)
                        EndTick = Math.Min(intervalList[index + 1].Start, totalSongTickCount);
                    else
                        EndTick = totalSongTickCount;

                    // Rewrites each interval in place with the same start and the recomputed end.
                    evoKeyTree.SingleChangeInterval(eachInterval, eachInterval.Start, EndTick);
                    index++;
                }
            }
            // Now deal with bad Evolutions that were cached with the wrong keySignature.
            // passing this a list of keys where we know this to be the case. Also could have called the method
            // with no args - though this is perhaps more efficient.
            if (changedSettingsForEvo.Count != 0)
                mem.flashCachedData(changedSettingsForEvo);
        }

    }
}
