/*
 * Acts as the one shared store for a session's MIDI source tracks, library collections, evolution
 * input sensors and output data, and saves or loads them, together with the other shared managers,
 * as a single XML document. MIDI tracks are kept by source path, and one of them is the master
 * track. Switching the master track pushes its tempo intervals to every sensor library and makes
 * it the playback base track. Sensor libraries are kept per evolution key in two dictionaries:
 * temporary ones still being edited, and current ones frozen when an evolution starts. The
 * timeless data items themselves live in MasterDataManager's shared dictionary; this class adds
 * and removes entries there and keeps its own index of the output items.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using MaestroLibrary.Sequencing;
using MaestroLibrary.TimelessData;
using PrinoZa;
using System.Windows;
using PrinoZa.Base;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.Xml;
using System.IO;
using PrinoZa.TimelessData;
using PrinoZa.Conversion;
using PrinoZa.Playback;
using PrinoZa.Midi;
using System.IO.Compression;
using PrinoZa.Interfaces;
using PrinoZa.MasterManagers;
using Toub.Sound.Midi;
using NEAT.MasterManagers;

namespace MaestroLibrary.MasterManagers
{
    public sealed class MaestroManager : DependencyObject, IXmlSerializable
    {
        #region Beginning Declarations

        public static double DefaultMillisecondEndTime = 30000;
        /// <summary>
        /// Registered as a dependency property so WPF bindings see changes; it starts out true.
        /// </summary>
        public static readonly DependencyProperty GlobalAutoScrollProperty = DependencyProperty.Register("GlobalAutoScroll", typeof(bool),
            typeof(MaestroManager), new UIPropertyMetadata(true));
        public bool GlobalAutoScroll
        {
            get { return (bool)GetValue(GlobalAutoScrollProperty); }
            set { SetValue(GlobalAutoScrollProperty, value); }
        }

        /// <summary>
        /// Also a dependency property that defaults to true, so displays bound to it start out
        /// synchronised.
        /// </summary>
        public static readonly DependencyProperty SyncDisplaysProperty = DependencyProperty.Register("SyncDisplays", typeof(bool),
            typeof(MaestroManager), new UIPropertyMetadata(true));
        public bool SyncDisplays
        {
            get { return (bool)GetValue(SyncDisplaysProperty); }
            set { SetValue(SyncDisplaysProperty, value); }
        }

        /// <summary>
        /// Built by the static initializer, so there is one instance and its constructor, with the
        /// timer registration, runs once.
        /// </summary>
        private static readonly MaestroManager instance = new MaestroManager();

        public static MaestroManager SharedDataManager
        {
            get
            {
                return instance;
            }
        }
        /// <summary>
        /// Private, so the shared instance is the only one. From here on, each playback timer tick
        /// calls setSongTime.
        /// </summary>
        MaestroManager()
        {
            MasterPlaybackManager.SharedPlaybackManager.registerForTimerCallback(setSongTime);
        }

        /// <summary>
        /// Kept equal to auxiliaryMidiTracks.Count: every method here that adds, removes or clears
        /// tracks reassigns it, so bound GUI elements follow the track count.
        /// </summary>
        public static readonly DependencyProperty BaseTrackCountProperty = DependencyProperty.Register("BaseTrackCount", typeof(int),
            typeof(MaestroManager), new UIPropertyMetadata(0));
        //Dependency property this one, and share a count of what is needed with the GUI
        public int BaseTrackCount
        {
            get { return (int)GetValue(BaseTrackCountProperty); }
            set
            {
                SetValue(BaseTrackCountProperty, value);
            }
        }
        /// <summary>
        /// Numbers the default save names offered by SaveAllManagers, giving EvoSave_0, then
        /// EvoSave_1. It is static and not saved, so it restarts at 0 in each process.
        /// </summary>
        static int saveFiles = 0;
        public static string DeletedStringName = "Track_Deleted";

        #endregion

        /// <summary>
        /// Returns null, which IXmlSerializable allows; WriteXml and ReadXml handle the element
        /// layout by hand.
        /// </summary>
        public System.Xml.Schema.XmlSchema GetSchema()
        {
            return null;
        }
        #region VariablesForSave Information

        /// <summary>
        /// Uses the same keys as the shared dictionary but holds only output items. ReadXml
        /// rebuilds it from the shared dictionary after a load.
        /// </summary>
        SimpleTimelessDictionary outputDataDictionary = new SimpleTimelessDictionary();
        /// <summary>
        /// Owns every LibraryObject, including the clones that createSensorList and startEvolution
        /// register.
        /// </summary>
        LibraryManager libraryManager = new LibraryManager();

        /// <summary>
        /// Keyed by evolution key. Temporary sensors are the editable sets; current sensors are the
        /// sets handed to running evolutions.
        /// </summary>
        EvolutionSensorDictionary temporarySensors = new EvolutionSensorDictionary();
        EvolutionSensorDictionary currentEvolutionSensors = new EvolutionSensorDictionary();

        /// <summary>
        /// Only this path is written to XML; ReadXml resolves it back to a track through
        /// switchMasterTrack.
        /// </summary>
        string masterMidiTrackSource = null; //need the source
        MasterMidiTrack masterMidiTrack = null; //MasterMidiTracks are constructed at runtime based on source, which is loaded from xml
        /// <summary>
        /// Keyed by the track's full source path. The master track is one of these values, not a
        /// separate copy.
        /// </summary>
        Dictionary<string, MasterMidiTrack> auxiliaryMidiTracks = new Dictionary<string, MasterMidiTrack>();

        #endregion

        #region Save and Load Data

        /// <summary>
        /// Writes the LastDataKey attribute and then the children in this order: all timeless data,
        /// auxiliary tracks, the library manager, current sensors and temporary sensors. An empty
        /// MasterMidiTrack attribute means no master was set; ReadXml then falls back to the first
        /// auxiliary track.
        /// </summary>
        public void WriteXml(XmlWriter writer)
        {
            writer.WriteStartElement("MasterDataManager");
            writer.WriteAttributeString("MasterMidiTrack",masterMidiTrackSource == null ? "" : masterMidiTrackSource);
            // Saves the shared dictionary's next key so that, after a load, new items get keys
            // that do not collide with loaded ones.
            writer.WriteAttributeString("LastDataKey", MasterDataManager.SharedDataManager.allDataDictionary.NextKey.ToString()); //when save to xml->load data

            writer.WriteStartElement("AllDataDictionary");
            foreach (iTimelessData td in MasterDataManager.SharedDataManager.allDataDictionary.Values)
            {
                // Each item writes its own element, and ReadXml chooses the item type by that
                // element's name.
                td.WriteXml(writer);
            }
            writer.WriteEndElement();

            writer.WriteStartElement("AuxiliaryMidiTracks");
            foreach (MasterMidiTrack srcTrack in auxiliaryMidiTracks.Values)
            {
                srcTrack.WriteXml(writer);
            }
            writer.WriteEndElement();

            libraryManager.WriteXml(writer);

            writer.WriteStartElement("CurrentSensors");
            currentEvolutionSensors.WriteXml(writer);
            writer.WriteEndElement();

            writer.WriteStartElement("TemporarySensors");
            temporarySensors.WriteXml(writer);
            writer.WriteEndElement();

            writer.WriteEndElement();
        }

        /// <summary>
        /// Clears all state first, so a load replaces the session instead of merging into it. It
        /// reads the attributes on the MasterDataManager element, then dispatches on every start
        /// element until that element closes. Wrapper elements such as AllDataDictionary fall
        /// through so their children are met on later passes.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            MasterDataManager.SharedDataManager.allDataDictionary.Clear();
            outputDataDictionary.Clear();

            temporarySensors.Clear(); currentEvolutionSensors.Clear(); libraryManager.Clear(); auxiliaryMidiTracks.Clear();
            BaseTrackCount = auxiliaryMidiTracks.Count;
            masterMidiTrack = null; masterMidiTrackSource = null;

            // Records which dictionary the next EvolutionSensorDictionary element fills. The
            // CurrentSensors or TemporarySensors wrapper sets it, and WriteXml always writes the
            // wrapper directly before its dictionary.
            EvolutionSensorDictionary evoSensorDictionary = null;

            //READ IN XML DATA
            reader.MoveToAttribute("MasterMidiTrack"); //need to move to so that it will show up next read cycle (looking for certain xml tags)
            string masterMidi = reader.ReadContentAsString();
            reader.MoveToAttribute("LastDataKey");
            // Restores the key counter before any items are added. KeySafeAdd then keeps each
            // item's saved UniqueKey, so keys held by libraries and sensors still resolve.
            MasterDataManager.SharedDataManager.allDataDictionary.SetLastKey(reader.ReadContentAsInt());
            while (reader.Read()) //this while loop is used to read in all the elements' names
            {
                if (reader.IsStartElement())
                {
                    switch (reader.Name)
                    {
                        //don't care about this start element name
                        case "AllDataDictionary": break; //do nothing, will loop back around
                        case "MidiTimelessData":
                            MidiTimelessData mtd = new MidiTimelessData();
                            mtd.ReadXml(reader);
                            MasterDataManager.SharedDataManager.allDataDictionary.KeySafeAdd(mtd.UniqueKey, mtd);
                            break;
                        case "ConductorTimelessData":
                            ConductorTimelessData ctd = new ConductorTimelessData();
                            ctd.ReadXml(reader);
                            MasterDataManager.SharedDataManager.allDataDictionary.KeySafeAdd(ctd.UniqueKey, ctd);
                            break;
                        case "OutputTimelessData":
                            OutputTimelessData otd = new OutputTimelessData();
                            otd.ReadXml(reader);
                            MasterDataManager.SharedDataManager.allDataDictionary.KeySafeAdd(otd.UniqueKey, otd);
                            break;
                        case "LibraryManager":
                            libraryManager.ReadXml(reader);
                            break;
                        case "CurrentSensors":
                            evoSensorDictionary = currentEvolutionSensors;
                            break;
                        case "TemporarySensors":
                            evoSensorDictionary = temporarySensors;
                            break;
                        case "EvolutionSensorDictionary":
                            evoSensorDictionary.ReadXml(reader);
                            break;
                        case "AuxiliaryMidiTracks":
                            break;
                        case "MasterMidiTrack":
                            MasterMidiTrack src = new MasterMidiTrack();
                            src.ReadXml(reader);
                            // Keyed by the track's own MidiSource, the same key that
                            // addMidiTrackData uses.
                            auxiliaryMidiTracks.Add(src.MidiSource, src);
                            break;
                        default:
                            Console.WriteLine("Reached ignored name: " + reader.Name);
                            break;
                    }
                }
                // Stops at the closing tag so that LoadManagerDialogue's outer loop moves on to
                // the next sibling manager element.
                if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "MasterDataManager")
                {
                    break;
                }
            }
            //Loaded all, now do checks.
            foreach (iTimelessData td in MasterDataManager.SharedDataManager.allDataDictionary.Values)
            {
                if (td is OutputTimelessData)
                    outputDataDictionary.Add(td.UniqueKey, td);
                else if (td is MidiTimelessData)
                    (td as MidiTimelessData).setEventList();
            }
            BaseTrackCount = auxiliaryMidiTracks.Count;
            // Drops the old playback base track before switchMasterTrack sets the new one.
            MasterPlaybackManager.SharedPlaybackManager.removeBaseTrack();
            // If the file held no auxiliary tracks, First() throws InvalidOperationException,
            // which reaches LoadManagerDialogue's catch.
            if (masterMidi == "") //If loaded, but has no master midi track, just assume their first (for debug purposes and minor issues)
                switchMasterTrack(auxiliaryMidiTracks.First().Key);
            else
                switchMasterTrack(masterMidi);
        }
        /// <summary>
        /// Builds one sequence from the master track's own tracks plus the library events held by
        /// playback, using the master sequence's format and division. Tempo intervals are passed
        /// only while a base track is set.
        /// </summary>
        public MidiSequence SaveFullMidiToSequence(int format, int division)
        {
            MasterPlaybackManager mpm = MasterPlaybackManager.SharedPlaybackManager;
            MidiSequence masterMidiSequence = SharedDataManager.MasterMidiTrack.MidiSequence;
            return MasterPlaybackManager.SequenceFromLoadedTracks(masterMidiSequence.GetTracks().ToList(),
                    masterMidiSequence.Format, masterMidiSequence.Division, mpm.LibrariesAndEvents,
                mpm.BaseTrack, mpm.BaseTrack == null ? null : SharedDataManager.MasterMidiTrack.DecomposedMidi.AbsMidiTempoIntervals);
        }
        /// <summary>
        /// Passes null instead of the master's tracks, so the sequence holds only the library
        /// events, written with the caller's format and division.
        /// </summary>
        public MidiSequence SaveIsolatedMidiToSequence(int format, int division)
        {
            MasterPlaybackManager mpm = MasterPlaybackManager.SharedPlaybackManager;
            return MasterPlaybackManager.SequenceFromLoadedTracks(null,
                    format, division, mpm.LibrariesAndEvents,
               mpm.BaseTrack, mpm.BaseTrack == null ? null : SharedDataManager.MasterMidiTrack.DecomposedMidi.AbsMidiTempoIntervals);
        }
        private MasterSettingsManager msm { get { return MasterSettingsManager.SharedSettingsManager; } }
        private MasterEvolutionManager mem { get { return MasterEvolutionManager.SharedEvolutionManager; } }
        #endregion




        /// <summary>
        /// Saves data manager, evolution manager, and output manager.
        /// </summary>
        public static void SaveAllManagers(string saveName = null)
        {
            // Writes a MasterManagers root that holds the output, data, evolution and settings
            // managers, in that order. Settings comes after evolution, so on load
            // bindEvolutionSettings runs after the evolution manager is read. Any exception is
            // shown in a message box and not rethrown.
            try
            {
                XmlWriterSettings xws = new XmlWriterSettings();
                xws.Indent = true; xws.IndentChars = "\t";

                string name = "";
                if (saveName == null)
                {
                    // With no name given, the user is offered the next numbered default name.
                    name = "EvoSave_" + (saveFiles++);
                    name = GetSaveDialogue("xml", name, @"C:\Program Files (x86)\MaestroGenesis\Sample MIDIs");
                }
                else
                {
                    name = saveName;
                }
                // The dialog returns null on cancel, and then nothing is written.
                if (name != null)
                {
                    // The check uses Contains and not an ending match. "a" becomes "a.xml", while
                    // "a.xml.bak" stays as it is.
                    if (!name.Contains(".xml")) name += ".xml";
                    using (XmlWriter xmlWriter = XmlWriter.Create(name, xws))
                    {
                        xmlWriter.WriteStartDocument();
                        xmlWriter.WriteStartElement("MasterManagers");
                        MasterOutputManager.SharedOutputManager.WriteXml(xmlWriter);
                        MaestroManager.SharedDataManager.WriteXml(xmlWriter);
                        MasterEvolutionManager.SharedEvolutionManager.WriteXml(xmlWriter);
                        MasterSettingsManager.SharedSettingsManager.WriteXml(xmlWriter);
                        xmlWriter.WriteEndElement();
                        xmlWriter.WriteEndDocument();
                    }
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(String.Format("Error saving file, exception encountered: {0} \n", e.Message)
                + " Trace: " + e.StackTrace);
            }
        }

        /// <summary>
        /// Returns true only when a file was chosen and read without an exception. It returns false
        /// on cancel or on error. freezeUI is passed to IgnoreMouseForTime whether or not a file
        /// was chosen.
        /// </summary>
        public static bool LoadManagerDialogue(UIElement freezeUI = null)
        {
            string filePath = GetFileDialogue("XML Files (*.xml)|*.xml; ", "");
            if (freezeUI != null) VisualHelpers.IgnoreMouseForTime(freezeUI);
            if (filePath != null)
            {
                try
                {
                    using (XmlReader xmlReader = XmlReader.Create(filePath))
                    {
                        // Playback is stopped before ReadXml clears and replaces the data it
                        // plays.
                        MasterPlaybackManager.SharedPlaybackManager.stopAllSounds(); //can't have sounds running on things I'm about to destroy references to!
                        // Reads the whole document, letting each manager's ReadXml take its own
                        // element. Unknown elements are skipped.
                        while (xmlReader.Read())
                        {
                            if (xmlReader.IsStartElement())
                            {
                                Console.WriteLine(xmlReader.Name);
                                switch (xmlReader.Name)
                                {
                                    case "MasterDataManager":
                                        MaestroManager.SharedDataManager.ReadXml(xmlReader);
                                        break;
                                    case "MasterOutputManager":
                                        MasterOutputManager.SharedOutputManager.ReadXml(xmlReader);
                                        break;
                                    case "MasterEvolutionManager":
                                        MasterEvolutionManager.SharedEvolutionManager.ReadXml(xmlReader);
                                        break;
                                    case "MasterSettingsManager":
                                        MasterSettingsManager.SharedSettingsManager.ReadXml(xmlReader);
                                        MasterEvolutionManager.SharedEvolutionManager.bindEvolutionSettings();
                                        break;
                                    default:
                                        break;
                                }
                            }
                        }
                    }
                    return true;
                }
                catch (Exception e)
                {
                    MessageBox.Show("Error loading file! Reason: " + e.ToString());
                    return false;
                }
            }
            return false;
        }

        /// <summary>
        /// "midi" and "xml", in any case, are shorthand for full filter strings, and "midi" also
        /// switches the default extension to .mid. Any other value is used as the filter string
        /// with a .xml default. Returns null on cancel.
        /// </summary>
        public static string GetSaveDialogue(string filter = "XML Files (*.xml)|*.xml|All Files (*.*)|*.*", string defFileName = "SaveFile",
             string initDirectory = @"C:\Program Files (x86)\MaestroGenesis\Sample MIDIs")
        {
            string ext = ".xml";
            if (filter.ToLower() == "midi")
            {
                filter = "MIDI Files (*.mid)|*.mid; "; ext = ".mid";
            }
            else if (filter.ToLower() == "xml")
            {
                filter = "XML Files (*.xml)|*.xml|All Files (*.*)|*.*";
            }
            Microsoft.Win32.SaveFileDialog dlg = new Microsoft.Win32.SaveFileDialog();
            dlg.AddExtension = true;
            dlg.DefaultExt = ext; // Default file extension
            dlg.Filter = filter;
            dlg.FileName = defFileName;
            Nullable<bool> result = dlg.ShowDialog();
            if (result == true)
            {
                // Set filename 
                string filename = dlg.FileName; return filename;
            }
            return null;
        }

        /// <summary>
        /// If showing the dialog throws, it tries once more with an empty initial directory; an
        /// exception from that second try propagates. Returns null on cancel.
        /// </summary>
        public static string GetFileDialogue(string filter = "MIDI Files (*.mid)|*.mid; ", string initialDirectory = @"C:\Program Files (x86)\MaestroGenesis\Sample MIDIs")
        {
            Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();
            dlg.InitialDirectory = initialDirectory;
            dlg.Multiselect = false;
            dlg.Filter = filter;
            dlg.FilterIndex = 1;
            dlg.CheckFileExists = true;
            try
            {
                Nullable<bool> result = dlg.ShowDialog();
                if (result == true)
                {
                    // Set filename 
                    string filename = dlg.FileName; return filename;
                }
            }
            catch (Exception)
            {
                dlg.InitialDirectory = "";
                Nullable<bool> result = dlg.ShowDialog();
                if (result == true)
                {
                    // Set filename 
                    string filename = dlg.FileName; return filename;
                }
            }
            return null;
        }

        #region Evolution Input Sensors

        /// <summary>
        /// With a libraryKey, the sensor gets a registered clone of that library, so edits do not
        /// reach the original. Otherwise a new library spanning start to end is created, since a
        /// null name never matches an existing one. The result becomes the temporary sensor for
        /// singleEvolution.
        /// </summary>
        public void createSensorList(int singleEvolution, int libraryKey = -1, double start = -1, double end = -1)
        {
            LibraryObject libraryCollection;
            if (libraryKey != -1)
            {
                libraryCollection = getLibraryCollection(libraryKey).Clone();
                libraryManager.AddLibraryObject(libraryCollection);
            }
            else
            {
                int libKey = getOrCreateLibraryCollection(null, start, end);
                libraryCollection = getLibraryCollection(libKey);
            }
            temporarySensors.Add(singleEvolution, libraryCollection);
        }
        /// <summary>
        /// Return's the sensor that is paired, and clones the temporary one so it can start a new batch of evolutions
        /// </summary>
        /// <returns>Current input sensor</returns>
        public LibraryObject startEvolution(int seKey)
        {
            // The temporary entry for seKey must already exist. The current entry is added or
            // overwritten with that same object.
            LibraryObject sensor = temporarySensors[seKey];
            if (!currentEvolutionSensors.ContainsKey(seKey))
                currentEvolutionSensors.Add(seKey, sensor);
            else
                currentEvolutionSensors[seKey] = sensor;

            // The registered clone becomes the new editable set, so later edits leave the sensor
            // just handed out unchanged.
            temporarySensors[seKey] = sensor.Clone(); //Similar things will get changed, so just clone instead
            libraryManager.AddLibraryObject(temporarySensors[seKey]);
            return sensor;
        }
        public LibraryObject temporaryEvolutionSensors(int seKey)
        {
            return temporarySensors[seKey];
        }

        public LibraryObject sensorsForEvolution(int semKey)
        {
            return currentEvolutionSensors[semKey];
        }
        private void sensorListModifiedHandler(object sender, NotifyCollectionChangedEventArgs e)
        {
            int id = (sender as iKeyObject).UniqueKey;
            if (currentEvolutionSensors.ContainsKey(id) && currentEvolutionSensors[id] == (LibraryObject)sender)
                throw new Exception("Modifying current evolution inputs directly, which is a faux pas");
        }
        #endregion

        #region MidiTrackData
        /// <summary>
        /// Returns a new list of full source paths, so callers may change the dictionary while
        /// iterating it.
        /// </summary>
        public List<string> SourceFileList { get { return auxiliaryMidiTracks.Keys.ToList(); } }

        /// <summary>
        /// Returns true if it could find the source file, and remove it. False if not (or it was never added).
        /// </summary>
        /// <param name="sourceFile"></param>
        /// <returns></returns>
        public bool removeMidiTrackData(string sourceFile)
        {
            // getMidiTrackData loads the file when it is not yet known, so an unknown path is
            // loaded before it is removed.
            MasterMidiTrack trackToDelete = getMidiTrackData(sourceFile);
            MasterEvolutionManager mem = MasterEvolutionManager.SharedEvolutionManager;

            // Copied into an IntList once and reused to strip the same keys from every sensor,
            // library and display.
            var keysToRemove = new IntList(trackToDelete.DecomposedMidi.AllTimelessDataKeys); //put in a intarray
            // Strips the keys from the current sensors of every sub-evolution of every
            // multi-evolution, so running evolutions drop data that is about to disappear.
            foreach (int m in mem.AllMultiEvolutionKeys) //replace resources that were previously used
            {
                foreach (int sm in mem[m].allKeys())
                {
                    LibraryObject libraryCollection = sensorsForEvolution(sm);
                    libraryCollection.Remove(keysToRemove);
                }
            }
            foreach (int i in trackToDelete.DecomposedMidi.AllTimelessDataKeys) //delete references in data Dictionary
            {
                MasterDataManager.SharedDataManager.allDataDictionary.Remove(i);
            }
            foreach (LibraryObject ld in libraryManager.Values) //remove from all libraries the now deleted keys
            {
                ld.Remove(keysToRemove);
            }
            foreach (LibraryObject ld in temporarySensors.Values)
            {
                ld.Remove(keysToRemove);
            }


            // The dictionary is keyed by full path, so a short name is first resolved to its key.
            auxiliaryMidiTracks.Remove(FullSourceFromShortened(sourceFile));
            // No new master is chosen here. The next addMidiTrackData sees the null master and
            // makes its file the master.
            if (masterMidiTrack == trackToDelete) { masterMidiTrack = null; masterMidiTrackSource = null; }
            BaseTrackCount = auxiliaryMidiTracks.Count;
            // Playback drops its base track and previously loaded data, because both may refer to
            // the removed keys.
            MasterPlaybackManager.SharedPlaybackManager.removeBaseTrack();
            MasterPlaybackManager.SharedPlaybackManager.clearPreviousLoaded();
            boundDisplays.ForEach(dis => dis.removeData(keysToRemove));
            return true;
        }

        /// <summary>
        /// Returns true if it could find the source file, and add it. False if not (the file could not be loaded).
        /// </summary>
        /// <param name="sourceFile"></param>
        /// <returns></returns>
        public bool addMidiTrackData(string sourceFile)
        {
            try
            {
                if (masterMidiTrack == null)
                {
                    auxiliaryMidiTracks.Add(sourceFile,new MasterMidiTrack(sourceFile));//first element is pulled constantly for basetrack information
                    switchMasterTrack(sourceFile);
                }
                else
                {
                    if (!isInsideAuxiliaryMidi(sourceFile))
                        auxiliaryMidiTracks.Add(sourceFile, new MasterMidiTrack(sourceFile));//first element is pulled constantly for basetrack information
                }
                BaseTrackCount = auxiliaryMidiTracks.Count;
                return true;
            }
            catch (Exception e)
            {
                MessageBox.Show("Error caught loading basetrack. If it's open in another program please close the program and try again! E: " + e.Message);
                return false;
            }
        }
        private void clearMidiTrackData()
        {
            auxiliaryMidiTracks.Clear();
            BaseTrackCount = auxiliaryMidiTracks.Count;
            masterMidiTrack = null; masterMidiTrackSource = null;
            MasterPlaybackManager.SharedPlaybackManager.removeBaseTrack();
        }

        /// <summary>
        /// Loads the file if unknown, then makes it the master. It tells the settings manager, with
        /// all multi-evolution keys, and gives every current and temporary sensor library the new
        /// tempo intervals. Finally it sets the master's full library object as the playback base
        /// track.
        /// </summary>
        public void switchMasterTrack(string sourceFile)
        {
            if (!isInsideAuxiliaryMidi(sourceFile))
                addMidiTrackData(sourceFile);
            Console.WriteLine("More needs to be done when switching master tracks!");

            masterMidiTrack = auxiliaryData(sourceFile);
            // Stores the track's full MidiSource, not the argument, which may be a short name.
            masterMidiTrackSource = masterMidiTrack.MidiSource;
            msm.masterTrackChanged(masterMidiTrack, mem.AllMultiEvolutionKeys);
            foreach (LibraryObject lo in currentEvolutionSensors.Values)
            {
                lo.switchMasterTrack(sourceFile, masterMidiTrack.DecomposedMidi.AbsMidiTempoIntervals);
            }
            foreach (LibraryObject lo in temporarySensors.Values)
            {
                lo.switchMasterTrack(sourceFile, masterMidiTrack.DecomposedMidi.AbsMidiTempoIntervals);
            }

            //reset time since the last loaded playback stuff
            MasterPlaybackManager.SharedPlaybackManager.setBaseTrack(masterMidiTrack.MidiSource, getMidiTrackData(masterMidiTrack.MidiSource)
                .DecomposedMidi.FullMidiLibraryObject);
        }

        public MasterMidiTrack MasterMidiTrack { get { return masterMidiTrack; } }
        /// <summary>
        /// Loads an unknown file first. If that load fails, addMidiTrackData returns false and the
        /// lookup below then throws.
        /// </summary>
        public MasterMidiTrack getMidiTrackData(string sourceFile)
        {
            if (!isInsideAuxiliaryMidi(sourceFile))
                addMidiTrackData(sourceFile);
            return auxiliaryData(sourceFile);

        }
        /// <summary>
        /// Any name containing ".mid" is returned unchanged, even if no track has it. Other names
        /// are compared with midiNameFromSource of each key, and First throws
        /// InvalidOperationException when none match.
        /// </summary>
        public string FullSourceFromShortened(string shortened)
        {
            if (shortened.Contains(".mid"))
                return shortened;
            else
                return auxiliaryMidiTracks.First(x =>
                        MidiToXML.midiNameFromSource(x.Key) == shortened).Key;
        }
        /// <summary>
        /// Applies the same short-name rule as FullSourceFromShortened, but returns false instead
        /// of throwing.
        /// </summary>
        public bool isInsideAuxiliaryMidi(string sourceFile)
        {
            if (sourceFile.Contains(".mid"))
                return auxiliaryMidiTracks.ContainsKey(sourceFile);
            else
                return auxiliaryMidiTracks.Any(x =>
                        MidiToXML.midiNameFromSource(x.Key) == sourceFile);
        }
        /// <summary>
        /// A ".mid" name that is not present throws KeyNotFoundException from the indexer.
        /// </summary>
        private MasterMidiTrack auxiliaryData(string sourceFile)//does not do error checking, it's assumed you've read the source file list first
        {
            //May move to clearing all evolution under some circumstances and reloading base track in future, so no bind changing calls
            if (sourceFile.Contains(".mid"))
                return auxiliaryMidiTracks[sourceFile];
            else
                return auxiliaryMidiTracks.First(x =>
                        MidiToXML.midiNameFromSource(x.Key) == sourceFile).Value;
        }


        public void ClearAudioTracks()
        {
            // Copies the keys first, because removeMidiTrackData removes from the dictionary being
            // enumerated.
            var baseTrackSourceFiles = auxiliaryMidiTracks.Keys.ToList();
            baseTrackSourceFiles.ForEach(new Action<string>(
                (string baseTrack) => removeMidiTrackData(baseTrack)));
        }



        #endregion
        #region OutputData
        /// <summary>
        /// The shared dictionary assigns the key, and the output index reuses it, so both lookups
        /// agree.
        /// </summary>
        public int addOutputData(iTimelessData otd)
        {
            int key = MasterDataManager.SharedDataManager.allDataDictionary.Add(otd);
            outputDataDictionary.Add(key, otd);
            return key;
        }
        public iTimelessData getOutputData(int uKey)
        {
            return outputDataDictionary[uKey];
        }
        #endregion
        #region BoundDisplays
        //IBaseTrack has a count that the displays bind to, and 
        //BaseTracks allow you to choose new MIDI source files
        List<iPairingDisplay> boundDisplays = new List<iPairingDisplay>();

        /// <summary>
        /// Displays registered here receive removeData with the deleted keys whenever a track is
        /// removed.
        /// </summary>
        public void registerDisplayBound(iPairingDisplay pairedDisplay)
        {
            boundDisplays.Add(pairedDisplay);
        }
        #endregion

        #region Data Setting

        /// <summary>
        /// A named library that already exists is reused. A null or unknown name creates a new one,
        /// with start and end passed on, -1 included. The lookup relies on libraryManager returning
        /// null for a missing name.
        /// </summary>
        public int getOrCreateLibraryCollection(string libraryName = null, double start = -1, double end = -1)
        {
            if (libraryName != null && libraryManager[libraryName] != null) return libraryManager[libraryName].UniqueKey;
            else return libraryManager.CreateLibrary(libraryName, start, end);
        }

        /// <summary>
        /// Timer callback registered by the constructor. Each tick passes the song time and total
        /// ticks to every paired library object.
        /// </summary>
        public void setSongTime(double timeInSong, double totalTicks)
        {
            MaestroManager.SharedDataManager.CurrentPairedLibraryObjects.ForEach(x => x.tickClock(timeInSong, totalTicks));
        }
        /// <summary>
        /// Creates the named library if needed and makes sure the track is loaded; addMidiTrackData
        /// ignores a known path. It inserts the keys for midiList over 0 to SongLength, aligns the
        /// library to that track's tempo intervals, and returns the library's key.
        /// </summary>
        public int addMidiTracksToLibraryCollection(string libraryName, string sourceFile, List<MidiInfo> midiList)
        {
            if (libraryManager[libraryName] == null) libraryManager.CreateLibrary(libraryName);

            addMidiTrackData(sourceFile); //need to be there
            MasterMidiTrack masterMidiTrack = auxiliaryData(sourceFile);
            var libraryCollection = masterMidiTrack.allMidiKeyCollection(midiList);
            libraryManager[libraryName].InsertData(libraryCollection, 0, masterMidiTrack.SongLength);

            libraryManager[libraryName].switchMasterTrack(masterMidiTrack.MidiSource, masterMidiTrack.DecomposedMidi.AbsMidiTempoIntervals);
            return libraryManager[libraryName].UniqueKey;
        }

        public LibraryObject getLibraryCollection(string libraryName)
        {
            return libraryManager[libraryName];
        }
        public LibraryObject getLibraryCollection(int lKey)
        {
            return libraryManager[lKey];
        }


        public int LibraryCount { get { return libraryManager.Count; } }
        public int createBiasSensor(GenotypeNetworkType gnType)
        {
            // No duplicate check: each call adds a new bias conductor and returns its new key.
            return MasterDataManager.SharedDataManager.allDataDictionary.Add(ConductorTimelessData.BiasConductor(gnType));
        }
        public int createCustomConductor(GenotypeNetworkType gnType, string function, NEAT.Enums.InputDefinitionType applyType)
        {
            return MasterDataManager.SharedDataManager.allDataDictionary.Add(new ConductorTimelessData(gnType, function, applyType));
        }
        /// <summary>
        /// Reuses an entry only if its exact type is MidiTimelessData, its network type is Pitch,
        /// its source file matches, and its channel info is equal by ==. A new entry stores a clone
        /// of mInfo, so later changes by the caller do not alter it.
        /// </summary>
        public int createPitchMidiData(string sourceFile, MidiInfo mInfo, EventIntervalList events)
        {
            //If a matching ProtoPitch exists, return uKey of that ProtoPitch;
            if (MasterDataManager.SharedDataManager.allDataDictionary.Any(x => x.Value.GetType() == typeof(MidiTimelessData)
                       && x.Value.NetworkType == GenotypeNetworkType.Pitch
                        && ((MidiTimelessData)x.Value).SourceFile == sourceFile
                        && ((MidiTimelessData)x.Value).ChannelInformation == mInfo))
            {
                return MasterDataManager.SharedDataManager.allDataDictionary.First(x => x.Value.GetType() == typeof(MidiTimelessData)
                       && x.Value.NetworkType == GenotypeNetworkType.Pitch
                        && ((MidiTimelessData)x.Value).SourceFile == sourceFile
                        && ((MidiTimelessData)x.Value).ChannelInformation == mInfo).Key;
            }
            return MasterDataManager.SharedDataManager.allDataDictionary.Add(new MidiTimelessData(sourceFile, GenotypeNetworkType.Pitch, mInfo.Clone(), events));
        }

        /// <summary>
        /// Same reuse rule as createPitchMidiData, but matching the Rhythm network type.
        /// </summary>
        public int createRhythmMidiData(string sourceFile, MidiInfo mInfo, EventIntervalList events)
        {
            //If a matching rhythm data exists, return uKey of that data;
            if (MasterDataManager.SharedDataManager.allDataDictionary.Any(x => x.Value.GetType() == typeof(MidiTimelessData)
                       && x.Value.NetworkType == GenotypeNetworkType.Rhythm
                        && ((MidiTimelessData)x.Value).SourceFile == sourceFile
                        && ((MidiTimelessData)x.Value).ChannelInformation == mInfo))
            {
                return MasterDataManager.SharedDataManager.allDataDictionary.First(x => x.Value.GetType() == typeof(MidiTimelessData)
                       && x.Value.NetworkType == GenotypeNetworkType.Rhythm
                        && ((MidiTimelessData)x.Value).SourceFile == sourceFile
                        && ((MidiTimelessData)x.Value).ChannelInformation == mInfo).Key;
            }
            return MasterDataManager.SharedDataManager.allDataDictionary.Add(new MidiTimelessData(sourceFile, GenotypeNetworkType.Rhythm, mInfo.Clone(), events));
        }


        #endregion
        #region DataPairing
        /// <summary>
        /// May hold one object more than once. libraryDepaired removes a single occurrence, and
        /// setSongTime ticks each entry.
        /// </summary>
        List<LibraryObject> libraryObjectsPaired = new List<LibraryObject>();

        public void libraryPaired(LibraryObject libraryObject)
        {
            libraryObjectsPaired.Add(libraryObject);
        }
        public void libraryDepaired(LibraryObject libraryObject)
        {
            libraryObjectsPaired.Remove(libraryObject);
        }

        public List<LibraryObject> CurrentPairedLibraryObjects
        {
            // Returns the live list, not a copy, so callers see later pairings.
            get { return libraryObjectsPaired; }
        }
        #endregion
    }
}
