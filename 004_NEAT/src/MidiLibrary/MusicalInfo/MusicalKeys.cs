using System;
using System.Collections.Generic;
using System.Linq;

namespace MidiLibrary.MusicalInfo
{
    /// <summary>
    /// The major keys and their relative natural minors. Keys lists each scale from its tonic in
    /// the sharp spelling of Notes, so any of its notes can be looked up in Notes;
    /// KeysProperSpelling lists the same scale with one note per letter, for display.
    /// </summary>
    public static class MusicalKeys
    {
        /// <summary>
        /// The twelve pitch classes from C, index = MIDI note % 12.
        /// </summary>
        public static List<string> Notes = new List<string> { "C", "C#", "D", "D#", "E", "F", "F#", "G", "G#", "A", "A#", "B" };

        private static readonly string[] letters = { "C", "D", "E", "F", "G", "A", "B" };
        private static readonly int[] letterPitches = { 0, 2, 4, 5, 7, 9, 11 };
        private static readonly int[] majorScale = { 0, 2, 4, 5, 7, 9, 11 };
        private static readonly int[] minorScale = { 0, 2, 3, 5, 7, 8, 10 };

        /// <summary>
        /// Each major tonic with the tonic of its relative minor, sharp keys first from C, then
        /// flat keys from F.
        /// </summary>
        private static readonly string[,] majorAndMinorTonics =
        {
            { "C", "A" }, { "G", "E" }, { "D", "B" }, { "A", "F#" }, { "E", "C#" }, { "B", "G#" }, { "F#", "D#" }, { "C#", "A#" },
            { "F", "D" }, { "Bb", "G" }, { "Eb", "C" }, { "Ab", "F" }, { "Db", "Bb" }, { "Gb", "Eb" }, { "Cb", "Ab" }
        };

        public static Dictionary<string, string[]> Keys = new Dictionary<string, string[]>();
        public static Dictionary<string, string[]> KeysProperSpelling = new Dictionary<string, string[]>();
        public static Dictionary<string, string> MajorMinorConvert = new Dictionary<string, string>();

        /// <summary>
        /// Every note name used by Notes or by a properly spelled key.
        /// </summary>
        public static List<string> AllPossibleNotes;

        static MusicalKeys()
        {
            for (int i = 0; i < majorAndMinorTonics.GetLength(0); i++)
            {
                string major = majorAndMinorTonics[i, 0] + " Major";
                string minor = majorAndMinorTonics[i, 1] + " Minor";
                addKey(major, majorAndMinorTonics[i, 0], majorScale);
                addKey(minor, majorAndMinorTonics[i, 1], minorScale);
                MajorMinorConvert.Add(major, minor);
            }
            AllPossibleNotes = Notes.Union(KeysProperSpelling.Values.SelectMany(x => x)).ToList();
        }

        private static void addKey(string name, string tonic, int[] scale)
        {
            int letterIx = Array.IndexOf(letters, tonic.Substring(0, 1));
            int tonicPitch = pitchOfName(tonic);
            string[] notes = new string[scale.Length];
            string[] spelled = new string[scale.Length];
            for (int i = 0; i < scale.Length; i++)
            {
                int pitch = (tonicPitch + scale[i]) % 12;
                notes[i] = Notes[pitch];
                // Degree i takes the i-th letter after the tonic's, with as many sharps or flats
                // as it needs to reach the pitch, e.g. the 7th of C# Major is B#.
                int letter = (letterIx + i) % 7;
                int shift = ((pitch - letterPitches[letter]) % 12 + 18) % 12 - 6;
                spelled[i] = letters[letter] + (shift > 0 ? new string('#', shift) : new string('b', -shift));
            }
            Keys.Add(name, notes);
            KeysProperSpelling.Add(name, spelled);
        }

        private static int pitchOfName(string note)
        {
            int pitch = letterPitches[Array.IndexOf(letters, note.Substring(0, 1))];
            foreach (char accidental in note.Substring(1))
                pitch += accidental == '#' ? 1 : -1;
            return (pitch + 12) % 12;
        }

        /// <summary>
        /// Index in Notes of the key's tonic, 0 being C; throws KeyNotFoundException for an
        /// unknown key.
        /// </summary>
        public static int GetTonicIndex(string key)
        {
            return Notes.IndexOf(Keys[key][0]);
        }
    }
}
