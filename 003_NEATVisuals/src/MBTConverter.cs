using System;
using System.Windows.Data;
using MaestroLibrary.MasterManagers;

namespace NEATVisuals
{
    /// <summary>
    /// Turns MaestroManager.BaseTrackCount into the current list of base track sources. The count
    /// only triggers the update; each call returns a fresh list, so AllFiles always sees a change.
    /// </summary>
    public class MBTConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return MaestroManager.SharedDataManager.SourceFileList;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException("MBTConverter is one-way.");
        }
    }
}
