/*
 * A binding converter turns an int instrument index into its category, which is the text before
 * the first ':' in that InstrumentNames entry. Indexes outside 0 to 127 fall back to entry 0.
 * Non-int values are passed through, and converting back throws.
 */
using System;
using System.Windows.Data;
using MaestroLibrary.MidiImport;

namespace NEATVisuals.InstrumentSelection
{
    public class InstrumentToCategoryConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is int)
            {
                if ((int)value > 127 || (int)value < 0)
                {
                    return GeneratorConfiguration.InstrumentNames[0].Split(':')[0];
                }
                else
                {
                    // A name with no ':' is returned whole, because Split then yields a single
                    // piece.
                    return GeneratorConfiguration.InstrumentNames[(int)value].Split(':')[0];
                }
            }
            else
                return value;
            
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException("Can't go backwards yet, probably never, since pictures aren't unique");
        }
    }
}
