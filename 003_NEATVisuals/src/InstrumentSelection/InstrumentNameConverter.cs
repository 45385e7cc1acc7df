/*
 * Two WPF binding converters turn an int instrument index into display text. The index picks a
 * name from GeneratorConfiguration.InstrumentNames, that name is looked up in
 * InstrumentToFontText, and the entry's Value or Key is returned. Any non-int value is passed
 * through unchanged, and converting back throws.
 */
using System;
using System.Windows.Data;
using MaestroLibrary.MidiImport;

namespace NEATVisuals.InstrumentSelection
{
    public class InstrumentToTextConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is int)
            {
                // Returns the entry's Value; InstrumentIntToStringConverter returns the Key of the
                // same entry for the same index.
                return GeneratorConfiguration.InstrumentToFontText[GeneratorConfiguration.InstrumentNames[(int)value]].Value;
            }
            else
                return value;
            
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Bindings that use this converter have to stay one-way, because any write-back ends
            // here.
            throw new NotImplementedException("Can't go backwards yet, probably never, since pictures aren't unique");
        }
    }

    public class InstrumentIntToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is int)
            {
                return GeneratorConfiguration.InstrumentToFontText[GeneratorConfiguration.InstrumentNames[(int)value]].Key;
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
