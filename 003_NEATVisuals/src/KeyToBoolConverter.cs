using System;
using System.Windows.Data;
using MaestroLibrary.Settings;

namespace NEATVisuals
{
    public class KeyToBoolConverter : IValueConverter
    {
        /// <summary>
        /// The constraint information for the TRACK the key is being put on, not necessarily the current track
        /// </summary>
        private KeyBox keyInfo;
        /// <summary>
        /// The information for the OUTPUT TRACK, just merely for setting the key box constraint correctly.
        /// </summary>
        private OutputTrackSettings otsInfo;

        public KeyToBoolConverter(OutputTrackSettings ots, KeyBox kb)
        {
            keyInfo = kb;
            otsInfo = ots;
        }

        /// <summary>
        /// True when the bound key is the one this box stands for, so a checkbox shows which key is
        /// chosen.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is string && (string)value != string.Empty)
            {
                return (value as string == keyInfo.KeyConstraint);
            }
            return value;
        }

        /// <summary>
        /// Checking a box selects this box's key. Unchecking returns the output track's current
        /// key, which leaves the setting as it was.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is bool)
            {
                //Assumes otsInfo already has the key info set to the old value.
                return (bool)value ? keyInfo.KeyConstraint : otsInfo.KeyConstraint;
            }
            return value;
        }
    }
}
