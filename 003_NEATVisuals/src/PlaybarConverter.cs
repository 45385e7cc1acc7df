namespace NEATVisuals
{
    using System;
    using System.Globalization;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;
    using System.Windows.Ink;
    using System.Windows.Media.Animation;
    using System.Windows.Shapes;

    using PrinoZa.Playback;

    /// <summary>
    ///  Converts the place in a song to an int based on the size of the playbar
    /// </summary>
    public class PlaybarConverter : DependencyObject, IValueConverter
    {
        /// <summary>
        /// Defaults to 1.0 until the binding set in the constructor delivers the element's real
        /// width.
        /// </summary>
        public static readonly DependencyProperty PlaybarWidthProperty = DependencyProperty.Register( "PlaybarWidth", typeof(double), typeof(PlaybarConverter), new UIPropertyMetadata(1.0));

        /// <summary>
        /// Gets or sets the width of whatever scales the ticks.
        /// </summary>
        public double PlaybarWidth
        {
            get
            {
                return (double)this.GetValue(PlaybarWidthProperty);
            }
            set
            {
                this.SetValue(PlaybarWidthProperty, value);
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PlaybarConverter"/> class.
        /// </summary>
        /// <param name="tickImage">The element whose width scales the ticks.</param>
        public PlaybarConverter(FrameworkElement tickImage)
        {
            // This keeps PlaybarWidth following the element's ActualWidth, so a resize rescales
            // the marker without rebuilding the converter.
            var pb = new Binding{ Source = tickImage, Path = new PropertyPath("ActualWidth") };
            BindingOperations.SetBinding(this, PlaybarWidthProperty, pb);
        }

        /// <summary>
        /// Converts a value. 
        /// </summary>
        /// <returns>
        /// A converted value. If the method returns null, the valid null value is used.
        /// </returns>
        /// <param name="value">The value produced by the binding source.</param><param name="targetType">The type of the binding target property.</param><param name="parameter">The converter parameter to use.</param><param name="culture">The culture to use in the converter.</param>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if(value is double)
            {
                // A song length of zero gives 0 rather than a division by zero.
                if(MasterPlaybackManager.SharedPlaybackManager.TotalSongLength==0)
                    return 0;
                // This maps song position to pixels. For example, width 400, position 1500 and
                // length 6000 give 400 * 1500 / 6000 = 100.
                double convertedValue = (this.PlaybarWidth * (double)value) / MasterPlaybackManager.SharedPlaybackManager.TotalSongLength;
                return convertedValue;
            }
            // Values that are not doubles pass through unchanged.
            return value;
        }

        /// <summary>
        /// Converts a value. 
        /// </summary>
        /// <returns>
        /// A converted value. If the method returns null, the valid null value is used.
        /// </returns>
        /// <param name="value">The value that is produced by the binding target.</param><param name="targetType">The type to convert to.</param><param name="parameter">The converter parameter to use.</param><param name="culture">The culture to use in the converter.</param>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            
            if(value is double)
            {
                // A zero width, as before layout, gives 0 rather than a division by zero.
                if(this.PlaybarWidth == 0)
                    return 0;
                // This is the inverse of Convert. For example, 100 / 400 * 6000 = 1500 with the
                // numbers above.
                double convertedValue = ((double)value / this.PlaybarWidth) * MasterPlaybackManager.SharedPlaybackManager.TotalSongLength;
                return convertedValue;
            }
            return value;
        }
    }
}
