/*
 * Turns a non-empty key name into a comma-separated list of that key's note spellings for one-way
 * display binding. Any other value, including an empty string, passes through unchanged, and
 * converting back throws.
 */
using System;
using System.Collections.Generic;
using System.Windows.Data;
using System.Windows;
using MaestroLibrary.Settings;
using System.Linq;
using MidiLibrary.MusicalInfo;

namespace NEATVisuals
{
    public class KeyToNotesConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is string && (string)value != string.Empty)
            {
                string allNotes = "";

                // The spellings are copied to a list so Last can mark where separators stop; an
                // empty list would make Last throw.
                List<string> notes = MusicalKeys.KeysProperSpelling[value as string].ToList();
                string last = notes.Last();
                notes.ForEach((note) =>
                    {
                        allNotes += note;
                        // A separator follows every note that differs from the final one, so notes
                        // A, B, C give "A, B, C".
                        if (note != last)
                            allNotes += ", ";
                    });
                return allNotes;
            }
            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException("Don't intend on implementing this conversion");
        }
    }
}
