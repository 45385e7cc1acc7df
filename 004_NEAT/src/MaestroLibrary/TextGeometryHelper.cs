/*
 * Builds text geometry once and caches it in static dictionaries shared by all callers. It covers
 * every note name in MusicalKeys.AllPossibleNotes and the index labels 0..127, drawn in black at
 * size 15 from the origin. BuildNoteGeometry must run before any lookup, because the lookups index
 * the dictionaries directly and an unbuilt cache or an unknown key throws KeyNotFoundException.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Media;
using MidiLibrary;
using MidiLibrary.MusicalInfo;

namespace MaestroLibrary
{
    public class TextGeometryHelper
    {
        private static Dictionary<string, Geometry> allNoteGeometry = new Dictionary<string, Geometry>();
        private static Dictionary<string, FormattedText> allFTextGeometry = new Dictionary<string, FormattedText>();
        private static Dictionary<int, Geometry> allIndexGeometry = new Dictionary<int, Geometry>();

        public static void BuildNoteGeometry(Typeface typeFace)
        {
            // Only the note cache is checked for emptiness, so the first call's typeface fixes all
            // geometry and later calls do nothing. Dictionary.Add throws if a note name repeats.
            if (allNoteGeometry.Count == 0)
            {
                
                foreach (string s in MusicalKeys.AllPossibleNotes)
                {                    
                    FormattedText ftext = new FormattedText(s, System.Globalization.CultureInfo.CurrentCulture,
                        FlowDirection.LeftToRight, typeFace, 15, Brushes.Black);

                    Geometry geom = ftext.BuildGeometry(new Point(0, 0));
                    allNoteGeometry.Add(s, geom);
                    allFTextGeometry.Add(s, ftext);
                }

                // MIDI Index
                for (int i = 0; i <= 127; i++)
                {
                    // The labels cover indices 0 to 127. "#.00" drops the leading zero, so 0 gives
                    // ".00" and 64 gives ".50". The separator follows the current culture.
                    string s = string.Format("{0:#.00}", i / 127.0);
                    FormattedText ftext = new FormattedText(s, System.Globalization.CultureInfo.CurrentCulture,
                        FlowDirection.LeftToRight, typeFace, 15, Brushes.Black);

                    Geometry geom = ftext.BuildGeometry(new Point(0, 0));
                    allIndexGeometry.Add(i, geom);
                }
            }
        }

        /// <summary>
        /// Returns the cached FormattedText itself, not a copy, so every caller shares one
        /// instance.
        /// </summary>
        public static FormattedText FormattedTextInfo(string note)
        {
            return allFTextGeometry[note];
        }

        public static Geometry CloneNoteGeometry(string note)
        {
            // Hands the cached geometry to GeometryConverter.CloneGeometry instead of returning
            // the cached object directly.
            return GeometryConverter.CloneGeometry(allNoteGeometry[note]);
        }
        public static Geometry CloneDoubleGeometry(int note)
        {
            // Valid keys are 0..127, the indices built in BuildNoteGeometry.
            return GeometryConverter.CloneGeometry(allIndexGeometry[note]);
        }
    }
}
