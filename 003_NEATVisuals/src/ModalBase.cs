using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace NEATVisuals
{
    /// <summary>
    /// Overlay panel that stays collapsed until ShowHandlerDialog is called; the XAML of a derived
    /// view (NetworkView, ProgramSettings) supplies the content.
    /// </summary>
    public class ModalBase : UserControl
    {
        public ModalBase()
        {
            Visibility = Visibility.Collapsed;
            Background = new SolidColorBrush(Color.FromArgb(0x90, 0, 0, 0));
        }

        /// <summary>
        /// Shows the overlay; a non-null argument becomes its DataContext.
        /// </summary>
        public void ShowHandlerDialog(object dialogData)
        {
            if (dialogData != null)
                DataContext = dialogData;
            Visibility = Visibility.Visible;
        }

        public void HideHandlerDialog()
        {
            Visibility = Visibility.Collapsed;
        }
    }
}
