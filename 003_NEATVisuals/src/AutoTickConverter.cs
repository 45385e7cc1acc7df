namespace NEATVisuals
{
    using System;
    using System.Windows;
    using System.Windows.Data;

    using PrinoZa.Playback;

    /// <summary>
    /// Converter for auto tick: dunno why this has to be this complicated in WPF
    /// </summary>
    public class AutoTickConverter : DependencyObject, IValueConverter
    {
        /// <summary>
        /// The display is read at every conversion for its visible start time, span and load state.
        /// </summary>
        private TimelessDisplayShell tds;

        /// <summary>
        /// Defaults to 1.0 until the binding to the display's ActualWidth takes over.
        /// </summary>
        public static readonly DependencyProperty DisplayWidthProperty = DependencyProperty.Register("DisplayWidth", typeof(double), typeof(AutoTickConverter), new UIPropertyMetadata(1.0));
        
        /// <summary>
        /// Gets or sets the width of whatever scales the ticks.
        /// </summary>
        public double DisplayWidth
        {
            get
            {
                return (double)this.GetValue(DisplayWidthProperty);
            }
            set
            {
                this.SetValue(DisplayWidthProperty, value);
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AutoTickConverter"/> class.
        /// </summary>
        /// <param name="timelessDisplay">The display whose width scales the ticks.</param>
        public AutoTickConverter(TimelessDisplayShell timelessDisplay)
        {
            this.tds = timelessDisplay; 
            var pb = new Binding{ Source = timelessDisplay, Path = new PropertyPath("ActualWidth") };
            BindingOperations.SetBinding(this, DisplayWidthProperty, pb);
            
        }

        /// <summary>
        /// Converts a value. 
        /// </summary>
        /// <returns>
        /// A converted value. If the method returns null, the valid null value is used.
        /// </returns>
        /// <param name="value">The value produced by the binding source.</param><param name="targetType">The type of the binding target property.</param><param name="parameter">The converter parameter to use.</param><param name="culture">The culture to use in the converter.</param>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if(value is double)
            {
                // Gives 0 when the visible span is zero, or when library data is not loaded and no
                // forced update was asked for.
                if(tds.TotalTimeToDisplay == 0 || (!tds.LibraryData.IsLoaded && !tds.ForceUpdateDisplay))
                    return 0;
                
                // The position is taken relative to the visible window's start. For example, width
                // 800, position 3000, start 2000 and span 4000 give 800 * 1000 / 4000 = 200. A
                // position before the start clamps to 0, but nothing clamps the right end, so a
                // position past the window gives more than the width.
                double convertedValue = (this.DisplayWidth * Math.Max(0.0,MasterPlaybackManager.SharedPlaybackManager.CurrentPlaceInSong - tds.CurrentStartTime)) / tds.TotalTimeToDisplay;
                
                return convertedValue;
            }
            return value;
        }

        /// <summary>
        /// Converts a value. 
        /// </summary>
        /// <returns>
        /// A converted value. If the method returns null, the valid null value is used.
        /// </returns>
        /// <param name="value">The value that is produced by the binding target.</param><param name="targetType">The type to convert to.</param><param name="parameter">The converter parameter to use.</param><param name="culture">The culture to use in the converter.</param>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Only one-way binding is supported; this always throws.
            throw new NotImplementedException("Haven't implemented going backwards with the Auto tick location yet!");
        }
    }
}
