/*
 * Holds the settings and lookup tables for music generation. Nearly all of them are static, so
 * every caller in the process shares one copy, and none of them has locking. The static
 * constructor runs once, before any static member is first used, and fills ValidInstruments
 * through the two addValidInstrument overloads: 128 pitch-type entries tagged with a General MIDI
 * program number from 0 to 127, and 48 Percussion entries tagged with a note name. NoteRanges and
 * InstrumentToFontText are keyed by the same pitch-type names and give a [low, high] note pair and
 * a one-character string with a short label. InstrumentNames is copied from NoteRanges' keys, and
 * ProgramIndexFromInstrument reads a program number back by exact name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MidiLibrary.MusicalInfo;
using NEAT.Enums;

namespace MaestroLibrary.MidiImport
{
	/// <summary>
	/// An instance carries only the private note-range pairs below; everything else is static, so
	/// creating several instances still leaves one shared set of settings and tables.
	/// </summary>
	public class GeneratorConfiguration
	{
		/// <summary>
		/// Defaults to 0.6. It is a plain static field, not const or readonly, so an assignment
		/// anywhere changes the value for every reader in the process, with no synchronization
		/// between threads.
		/// </summary>
		public static double VOLUME_PLAY_THRESHOLD = 0.6;
		/// <summary>
		/// Defaults to 0.75, which is higher than VOLUME_PLAY_THRESHOLD's 0.6. Like that field, it
		/// is shared and mutable rather than a constant, so code that caches it will not see later
		/// assignments.
		/// </summary>
		public static double NEWNOTE_THRESHOLD = 0.75;
		
		/// <summary>
		/// Each pair is [low, high] in MIDI note numbers and spans 24 semitones, two octaves: 60 −
		/// 36 = 24. The field names put 60 at C4. NoteRanges uses the same two-element layout, and
		/// its values reuse several of these exact pairs, such as 48 to 72 and 84 to 108.
		/// </summary>
		private int[] noteRangeC2ToC4 = new int[] {36, 60};
		private int[] noteRangeC3ToC5 = new int[] { 48, 72};
		private int[] noteRangeC4ToC6 = new int[] { 60, 84 };
		private int[] noteRangeC5ToC7 = new int[] { 72, 96 };
		private int[] noteRangeC6toC8 = new int[] { 84, 108 };
		private int[] noteRangeC7ToC9 = new int[] { 96, 120 };
		private int[] noteRangeC8ToC10 = new int[] { 108, 132 };

		/// <summary>
		/// Backing store for FolderName. It has no initializer and the static constructor never
		/// sets it, so it stays null until something assigns the property.
		/// </summary>
		private static string _folderName;
		
		/// <summary>
		/// Pass-through property with no validation: null, an empty string or a path that does not
		/// exist is stored as given and then seen by every caller.
		/// </summary>
		public static string FolderName
		{
			// Returns the shared field directly, so two readers on different threads can see
			// different values if a write lands between their reads.
			get { return _folderName; }
			set { _folderName = value; }
		}

		/// <summary>
		/// Unsigned, so a negative count cannot be stored, but zero still can. The default is 4
		/// measures.
		/// </summary>
		public static uint numberOfMeasures = 4;
		/// <summary>
		/// Defaults to 4 beats per measure. With numberOfMeasures at 4, that is 4 × 4 = 16 beats
		/// across all measures.
		/// </summary>
		public static uint beatsPerMeasure = 4;
		/// <summary>
		/// Read as a tempo, the default of 100 per minute gives 60 / 100 = 0.6 seconds per beat. As
		/// a uint it cannot go negative, but it can be zero.
		/// </summary>
		public static uint beatsPerMinute = 100;
		/// <summary>
		/// Taken with the other defaults, 4 ticks per beat makes 4 × 4 × 4 = 64 ticks over the
		/// measures, and at 0.6 s per beat one tick is 0.6 / 4 = 0.15 s.
		/// </summary>
		public static uint ticksPerBeat = 4;
		/// <summary>
		/// No initializer and not set by the static constructor, so it is null until assigned. Code
		/// that reads it must allow for null.
		/// </summary>
		public static string keyConstraint;
		
		/// <summary>
		/// Starts false and is a bare public field, so any caller can switch it for the whole
		/// process.
		/// </summary>
		public static bool  forceUserTempo = false;
		
		/// <summary>
		/// Signed int defaulting to 20. Nothing in this class keeps it positive, so zero or a
		/// negative value can be stored.
		/// </summary>
		public static int maxNodeDepth = 20;
		
		/// <summary>
		/// Each hold flag starts false and is a separate field, so setting one leaves the other
		/// unchanged.
		/// </summary>
		public static bool HoldPitchEvolution = false;
		public static bool HoldRhythmEvolution = false;

		/// <summary>
		/// Starts false and, like the other flags, is a plain shared field with no setter logic.
		/// </summary>
		public static bool AllowRecurrence = false;


		/// <summary>
		/// Both lists start empty, and the static constructor fills only ValidInstruments, so any
		/// contents come from outside this class. They are static List instances, shared by all
		/// callers and not safe for concurrent writes.
		/// </summary>
		public static List<InstrumentDefinition> pitchInstruments = new List<InstrumentDefinition>();
		public static List<InstrumentDefinition> rhythmInstruments = new List<InstrumentDefinition>();

		/// <summary>
		/// Static field initializers run before the static constructor body, which is why this
		/// dictionary already exists when addValidInstrument writes into it. It uses the default
		/// string comparer, so keys match exactly and case-sensitively, trailing spaces included.
		/// </summary>
		public static Dictionary<string, InstrumentDefinition> ValidInstruments = new Dictionary<string, InstrumentDefinition>();

		/// <summary>
		/// Maps each pitch-type name to a two-element [low, high] MIDI note array. For example,
		/// Glockenspiel gets 84 to 108, Cello 36 to 60 and Flute 60 to 84, while most entries get
		/// 48 to 72. The collection initializer calls Add, so a repeated key would throw during
		/// type initialization and leave the class failing on every later access. Two keys end in a
		/// space, matching their registrations. Percussion names have no entry, so the indexer
		/// throws KeyNotFoundException for them. The arrays are shared objects, so writing an
		/// element changes that range for every reader.
		/// </summary>
		public static Dictionary<string, int[]> NoteRanges = new Dictionary<string, int[]>
		{
			{ "Piano: Acoustic Grand Piano", new int[] {48, 72 }}, 
			{ "Piano: Bright Acoustic Piano ", new int[] { 48, 72 }}, 
			{ "Piano: Electric Grand Piano", new int[] { 48, 72 }}, 
			{ "Piano: Honky-tonk Piano", new int[] { 48, 72 }}, 
			{ "Piano: Electric Piano 1", new int[] { 48, 72 }}, 
			{ "Piano: Electric Piano 2", new int[] { 48, 72 }}, 
			{ "Piano: Harpsichord", new int[] { 48, 72 }}, 
			{ "Piano: Clavi", new int[] { 48, 72 }}, 
			{ "Chromatic Percussion: Celesta", new int[] { 48, 72 }}, 
			{ "Chromatic Percussion: Glockenspiel", new int[] { 84, 108 }}, 
			{ "Chromatic Percussion: Music Box", new int[] { 84, 108 }}, 
			{ "Chromatic Percussion: Vibraphone", new int[] { 48, 72 }}, 
			{ "Chromatic Percussion: Marimba", new int[] { 36, 60 }}, 
			{ "Chromatic Percussion: Xylophone", new int[] { 84, 108 }}, 
			{ "Chromatic Percussion: Tubular Bells", new int[] { 108, 132 }}, 
			{ "Chromatic Percussion: Dulcimer", new int[] { 48, 72 }}, 
			{ "Organ: Drawbar Organ", new int[] { 48, 72 }}, 
			{ "Organ: Percussive Organ", new int[] { 48, 72 }}, 
			{ "Organ: Rock Organ", new int[] { 48, 72 }}, 
			{ "Organ: Church Organ", new int[] { 48, 72 }}, 
			{ "Organ: Reed Organ", new int[] { 48, 72 }}, 
			{ "Organ: Accordion", new int[] { 48, 72 }}, 
			{ "Organ: Harmonica", new int[] { 48, 72 }}, 
			{ "Organ: Tango Accordion", new int[] { 48, 72 }}, 
			{ "Guitar: Acoustic Guitar (nylon)", new int[] { 48, 72 }}, 
			{ "Guitar: Acoustic Guitar (steel)", new int[] { 48, 72 }}, 
			{ "Guitar: Electric Guitar (jazz)", new int[] { 48, 72 }}, 
			{ "Guitar: Electric Guitar (clean)", new int[] { 48, 72 }}, 
			{ "Guitar: Electric Guitar (muted)", new int[] { 48, 72 }}, 
			{ "Guitar: Overdriven Guitar", new int[] { 48, 72 }}, 
			{ "Guitar: Distortion Guitar", new int[] { 48, 72 }}, 
			{ "Guitar: Guitar Harmonics", new int[] { 48, 72 }}, 
			{ "Bass: Acoustic Bass ", new int[] { 48, 72 }}, 
			{ "Bass: Electric Bass (finger)", new int[] { 48, 72 }}, 
			{ "Bass: Electric Bass (pick)", new int[] { 48, 72 }}, 
			{ "Bass: Fretless Bass", new int[] { 48, 72 }}, 
			{ "Bass: Slap Bass 1", new int[] { 48, 72 }}, 
			{ "Bass: Slap Bass 2", new int[] { 48, 72 }}, 
			{ "Bass: Synth Bass 1", new int[] { 48, 72 }}, 
			{ "Bass: Synth Bass 2", new int[] { 48, 72 }}, 
			{ "Strings: Violin", new int[] { 48, 72 }}, 
			{ "Strings: Viola", new int[] { 48, 72 }}, 
			{ "Strings: Cello", new int[] { 36, 60 }}, 
			{ "Strings: Contrabass", new int[] { 36, 60 }}, 
			{ "Strings: Tremolo Strings", new int[] { 36, 60 }}, 
			{ "Strings: Pizzicato Strings", new int[] { 36, 60 }}, 
			{ "Strings: Orchestral Harp", new int[] { 36, 60 }}, 
			{ "Strings: Timpani", new int[] { 36, 60 }}, 
			{ "Ensemble: String Ensemble 1", new int[] { 48, 72 }}, 
			{ "Ensemble: String Ensemble 2", new int[] { 48, 72 }}, 
			{ "Ensemble: SynthStrings 1", new int[] { 48, 72 }}, 
			{ "Ensemble: SynthStrings 2", new int[] { 48, 72 }}, 
			{ "Ensemble: Choir Aahs", new int[] { 48, 72 }}, 
			{ "Ensemble: Voice Oohs", new int[] { 48, 72 }}, 
			{ "Ensemble: Synth Voice", new int[] { 48, 72 }}, 
			{ "Ensemble: Orchestra Hit", new int[] { 48, 72 }}, 
			{ "Brass: Trumpet", new int[] { 48, 72 }}, 
			{ "Brass: Trombone", new int[] { 36, 60 }}, 
			{ "Brass: Tuba", new int[] { 36, 60 }}, 
			{ "Brass: Muted Trumpet", new int[] { 48, 72 }}, 
			{ "Brass: French Horn", new int[] { 36, 60 }}, 
			{ "Brass: Brass Section", new int[] { 36, 60 }}, 
			{ "Brass: SynthBrass 1", new int[] { 36, 60 }}, 
			{ "Brass: SynthBrass 2", new int[] { 36, 60 }}, 
			{ "Reed: Soprano Sax", new int[] { 72, 96 }}, 
			{ "Reed: Alto Sax", new int[] { 48, 72 }}, 
			{ "Reed: Tenor Sax", new int[] { 36, 60 }}, 
			{ "Reed: Baritone Sax", new int[] { 36, 60 }}, 
			{ "Reed: Oboe", new int[] { 48, 72 }}, 
			{ "Reed: English Horn", new int[] { 48, 72 }}, 
			{ "Reed: Bassoon", new int[] { 36, 60 }}, 
			{ "Reed: Clarinet", new int[] { 48, 72 }}, 
			{ "Pipe: Piccolo", new int[] { 72, 96 }}, 
			{ "Pipe: Flute", new int[] { 60, 84 }}, 
			{ "Pipe: Recorder", new int[] { 48, 72 }}, 
			{ "Pipe: Pan Flute", new int[] { 48, 72 }}, 
			{ "Pipe: Blown Bottle", new int[] { 48, 72 }}, 
			{ "Pipe: Shakuhachi", new int[] { 48, 72 }}, 
			{ "Pipe: Whistle", new int[] { 48, 72 }}, 
			{ "Pipe: Ocarina", new int[] { 48, 72 }}, 
			{ "Synth Lead: Lead 1 (square)", new int[] { 48, 72 }}, 
			{ "Synth Lead: Lead 2 (sawtooth)", new int[] { 48, 72 }}, 
			{ "Synth Lead: Lead 3 (calliope)", new int[] { 48, 72 }}, 
			{ "Synth Lead: Lead 4 (chiff)", new int[] { 48, 72 }}, 
			{ "Synth Lead: Lead 5 (charang)", new int[] { 48, 72 }}, 
			{ "Synth Lead: Lead 6 (voice)", new int[] { 48, 72 }}, 
			{ "Synth Lead: Lead 7 (fifths)", new int[] { 48, 72 }}, 
			{ "Synth Lead: Lead 8 (bass + lead)", new int[] { 48, 72 }}, 
			{ "Synth Pad: Pad 1 (new age)", new int[] { 48, 72 }}, 
			{ "Synth Pad: Pad 2 (warm)", new int[] { 48, 72 }}, 
			{ "Synth Pad: Pad 3 (polysynth)", new int[] { 48, 72 }}, 
			{ "Synth Pad: Pad 4 (choir)", new int[] { 48, 72 }}, 
			{ "Synth Pad: Pad 5 (bowed)", new int[] { 48, 72 }}, 
			{ "Synth Pad: Pad 6 (metallic)", new int[] { 48, 72 }}, 
			{ "Synth Pad: Pad 7 (halo)", new int[] { 48, 72 }}, 
			{ "Synth Pad: Pad 8 (sweep)", new int[] { 48, 72 }}, 
			{ "Synth Effects: FX 1 (rain)", new int[] { 48, 72 }}, 
			{ "Synth Effects: FX 2 (soundtrack)", new int[] { 48, 72 }}, 
			{ "Synth Effects: FX 3 (crystal)", new int[] { 48, 72 }}, 
			{ "Synth Effects: FX 4 (atmosphere)", new int[] { 48, 72 }}, 
			{ "Synth Effects: FX 5 (brightness)", new int[] { 48, 72 }}, 
			{ "Synth Effects: FX 6 (goblins)", new int[] { 48, 72 }}, 
			{ "Synth Effects: FX 7 (echoes)", new int[] { 48, 72 }}, 
			{ "Synth Effects: FX 8 (sci-fi)", new int[] { 48, 72 }}, 
			{ "Ethnic: Sitar", new int[] { 48, 72 }}, 
			{ "Ethnic: Banjo", new int[] { 48, 72 }}, 
			{ "Ethnic: Shamisen", new int[] { 48, 72 }}, 
			{ "Ethnic: Koto", new int[] { 48, 72 }}, 
			{ "Ethnic: Kalimba", new int[] { 48, 72 }}, 
			{ "Ethnic: Bagpipe", new int[] { 48, 72 }}, 
			{ "Ethnic: Fiddle", new int[] { 48, 72 }}, 
			{ "Ethnic: Shanai", new int[] { 48, 72 }}, 
			{ "Percussive: Tinkle Bell", new int[] { 48, 72 }}, 
			{ "Percussive: Agogo", new int[] { 48, 72 }}, 
			{ "Percussive: Steel Drums", new int[] { 48, 72 }}, 
			{ "Percussive: Woodblock", new int[] { 48, 72 }}, 
			{ "Percussive: Taiko Drum", new int[] { 48, 72 }}, 
			{ "Percussive: Melodic Tom", new int[] { 48, 72 }}, 
			{ "Percussive: Synth Drum", new int[] { 48, 72 }}, 
			{ "Percussive: Reverse Cymbal", new int[] { 48, 72 }}, 
			{ "Sound Effects: Guitar Fret Noise", new int[] { 48, 72 }}, 
			{ "Sound Effects: Breath Noise", new int[] { 48, 72 }}, 
			{ "Sound Effects: Seashore", new int[] { 48, 72 }}, 
			{ "Sound Effects: Bird Tweet", new int[] { 48, 72 }}, 
			{ "Sound Effects: Telephone Ring", new int[] { 48, 72 }}, 
			{ "Sound Effects: Helicopter", new int[] { 48, 72 }}, 
			{ "Sound Effects: Applause", new int[] { 48, 72 }}, 
			{ "Sound Effects: Gunshot", new int[] { 48, 72 }}, 
		};

		/// <summary>
		/// Must stay declared after NoteRanges. Static initializers run in textual order, so if
		/// this line were moved above it, Keys would be read from a null field and type
		/// initialization would fail. It is a one-time copy: keys added to or removed from
		/// NoteRanges later do not appear here, and it holds no Percussion names.
		/// </summary>
		public static List<String> InstrumentNames = NoteRanges.Keys.ToList<String>();

		/// <summary>
		/// Maps each pitch-type name to a pair whose Key is a one-character string and whose Value
		/// is a short label; 'Brass: Tuba', for example, gets the label 'Tuba'. Many instruments
		/// share one Key character, as all eight Synth Pad entries do, so the character cannot be
		/// traced back to a single instrument. Labels are not unique either: 'Electric Piano'
		/// appears three times. Like NoteRanges, it is built with Add, so a duplicate key fails
		/// type initialization, and Percussion names are absent, so looking one up throws.
		/// </summary>
		public static Dictionary<string, KeyValuePair<string, string>> InstrumentToFontText = new Dictionary<string,KeyValuePair<string,string>>()
		{
			{ "Piano: Acoustic Grand Piano", new KeyValuePair<string, string>("a", "Grand Piano") },
			{ "Piano: Bright Acoustic Piano ", new KeyValuePair<string, string>("{", "Acoustic Piano") },
			{ "Piano: Electric Grand Piano", new KeyValuePair<string, string>("W", "Electric Piano") },
			{ "Piano: Honky-tonk Piano", new KeyValuePair<string, string>("D", "Honky-tonk") },
			{ "Piano: Electric Piano 1", new KeyValuePair<string, string>("Ë", "Electric Piano") },
			{ "Piano: Electric Piano 2", new KeyValuePair<string, string>("Ë", "Electric Piano") },
			{ "Piano: Harpsichord", new KeyValuePair<string, string>(",", "Harpsichord") },
			{ "Piano: Clavi", new KeyValuePair<string, string>(",", "Clavi") },
			{ "Chromatic Percussion: Celesta", new KeyValuePair<string, string>("Ë", "Celesta") },
			{ "Chromatic Percussion: Glockenspiel", new KeyValuePair<string, string>("I", "Glockenspiel") },
			{ "Chromatic Percussion: Music Box", new KeyValuePair<string, string>("ê", "Music Box") },
			{ "Chromatic Percussion: Vibraphone", new KeyValuePair<string, string>("T", "Vibraphone") },
			{ "Chromatic Percussion: Marimba", new KeyValuePair<string, string>("T", "Marimba") },
			{ "Chromatic Percussion: Xylophone", new KeyValuePair<string, string>("u", "Xylophone") },
			{ "Chromatic Percussion: Tubular Bells", new KeyValuePair<string, string>("¿", "Tubular Bells") },
			{ "Chromatic Percussion: Dulcimer", new KeyValuePair<string, string>("ä", "Dulcimer") },
			{ "Organ: Drawbar Organ", new KeyValuePair<string, string>("D", "Drawbar Organ") },
			{ "Organ: Percussive Organ", new KeyValuePair<string, string>("D", "Percussive Organ") },
			{ "Organ: Rock Organ", new KeyValuePair<string, string>("D", "Rock Organ") },
			{ "Organ: Church Organ", new KeyValuePair<string, string>("D", "Church Organ") },
			{ "Organ: Reed Organ", new KeyValuePair<string, string>("D", "Reed Organ") },
			{ "Organ: Accordion", new KeyValuePair<string, string>("Ï", "Accordion") },
			{ "Organ: Harmonica", new KeyValuePair<string, string>("y", "Harmonica") },
			{ "Organ: Tango Accordion", new KeyValuePair<string, string>("Ï", "Tango Accordion") },
			{ "Guitar: Acoustic Guitar (nylon)", new KeyValuePair<string, string>("+", "Acoustic Guitar (n)") },
			{ "Guitar: Acoustic Guitar (steel)", new KeyValuePair<string, string>("+", "Acoustic Guitar (s)") },
			{ "Guitar: Electric Guitar (jazz)", new KeyValuePair<string, string>("E", "Jazz Electric Guitar") },
			{ "Guitar: Electric Guitar (clean)", new KeyValuePair<string, string>("E", "Clean Electric Guitar") },
			{ "Guitar: Electric Guitar (muted)", new KeyValuePair<string, string>("E", "Muted Electric Guitar") },
			{ "Guitar: Overdriven Guitar", new KeyValuePair<string, string>("n", "Overdriven Guitar") },
			{ "Guitar: Distortion Guitar", new KeyValuePair<string, string>("n", "Distortion Guitar") },
			{ "Guitar: Guitar Harmonics", new KeyValuePair<string, string>("h", "Guitar Harmonics") },
			{ "Bass: Acoustic Bass ", new KeyValuePair<string, string>("Û", "Acoustic Bass") },
			{ "Bass: Electric Bass (finger)", new KeyValuePair<string, string>("Û", "Electric Bass") },
			{ "Bass: Electric Bass (pick)", new KeyValuePair<string, string>("Û", "Electric Bass (pick)") },
			{ "Bass: Fretless Bass", new KeyValuePair<string, string>("Û", "Fretless Bass") },
			{ "Bass: Slap Bass 1", new KeyValuePair<string, string>("Û", "Slap Bass") },
			{ "Bass: Slap Bass 2", new KeyValuePair<string, string>("Û", "Slap Bass 2") },
			{ "Bass: Synth Bass 1", new KeyValuePair<string, string>("Û", "Synth Bass") },
			{ "Bass: Synth Bass 2", new KeyValuePair<string, string>("Û", "Synth Bass 2") },
			{ "Strings: Violin", new KeyValuePair<string, string>("B", "Violin") },
			{ "Strings: Viola", new KeyValuePair<string, string>("B", "Viola") },
			{ "Strings: Cello", new KeyValuePair<string, string>(":", "Cello") },
			{ "Strings: Contrabass", new KeyValuePair<string, string>("O", "Contrabass") },
			{ "Strings: Tremolo Strings", new KeyValuePair<string, string>("B", "Tremolo Strings") },
			{ "Strings: Pizzicato Strings", new KeyValuePair<string, string>("B", "Pizzicato Strings") },
			{ "Strings: Orchestral Harp", new KeyValuePair<string, string>("g", "Harp") },
			{ "Strings: Timpani", new KeyValuePair<string, string>("f", "Timpani") },
			{ "Ensemble: String Ensemble 1", new KeyValuePair<string, string>("B", "String Ensemble") },
			{ "Ensemble: String Ensemble 2", new KeyValuePair<string, string>("B", "String Ensemble 2") },
			{ "Ensemble: SynthStrings 1", new KeyValuePair<string, string>("k", "SynthStrings") },
			{ "Ensemble: SynthStrings 2", new KeyValuePair<string, string>("k", "SynthStrings 2") },
			{ "Ensemble: Choir Aahs", new KeyValuePair<string, string>("0", "Choir Aahs") },
			{ "Ensemble: Voice Oohs", new KeyValuePair<string, string>("0", "Voice Oohs") },
			{ "Ensemble: Synth Voice", new KeyValuePair<string, string>("0", "Synth Voice") },
			{ "Ensemble: Orchestra Hit", new KeyValuePair<string, string>("L", "Orchestra Hit") },
			{ "Brass: Trumpet", new KeyValuePair<string, string>("b", "Trumpet") },
			{ "Brass: Trombone", new KeyValuePair<string, string>("H", "Trombone") },
			{ "Brass: Tuba", new KeyValuePair<string, string>("ô", "Tuba") },
			{ "Brass: Muted Trumpet", new KeyValuePair<string, string>("V", "Muted Trumpet") },
			{ "Brass: French Horn", new KeyValuePair<string, string>("N", "French Horn") },
			{ "Brass: Brass Section", new KeyValuePair<string, string>("L", "Brass Section") },
			{ "Brass: SynthBrass 1", new KeyValuePair<string, string>("L", "SynthBrass") },
			{ "Brass: SynthBrass 2", new KeyValuePair<string, string>("L", "SynthBrass 2") },
			{ "Reed: Soprano Sax", new KeyValuePair<string, string>("è", "Soprano Sax") },
			{ "Reed: Alto Sax", new KeyValuePair<string, string>("è", "Alto Sax") },
			{ "Reed: Tenor Sax", new KeyValuePair<string, string>("è", "Tenor Sax") },
			{ "Reed: Baritone Sax", new KeyValuePair<string, string>("è", "Baritone Sax") },
			{ "Reed: Oboe", new KeyValuePair<string, string>("Ñ", "Oboe") },
			{ "Reed: English Horn", new KeyValuePair<string, string>("Ñ", "English Horn") },
			{ "Reed: Bassoon", new KeyValuePair<string, string>("}", "Bassoon") },
			{ "Reed: Clarinet", new KeyValuePair<string, string>("Ñ", "Clarinet") },
			{ "Pipe: Piccolo", new KeyValuePair<string, string>("}", "Piccolo") },
			{ "Pipe: Flute", new KeyValuePair<string, string>("}", "Flute") },
			{ "Pipe: Recorder", new KeyValuePair<string, string>("}", "Recorder") },
			{ "Pipe: Pan Flute", new KeyValuePair<string, string>("}", "Pan Flute") },
			{ "Pipe: Blown Bottle", new KeyValuePair<string, string>("}", "Blown Bottle") },
			{ "Pipe: Shakuhachi", new KeyValuePair<string, string>("}", "Shakuhachi") },
			{ "Pipe: Whistle", new KeyValuePair<string, string>("Ä", "Whistle") },
			{ "Pipe: Ocarina", new KeyValuePair<string, string>("}", "Ocarina") },
			{ "Synth Lead: Lead 1 (square)", new KeyValuePair<string, string>("¢", "Square Lead") },
			{ "Synth Lead: Lead 2 (sawtooth)", new KeyValuePair<string, string>("¢", "Sawtooth Lead") },
			{ "Synth Lead: Lead 3 (calliope)", new KeyValuePair<string, string>("¢", "Calliope Lead") },
			{ "Synth Lead: Lead 4 (chiff)", new KeyValuePair<string, string>("¢", "Chiff Lead") },
			{ "Synth Lead: Lead 5 (charang)", new KeyValuePair<string, string>("¢", "Charang Lead") },
			{ "Synth Lead: Lead 6 (voice)", new KeyValuePair<string, string>("¢", "Voice Lead") },
			{ "Synth Lead: Lead 7 (fifths)", new KeyValuePair<string, string>("¢", "Fifths Lead") },
			{ "Synth Lead: Lead 8 (bass + lead)", new KeyValuePair<string, string>("¢", "Bass and Lead") },
			{ "Synth Pad: Pad 1 (new age)", new KeyValuePair<string, string>("5", "New Age Pad") },
			{ "Synth Pad: Pad 2 (warm)", new KeyValuePair<string, string>("5", "Warm Pad") },
			{ "Synth Pad: Pad 3 (polysynth)", new KeyValuePair<string, string>("5", "Polysynth Pad") },
			{ "Synth Pad: Pad 4 (choir)", new KeyValuePair<string, string>("5", "Choir Pad") },
			{ "Synth Pad: Pad 5 (bowed)", new KeyValuePair<string, string>("5", "Bowed Pad") },
			{ "Synth Pad: Pad 6 (metallic)", new KeyValuePair<string, string>("5", "Metallic Pad") },
			{ "Synth Pad: Pad 7 (halo)", new KeyValuePair<string, string>("5", "Halo Pad") },
			{ "Synth Pad: Pad 8 (sweep)", new KeyValuePair<string, string>("5", "Sweep Pad") },
			{ "Synth Effects: FX 1 (rain)", new KeyValuePair<string, string>("w", "Rain FX") },
			{ "Synth Effects: FX 2 (soundtrack)", new KeyValuePair<string, string>("w", "Soundtrack FX") },
			{ "Synth Effects: FX 3 (crystal)", new KeyValuePair<string, string>("w", "Crystal FX") },
			{ "Synth Effects: FX 4 (atmosphere)", new KeyValuePair<string, string>("w", "Atmosphere FX") },
			{ "Synth Effects: FX 5 (brightness)", new KeyValuePair<string, string>("w", "Brightness FX") },
			{ "Synth Effects: FX 6 (goblins)", new KeyValuePair<string, string>("w", "Goblins FX") },
			{ "Synth Effects: FX 7 (echoes)", new KeyValuePair<string, string>("w", "Echoes FX") },
			{ "Synth Effects: FX 8 (sci-fi)", new KeyValuePair<string, string>("w", "Sci-fi FX") },
			{ "Ethnic: Sitar", new KeyValuePair<string, string>("É", "Sitar") },
			{ "Ethnic: Banjo", new KeyValuePair<string, string>("Ô", "Banjo") },
			{ "Ethnic: Shamisen", new KeyValuePair<string, string>("5", "Shamisen") },
			{ "Ethnic: Koto", new KeyValuePair<string, string>("5", "Koto") },
			{ "Ethnic: Kalimba", new KeyValuePair<string, string>("5", "Kalimba") },
			{ "Ethnic: Bagpipe", new KeyValuePair<string, string>("m", "Bagpipe") },
			{ "Ethnic: Fiddle", new KeyValuePair<string, string>("B", "Fiddle") },
			{ "Ethnic: Shanai", new KeyValuePair<string, string>("Ñ", "Shanai") },
			{ "Percussive: Tinkle Bell", new KeyValuePair<string, string>("Z", "Tinkle Bell") },
			{ "Percussive: Agogo", new KeyValuePair<string, string>("v", "Agogo") },
			{ "Percussive: Steel Drums", new KeyValuePair<string, string>("[", "Steel Drums") },
			{ "Percussive: Woodblock", new KeyValuePair<string, string>("v", "Woodblock") },
			{ "Percussive: Taiko Drum", new KeyValuePair<string, string>("v", "Taiko Drum") },
			{ "Percussive: Melodic Tom", new KeyValuePair<string, string>("v", "Melodic Tom") },
			{ "Percussive: Synth Drum", new KeyValuePair<string, string>("v", "Synth Drum") },
			{ "Percussive: Reverse Cymbal", new KeyValuePair<string, string>("v", "Reverse Cymbal") },
			{ "Sound Effects: Guitar Fret Noise", new KeyValuePair<string, string>("w", "Guitar Fret Noise") },
			{ "Sound Effects: Breath Noise", new KeyValuePair<string, string>("w", "Breath Noise") },
			{ "Sound Effects: Seashore", new KeyValuePair<string, string>("w", "Seashore") },
			{ "Sound Effects: Bird Tweet", new KeyValuePair<string, string>("w", "Bird Tweet") },
			{ "Sound Effects: Telephone Ring", new KeyValuePair<string, string>("w", "Telephone Ring") },
			{ "Sound Effects: Helicopter", new KeyValuePair<string, string>("w", "Helicopter") },
			{ "Sound Effects: Applause", new KeyValuePair<string, string>("w", "Applause") },
			{ "Sound Effects: Gunshot", new KeyValuePair<string, string>("w", "Gunshot") },
		};

		/// <summary>
		/// Sets nothing static. Constructing an instance first triggers the static constructor if
		/// it has not yet run, so the tables are filled before the object exists.
		/// </summary>
		public GeneratorConfiguration()
		{
		}

		/// <summary>
		/// Runs once per application domain, before the first static member access or instance
		/// creation, and only fills ValidInstruments. Pitch-type entries use the byte overload with
		/// a General MIDI program number from 0 to 127, each number used once across the 128 calls.
		/// Percussion entries use the string overload with a note name. Because addValidInstrument
		/// assigns through the indexer, a repeated name would silently replace the earlier entry.
		/// Any exception here surfaces as TypeInitializationException on each later use of the
		/// class.
		/// </summary>
		static GeneratorConfiguration()
		{
			// Pitched Instruments
			addValidInstrument("Bass: Acoustic Bass ", (byte)32, OutputType.Pitch, GNType.Pitch, NodeFunction.Pitch);
			// Within a family, program numbers rise by one in a block of eight; Bass runs 32
			// through 39. Call order does not affect lookups, because entries are stored by name.
			addValidInstrument("Bass: Electric Bass (finger)", (byte)33, OutputType.Pitch, GNType.Pitch, NodeFunction.Pitch);
			addValidInstrument("Bass: Electric Bass (pick)", (byte)34, OutputType.Pitch, GNType.Pitch, NodeFunction.Pitch);
			addValidInstrument("Bass: Fretless Bass", (byte)35, OutputType.Pitch, GNType.Pitch, NodeFunction.Pitch);
			addValidInstrument("Bass: Slap Bass 1", (byte)36, OutputType.Pitch, GNType.Pitch, NodeFunction.Pitch);
			addValidInstrument("Bass: Slap Bass 2", (byte)37, OutputType.Pitch, GNType.Pitch, NodeFunction.Pitch);
			addValidInstrument("Bass: Synth Bass 1", (byte)38, OutputType.Pitch, GNType.Pitch, NodeFunction.Pitch);
			addValidInstrument("Bass: Synth Bass 2", (byte)39, OutputType.Pitch, GNType.Pitch, NodeFunction.Pitch);
			// Brass takes 56 to 63, the block right after Ensemble's 48 to 55, even though the
			// calls are grouped by family name rather than by number.
			addValidInstrument("Brass: Trumpet", (byte)56, OutputType.Pitch, GNType.Pitch, NodeFunction.Pitch);
			addValidInstrument("Brass: Trombone", (byte)57, OutputType.Pitch, GNType.Pitch, NodeFunction.Pitch);
			addValidInstrument("Brass: Tuba", (byte)58, OutputType.Pitch, GNType.Pitch, NodeFunction.Pitch);
			addValidInstrument("Brass: Muted Trumpet", (byte)59, OutputType.Pitch, GNType.Pitch, NodeFunction.Pitch);
			addValidInstrument("Brass: French Horn", (byte)60, OutputType.Pitch, GNType.Pitch, NodeFunction.Pitch);
			addValidInstrument("Brass: Brass Section", (byte)61, OutputType.Pitch, GNType.Pitch, NodeFunction.Pitch);
			addValidInstrument("Brass: SynthBrass 1", (byte)62, OutputType.Pitch, GNType.Pitch, NodeFunction.Pitch);
			addValidInstrument("Brass: SynthBrass 2", (byte)63, OutputType.Pitch, GNType.Pitch, NodeFunction.Pitch);
			// Chromatic Percussion uses programs 8 to 15 and is registered as pitch-type, unlike
			// the Percussion entries further down, which are registered by note name.
			addValidInstrument("Chromatic Percussion: Celesta", (byte)8, OutputType.Pitch, GNType.Pitch, NodeFunction.Pitch);
			addValidInstrument("Chromatic Percussion: Glockenspiel", (byte)9, OutputType.Pitch, GNType.Pitch, NodeFunction.Pitch);
			addValidInstrument("Chromatic Percussion: Music Box", (byte)10, OutputType.Pitch, GNType.Pitch, NodeFunction.Pitch);
			addValidInstrument("Chromatic Percussion: Vibraphone", (byte)11, OutputType.Pitch, GNType.Pitch, NodeFunction.Pitch);
			addValidInstrument("Chromatic Percussion: Marimba", (byte)12, OutputType.Pitch, GNType.Pitch, NodeFunction.Pitch);
			addValidInstrument("Chromatic Percussion: Xylophone", (byte)13, OutputType.Pitch, GNType.Pitch, NodeFunction.Pitch);
			addValidInstrument("Chromatic Percussion: Tubular Bells", (byte)14, OutputType.Pitch, GNType.Pitch, NodeFunction.Pitch);
			addValidInstrument("Chromatic Percussion: Dulcimer", (byte)15, OutputType.Pitch, GNType.Pitch, NodeFunction.Pitch);
			// Ensemble covers programs 48 to 55, ending just below Brass's 56.
			addValidInstrument("Ensemble: String Ensemble 1", (byte)48, OutputType.Pitch, GNType.Pitch, NodeFunction.Pitch);
			addValidInstrument("Ensemble: String Ensemble 2", (byte)49, OutputType.Pitch, GNType.Pitch, NodeFunction.Pitch);
			addValidInstrument("Ensemble: SynthStrings 1", (byte)50, OutputType.Pitch, GNType.Pitch, NodeFunction.Pitch);
			addValidInstrument("Ensemble: SynthStrings 2", (byte)51, OutputType.Pitch, GNType.Pitch, NodeFunction.Pitch);
			addValidInstrument("Ensemble: Choir Aahs", (byte)52, OutputType.Pitch, GNType.Pitch, NodeFunction.Pitch);
			addValidInstrument("Ensemble: Voice Oohs", (byte)53, OutputType.Pitch, GNType.Pitch, NodeFunction.Pitch);
			addValidInstrument("Ensemble: Synth Voice", (byte)54, OutputType.Pitch, GNType.Pitch, NodeFunction.Pitch);
			addValidInstrument("Ensemble: Orchestra Hit", (byte)55, OutputType.Pitch, GNType.Pitch, NodeFunction.Pitch);
			// Ethnic covers programs 104 to 111, between Synth Effects (96 to 103) and Percussive
			// (112 to 119).
			addValidInstrument("Ethnic: Sitar", (byte)104, OutputType.Pitch, GNType.Pitch, NodeFunction.Pitch);
			addValidInstrument("Ethnic: Banjo", (byte)105, OutputType.Pitch, GNType.Pitch, NodeFunction.Pitch);
			addValidInstrument("Ethnic: Shamisen", (byte)106, OutputType.Pitch, GNType.Pitch, NodeFunction.Pitch);
			addValidInstrument("Ethnic: Koto", (byte)107, OutputType.Pitch, GNType.Pitch, NodeFunction.Pitch);
			addValidInstrument("Ethnic: Kalimba", (byte)108, OutputType.Pitch, GNType.Pitch, NodeFunction.Pitch);
			addValidInstrument("Ethnic: Bagpipe", (byte)109, OutputType.Pitch, GNType.Pitch, NodeFunction.Pitch);
			addValidInstrument("Ethnic: Fiddle", (byte)110, OutputType.Pitch, GNType.Pitch, NodeFunction.Pitch);
			addValidInstrument("Ethnic: Shanai", (byte)111, OutputType.Pitch, GNType.Pitch, NodeFunction.Pitch);
			// Guitar covers programs 24 to 31, directly below Bass's 32.
			addValidInstrument("Guitar: Acoustic Guitar (nylon)", (byte)24, OutputType.Pitch, GNType.Pitch, NodeFunction.Pitch);
			addValidInstrument("Guitar: Acoustic Guitar (steel)", (byte)25, OutputType.Pitch, GNType.Pitch, NodeFunction.Pitch);
			addValidInstrument("Guitar: Electric Guitar (jazz)", (byte)26, OutputType.Pitch, GNType.Pitch, NodeFunction.Pitch);
			addValidInstrument("Guitar: Electric Guitar (clean)", (byte)27, OutputType.Pitch, GNType.Pitch, NodeFunction.Pitch);
			addValidInstrument("Guitar: Electric Guitar (muted)", (byte)28, OutputType.Pitch, GNType.Pitch, NodeFunction.Pitch);
			addValidInstrument("Guitar: Overdriven Guitar", (byte)29, OutputType.Pitch, GNType.Pitch, NodeFunction.Pitch);
			addValidInstrument("Guitar: Distortion Guitar", (byte)30, OutputType.Pitch, GNType.Pitch, NodeFunction.Pitch);
			addValidInstrument("Guitar: Guitar Harmonics", (byte)31, OutputType.Pitch, GNType.Pitch, NodeFunction.Pitch);
			// Organ covers programs 16 to 23, between Chromatic Percussion's 15 and Guitar's 24.
			addValidInstrument("Organ: Drawbar Organ", (byte)16, OutputType.Pitch, GNType.Pitch, NodeFunction.Pitch);
			addValidInstrument("Organ: Percussive Organ", (byte)17, OutputType.Pitch, GNType.Pitch, NodeFunction.Pitch);
			addValidInstrument("Organ: Rock Organ", (byte)18, OutputType.Pitch, GNType.Pitch, NodeFunction.Pitch);
			addValidInstrument("Organ: Church Organ", (byte)19, OutputType.Pitch, GNType.Pitch, NodeFunction.Pitch);
			addValidInstrument("Organ: Reed Organ", (byte)20, OutputType.Pitch, GNType.Pitch, NodeFunction.Pitch);
			addValidInstrument("Organ: Accordion", (byte)21, OutputType.Pitch, GNType.Pitch, NodeFunction.Pitch);
			addValidInstrument("Organ: Harmonica", (byte)22, OutputType.Pitch, GNType.Pitch, NodeFunction.Pitch);
			addValidInstrument("Organ: Tango Accordion", (byte)23, OutputType.Pitch, GNType.Pitch, NodeFunction.Pitch);
			
			// Un-pitched Instruments
			addValidInstrument("Percussion: Agogo (High)", "G5", OutputType.Percussion, GNType.Rhythm, NodeFunction.Rhythm);
			// Percussion entries pass a note-name string such as 'G#5' instead of a program number
			// and are typed OutputType.Percussion, GNType.Rhythm and NodeFunction.Rhythm. These 48
			// names exist only in ValidInstruments, not in NoteRanges, InstrumentNames or
			// InstrumentToFontText.
			addValidInstrument("Percussion: Agogo (Low)", "G#5", OutputType.Percussion, GNType.Rhythm, NodeFunction.Rhythm);
			// Note names write a sharp as '#' and end with an octave digit. The two bass drums sit
			// one semitone apart, at B2 and C3.
			addValidInstrument("Percussion: Bass Drum", "C3", OutputType.Percussion, GNType.Rhythm, NodeFunction.Rhythm);
			addValidInstrument("Percussion: Bass Drum (Acoustic)", "B2", OutputType.Percussion, GNType.Rhythm, NodeFunction.Rhythm);
			addValidInstrument("Percussion: Bell (Ride)", "F4", OutputType.Percussion, GNType.Rhythm, NodeFunction.Rhythm);
			addValidInstrument("Percussion: Bongo (High)", "C5", OutputType.Percussion, GNType.Rhythm, NodeFunction.Rhythm);
			addValidInstrument("Percussion: Bongo (Low)", "C#5", OutputType.Percussion, GNType.Rhythm, NodeFunction.Rhythm);
			addValidInstrument("Percussion: Cabasa", "A5", OutputType.Percussion, GNType.Rhythm, NodeFunction.Rhythm);
			addValidInstrument("Percussion: Claves", "D#6", OutputType.Percussion, GNType.Rhythm, NodeFunction.Rhythm);
			addValidInstrument("Percussion: Conga (High, Mute)", "D5", OutputType.Percussion, GNType.Rhythm, NodeFunction.Rhythm);
			addValidInstrument("Percussion: Conga (High, Open)", "D#5", OutputType.Percussion, GNType.Rhythm, NodeFunction.Rhythm);
			addValidInstrument("Percussion: Conga (Low)", "E5", OutputType.Percussion, GNType.Rhythm, NodeFunction.Rhythm);
			addValidInstrument("Percussion: Cowbell", "G#4", OutputType.Percussion, GNType.Rhythm, NodeFunction.Rhythm);
			addValidInstrument("Percussion: Cuica (Mute)", "F#6", OutputType.Percussion, GNType.Rhythm, NodeFunction.Rhythm);
			addValidInstrument("Percussion: Cuica (Open)", "G6", OutputType.Percussion, GNType.Rhythm, NodeFunction.Rhythm);
			addValidInstrument("Percussion: Cymbal (Chinese)", "E4", OutputType.Percussion, GNType.Rhythm, NodeFunction.Rhythm);
			addValidInstrument("Percussion: Cymbal (Crash, 1)", "C#4", OutputType.Percussion, GNType.Rhythm, NodeFunction.Rhythm);
			addValidInstrument("Percussion: Cymbal (Crash, 2)", "A4", OutputType.Percussion, GNType.Rhythm, NodeFunction.Rhythm);
			addValidInstrument("Percussion: Cymbal (Ride, 1)", "D#4", OutputType.Percussion, GNType.Rhythm, NodeFunction.Rhythm);
			addValidInstrument("Percussion: Cymbal (Ride, 2)", "B4", OutputType.Percussion, GNType.Rhythm, NodeFunction.Rhythm);
			addValidInstrument("Percussion: Cymbal (Splash)", "G4", OutputType.Percussion, GNType.Rhythm, NodeFunction.Rhythm);
			addValidInstrument("Percussion: Guiro (Long)", "D6", OutputType.Percussion, GNType.Rhythm, NodeFunction.Rhythm);
			addValidInstrument("Percussion: Guiro (Short)", "C#6", OutputType.Percussion, GNType.Rhythm, NodeFunction.Rhythm);
			addValidInstrument("Percussion: Hand Clap", "D#3", OutputType.Percussion, GNType.Rhythm, NodeFunction.Rhythm);
			// The three hi-hat entries are F#3, G#3 and A#3, each a whole tone apart, so each has
			// its own distinct note string.
			addValidInstrument("Percussion: Hi-Hat (Closed)", "F#3", OutputType.Percussion, GNType.Rhythm, NodeFunction.Rhythm);
			addValidInstrument("Percussion: Hi-Hat (Open)", "A#3", OutputType.Percussion, GNType.Rhythm, NodeFunction.Rhythm);
			addValidInstrument("Percussion: Hi-Hat (Pedal)", "G#3", OutputType.Percussion, GNType.Rhythm, NodeFunction.Rhythm);
			addValidInstrument("Percussion: Maracas", "A#5", OutputType.Percussion, GNType.Rhythm, NodeFunction.Rhythm);
			addValidInstrument("Percussion: Shaker", "A#6", OutputType.Percussion, GNType.Rhythm, NodeFunction.Rhythm);
			addValidInstrument("Percussion: Side Stick", "C#3", OutputType.Percussion, GNType.Rhythm, NodeFunction.Rhythm);
			addValidInstrument("Percussion: Snare (Acoustic)", "D3", OutputType.Percussion, GNType.Rhythm, NodeFunction.Rhythm);
			addValidInstrument("Percussion: Snare (Electric)", "E3", OutputType.Percussion, GNType.Rhythm, NodeFunction.Rhythm);
			addValidInstrument("Percussion: Tambourine", "F#4", OutputType.Percussion, GNType.Rhythm, NodeFunction.Rhythm);
			addValidInstrument("Percussion: Timbale (High)", "F5", OutputType.Percussion, GNType.Rhythm, NodeFunction.Rhythm);
			addValidInstrument("Percussion: Timbale (Low)", "F#5", OutputType.Percussion, GNType.Rhythm, NodeFunction.Rhythm);
			addValidInstrument("Percussion: Tom (High)", "D4", OutputType.Percussion, GNType.Rhythm, NodeFunction.Rhythm);
			addValidInstrument("Percussion: Tom (High-Mid)", "C4", OutputType.Percussion, GNType.Rhythm, NodeFunction.Rhythm);
			addValidInstrument("Percussion: Tom (High Floor)", "G3", OutputType.Percussion, GNType.Rhythm, NodeFunction.Rhythm);
			addValidInstrument("Percussion: Tom (Low)", "A3", OutputType.Percussion, GNType.Rhythm, NodeFunction.Rhythm);
			addValidInstrument("Percussion: Tom (Low-Mid)", "B3", OutputType.Percussion, GNType.Rhythm, NodeFunction.Rhythm);
			addValidInstrument("Percussion: Tom (Low Floor)", "F3", OutputType.Percussion, GNType.Rhythm, NodeFunction.Rhythm);
			addValidInstrument("Percussion: Triangle (Mute)", "G#6", OutputType.Percussion, GNType.Rhythm, NodeFunction.Rhythm);
			addValidInstrument("Percussion: Triangle (Open)", "A6", OutputType.Percussion, GNType.Rhythm, NodeFunction.Rhythm);
			addValidInstrument("Percussion: Vibraslap", "A#4", OutputType.Percussion, GNType.Rhythm, NodeFunction.Rhythm);
			addValidInstrument("Percussion: Whistle (Short)", "B5", OutputType.Percussion, GNType.Rhythm, NodeFunction.Rhythm);
			addValidInstrument("Percussion: Whistle (Long)", "C6", OutputType.Percussion, GNType.Rhythm, NodeFunction.Rhythm);
			addValidInstrument("Percussion: Wood Block (High)", "E6", OutputType.Percussion, GNType.Rhythm, NodeFunction.Rhythm);
			addValidInstrument("Percussion: Wood Block (Low)", "F6", OutputType.Percussion, GNType.Rhythm, NodeFunction.Rhythm);
			// The Percussive family goes back to the byte overload with programs 112 to 119.
			// Despite its name it is pitch-type, so it does have NoteRanges and
			// InstrumentToFontText entries.
			addValidInstrument("Percussive: Tinkle Bell", (byte)112, OutputType.Pitch, GNType.Pitch, NodeFunction.Pitch);
			addValidInstrument("Percussive: Agogo", (byte)113, OutputType.Pitch, GNType.Pitch, NodeFunction.Pitch);
			addValidInstrument("Percussive: Steel Drums", (byte)114, OutputType.Pitch, GNType.Pitch, NodeFunction.Pitch);
			addValidInstrument("Percussive: Woodblock", (byte)115, OutputType.Pitch, GNType.Pitch, NodeFunction.Pitch);
			addValidInstrument("Percussive: Taiko Drum", (byte)116, OutputType.Pitch, GNType.Pitch, NodeFunction.Pitch);
			addValidInstrument("Percussive: Melodic Tom", (byte)117, OutputType.Pitch, GNType.Pitch, NodeFunction.Pitch);
			addValidInstrument("Percussive: Synth Drum", (byte)118, OutputType.Pitch, GNType.Pitch, NodeFunction.Pitch);
			addValidInstrument("Percussive: Reverse Cymbal", (byte)119, OutputType.Pitch, GNType.Pitch, NodeFunction.Pitch);
			// Piano starts the program numbers at 0, so these numbers count from zero rather than
			// one.
			addValidInstrument("Piano: Acoustic Grand Piano", (byte)0, OutputType.Pitch, GNType.Pitch, NodeFunction.Pitch);
			// This key ends with a space, as 'Bass: Acoustic Bass ' does. Lookups in all three
			// dictionaries must include the space or they miss.
			addValidInstrument("Piano: Bright Acoustic Piano ", (byte)1, OutputType.Pitch, GNType.Pitch, NodeFunction.Pitch);
			addValidInstrument("Piano: Electric Grand Piano", (byte)2, OutputType.Pitch, GNType.Pitch, NodeFunction.Pitch);
			addValidInstrument("Piano: Honky-tonk Piano", (byte)3, OutputType.Pitch, GNType.Pitch, NodeFunction.Pitch);
			addValidInstrument("Piano: Electric Piano 1", (byte)4, OutputType.Pitch, GNType.Pitch, NodeFunction.Pitch);
			addValidInstrument("Piano: Electric Piano 2", (byte)5, OutputType.Pitch, GNType.Pitch, NodeFunction.Pitch);
			addValidInstrument("Piano: Harpsichord", (byte)6, OutputType.Pitch, GNType.Pitch, NodeFunction.Pitch);
			addValidInstrument("Piano: Clavi", (byte)7, OutputType.Pitch, GNType.Pitch, NodeFunction.Pitch);
			// Pipe covers programs 72 to 79, directly above Reed's 64 to 71.
			addValidInstrument("Pipe: Piccolo", (byte)72, OutputType.Pitch, GNType.Pitch, NodeFunction.Pitch);
			addValidInstrument("Pipe: Flute", (byte)73, OutputType.Pitch, GNType.Pitch, NodeFunction.Pitch);
			addValidInstrument("Pipe: Recorder", (byte)74, OutputType.Pitch, GNType.Pitch, NodeFunction.Pitch);
			addValidInstrument("Pipe: Pan Flute", (byte)75, OutputType.Pitch, GNType.Pitch, NodeFunction.Pitch);
			addValidInstrument("Pipe: Blown Bottle", (byte)76, OutputType.Pitch, GNType.Pitch, NodeFunction.Pitch);
			addValidInstrument("Pipe: Shakuhachi", (byte)77, OutputType.Pitch, GNType.Pitch, NodeFunction.Pitch);
			addValidInstrument("Pipe: Whistle", (byte)78, OutputType.Pitch, GNType.Pitch, NodeFunction.Pitch);
			addValidInstrument("Pipe: Ocarina", (byte)79, OutputType.Pitch, GNType.Pitch, NodeFunction.Pitch);
			// Reed covers programs 64 to 71, directly after Brass's 56 to 63.
			addValidInstrument("Reed: Soprano Sax", (byte)64, OutputType.Pitch, GNType.Pitch, NodeFunction.Pitch);
			addValidInstrument("Reed: Alto Sax", (byte)65, OutputType.Pitch, GNType.Pitch, NodeFunction.Pitch);
			addValidInstrument("Reed: Tenor Sax", (byte)66, OutputType.Pitch, GNType.Pitch, NodeFunction.Pitch);
			addValidInstrument("Reed: Baritone Sax", (byte)67, OutputType.Pitch, GNType.Pitch, NodeFunction.Pitch);
			addValidInstrument("Reed: Oboe", (byte)68, OutputType.Pitch, GNType.Pitch, NodeFunction.Pitch);
			addValidInstrument("Reed: English Horn", (byte)69, OutputType.Pitch, GNType.Pitch, NodeFunction.Pitch);
			addValidInstrument("Reed: Bassoon", (byte)70, OutputType.Pitch, GNType.Pitch, NodeFunction.Pitch);
			addValidInstrument("Reed: Clarinet", (byte)71, OutputType.Pitch, GNType.Pitch, NodeFunction.Pitch);
			// Strings covers programs 40 to 47, including Timpani at 47, between Bass (up to 39)
			// and Ensemble (from 48).
			addValidInstrument("Strings: Violin", (byte)40, OutputType.Pitch, GNType.Pitch, NodeFunction.Pitch);
			addValidInstrument("Strings: Viola", (byte)41, OutputType.Pitch, GNType.Pitch, NodeFunction.Pitch);
			addValidInstrument("Strings: Cello", (byte)42, OutputType.Pitch, GNType.Pitch, NodeFunction.Pitch);
			addValidInstrument("Strings: Contrabass", (byte)43, OutputType.Pitch, GNType.Pitch, NodeFunction.Pitch);
			addValidInstrument("Strings: Tremolo Strings", (byte)44, OutputType.Pitch, GNType.Pitch, NodeFunction.Pitch);
			addValidInstrument("Strings: Pizzicato Strings", (byte)45, OutputType.Pitch, GNType.Pitch, NodeFunction.Pitch);
			addValidInstrument("Strings: Orchestral Harp", (byte)46, OutputType.Pitch, GNType.Pitch, NodeFunction.Pitch);
			addValidInstrument("Strings: Timpani", (byte)47, OutputType.Pitch, GNType.Pitch, NodeFunction.Pitch);
			// Synth Lead covers programs 80 to 87, followed by Synth Pad at 88 to 95.
			addValidInstrument("Synth Lead: Lead 1 (square)", (byte)80, OutputType.Pitch, GNType.Pitch, NodeFunction.Pitch);
			addValidInstrument("Synth Lead: Lead 2 (sawtooth)", (byte)81, OutputType.Pitch, GNType.Pitch, NodeFunction.Pitch);
			addValidInstrument("Synth Lead: Lead 3 (calliope)", (byte)82, OutputType.Pitch, GNType.Pitch, NodeFunction.Pitch);
			addValidInstrument("Synth Lead: Lead 4 (chiff)", (byte)83, OutputType.Pitch, GNType.Pitch, NodeFunction.Pitch);
			addValidInstrument("Synth Lead: Lead 5 (charang)", (byte)84, OutputType.Pitch, GNType.Pitch, NodeFunction.Pitch);
			addValidInstrument("Synth Lead: Lead 6 (voice)", (byte)85, OutputType.Pitch, GNType.Pitch, NodeFunction.Pitch);
			addValidInstrument("Synth Lead: Lead 7 (fifths)", (byte)86, OutputType.Pitch, GNType.Pitch, NodeFunction.Pitch);
			addValidInstrument("Synth Lead: Lead 8 (bass + lead)", (byte)87, OutputType.Pitch, GNType.Pitch, NodeFunction.Pitch);
			addValidInstrument("Synth Pad: Pad 1 (new age)", (byte)88, OutputType.Pitch, GNType.Pitch, NodeFunction.Pitch);
			addValidInstrument("Synth Pad: Pad 2 (warm)", (byte)89, OutputType.Pitch, GNType.Pitch, NodeFunction.Pitch);
			addValidInstrument("Synth Pad: Pad 3 (polysynth)", (byte)90, OutputType.Pitch, GNType.Pitch, NodeFunction.Pitch);
			addValidInstrument("Synth Pad: Pad 4 (choir)", (byte)91, OutputType.Pitch, GNType.Pitch, NodeFunction.Pitch);
			addValidInstrument("Synth Pad: Pad 5 (bowed)", (byte)92, OutputType.Pitch, GNType.Pitch, NodeFunction.Pitch);
			addValidInstrument("Synth Pad: Pad 6 (metallic)", (byte)93, OutputType.Pitch, GNType.Pitch, NodeFunction.Pitch);
			addValidInstrument("Synth Pad: Pad 7 (halo)", (byte)94, OutputType.Pitch, GNType.Pitch, NodeFunction.Pitch);
			addValidInstrument("Synth Pad: Pad 8 (sweep)", (byte)95, OutputType.Pitch, GNType.Pitch, NodeFunction.Pitch);
			// Synth Effects covers programs 96 to 103, directly below Ethnic's 104.
			addValidInstrument("Synth Effects: FX 1 (rain)", (byte)96, OutputType.Pitch, GNType.Pitch, NodeFunction.Pitch);
			addValidInstrument("Synth Effects: FX 2 (soundtrack)", (byte)97, OutputType.Pitch, GNType.Pitch, NodeFunction.Pitch);
			addValidInstrument("Synth Effects: FX 3 (crystal)", (byte)98, OutputType.Pitch, GNType.Pitch, NodeFunction.Pitch);
			addValidInstrument("Synth Effects: FX 4 (atmosphere)", (byte)99, OutputType.Pitch, GNType.Pitch, NodeFunction.Pitch);
			addValidInstrument("Synth Effects: FX 5 (brightness)", (byte)100, OutputType.Pitch, GNType.Pitch, NodeFunction.Pitch);
			addValidInstrument("Synth Effects: FX 6 (goblins)", (byte)101, OutputType.Pitch, GNType.Pitch, NodeFunction.Pitch);
			addValidInstrument("Synth Effects: FX 7 (echoes)", (byte)102, OutputType.Pitch, GNType.Pitch, NodeFunction.Pitch);
			addValidInstrument("Synth Effects: FX 8 (sci-fi)", (byte)103, OutputType.Pitch, GNType.Pitch, NodeFunction.Pitch);
			// Sound Effects covers 120 to 127, the top of the range. A (byte) cast of a constant
			// above 255 would fail to compile, so these literals must stay within a byte.
			addValidInstrument("Sound Effects: Guitar Fret Noise", (byte)120, OutputType.Pitch, GNType.Pitch, NodeFunction.Pitch);
			addValidInstrument("Sound Effects: Breath Noise", (byte)121, OutputType.Pitch, GNType.Pitch, NodeFunction.Pitch);
			addValidInstrument("Sound Effects: Seashore", (byte)122, OutputType.Pitch, GNType.Pitch, NodeFunction.Pitch);
			addValidInstrument("Sound Effects: Bird Tweet", (byte)123, OutputType.Pitch, GNType.Pitch, NodeFunction.Pitch);
			addValidInstrument("Sound Effects: Telephone Ring", (byte)124, OutputType.Pitch, GNType.Pitch, NodeFunction.Pitch);
			addValidInstrument("Sound Effects: Helicopter", (byte)125, OutputType.Pitch, GNType.Pitch, NodeFunction.Pitch);
			addValidInstrument("Sound Effects: Applause", (byte)126, OutputType.Pitch, GNType.Pitch, NodeFunction.Pitch);
			addValidInstrument("Sound Effects: Gunshot", (byte)127, OutputType.Pitch, GNType.Pitch, NodeFunction.Pitch);
		}

		/// <summary>
		/// Percussion overload: passes the note name to InstrumentDefinition as the constructor's
		/// second argument. It writes through the indexer, so a name already present is overwritten
		/// rather than rejected.
		/// </summary>
		private static void addValidInstrument(string name, string noteVal, OutputType type, GNType GNType, NodeFunction nodefunction)
		{	
			// Assigning by index instead of calling Add is what lets a later registration with the
			// same name replace an earlier one without throwing.
			ValidInstruments[name] = new InstrumentDefinition(name, noteVal, type, GNType, nodefunction);
		}

		/// <summary>
		/// Program-number overload. Its InstrumentDefinition call puts type before programIndex,
		/// while the other overload puts noteVal before type, so moving an entry between overloads
		/// means reordering arguments, not just changing one value.
		/// </summary>
		private static void addValidInstrument(string name, byte programIndex, OutputType type, GNType GNType, NodeFunction nodefunction)
		{
			// Same indexer write as the other overload, so a pitch-type and a Percussion
			// registration under one name would leave only the later one.
			ValidInstruments[name] = new InstrumentDefinition(name, type, programIndex, GNType, nodefunction);
		}

		/// <summary>
		/// Looks up the exact name in ValidInstruments and returns the stored definition's
		/// ProgramIndex; 'Reed: Oboe', for example, reads the definition built with 68. A name
		/// missing its trailing space, a Percussion-style name that was never registered, or any
		/// other unknown string throws KeyNotFoundException, and null throws ArgumentNullException.
		/// </summary>
		public static byte ProgramIndexFromInstrument(string name)
		{
			// Uses the indexer rather than TryGetValue, so a missing name throws here instead of
			// returning a default value.
			InstrumentDefinition def = ValidInstruments[name];

			return def.ProgramIndex;
		}
	}
}
