using System;
using System.Windows.Data;

namespace NEATVisuals
{
    /// <summary>
    /// True when the bound string equals the one given to setString; MidiOption uses it to mark
    /// itself selected when the bar's ChosenFile is its own name.
    /// </summary>
    public class StringBoolConverter : IValueConverter
    {
        private string matchString;

        public void setString(string match)
        {
            matchString = match;
        }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return (value as string) == matchString;
        }

        /// <summary>
        /// Selecting gives back the stored string; deselecting leaves the source unchanged.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is bool && (bool)value)
                return matchString;
            return Binding.DoNothing;
        }
    }
}
