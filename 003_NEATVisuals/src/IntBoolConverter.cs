/*
 * Maps a bound int to true when it equals the number set through setString, and maps true back to
 * that number.
 */
using System;
using System.Windows.Data;

namespace NEATVisuals
{
    /// <summary>
    /// True when the bound int equals the number held in the string given to setString.
    /// </summary>
    public class IntBoolConverter : IValueConverter
    {
        private string matchString;

        public void setString(string match)
        {
            matchString = match;
        }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            int match;
            // Gives false when the value is not an int or the string does not parse, for example
            // null or "x".
            return value is int && int.TryParse(matchString, out match) && (int)value == match;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            int match;
            if (value is bool && (bool)value && int.TryParse(matchString, out match))
                return match;
            // A false value writes nothing back, so the source keeps the value it already has.
            return Binding.DoNothing;
        }
    }
}
