namespace NEATVisuals
{
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for ModalGif.xaml
    /// </summary>
    public partial class ModalGif : UserControl
    {
        /// <summary>
        /// Only loads the XAML, which holds a single GifImage.
        /// </summary>
        public ModalGif()
        {
            InitializeComponent();
        }
    }
}
