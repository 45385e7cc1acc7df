/*
 * Code-behind for a user control; its constructor only loads the content defined in XAML.
 */
using System.Windows;
using System.Windows.Controls;


namespace NEATVisuals
{
    public partial class PlaybackControl : UserControl
    {
        public PlaybackControl()
        {
            InitializeComponent();
        }
    
      
    }
}
