/*
 * Hosts start-screen choices for three songs plus a back action, and turns mouse-button releases
 * on them into callbacks that the owning code assigns.
 */
namespace NEATVisuals
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;

    /// <summary>
    /// Interaction logic for HardCodeStartPanel.xaml
    /// </summary>
    public partial class HardCodeStartPanel : UserControl
    {
        /// <summary>
        /// Plain delegate properties rather than events, so assigning one replaces any earlier
        /// handler; each stays null until set.
        /// </summary>
        public EventHandler ScarboroughFairClick { get; set; }
        public EventHandler BadGirlsLamentClick { get; set; }
        public EventHandler NancyWhiskeyClick{ get; set; }
        public EventHandler CancelClick{ get; set; }
        public HardCodeStartPanel()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Each handler checks its delegate for null first, so an unset callback makes the click do
        /// nothing; the panel itself, not the clicked element, is passed as sender.
        /// </summary>
        private void ScarboroughFair_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (ScarboroughFairClick != null)
            {
                ScarboroughFairClick(this, new EventArgs());
            }
        }
        private void NancyWhiskey_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (NancyWhiskeyClick != null)
            {
                NancyWhiskeyClick(this, new EventArgs());
            }
        }
        private void BadGirls_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (BadGirlsLamentClick != null)
            {
                BadGirlsLamentClick(this, new EventArgs());
            }
        }

        private void Back_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (CancelClick != null) CancelClick(this, new EventArgs());
        }
    }
}
