/*
 * A clickable key box with a string key constraint and a highlight flag, both dependency
 * properties so XAML can bind to them. Releasing the left button on a box that is not highlighted
 * marks it highlighted. It then asks every paired library object to redraw its data and sets the
 * playback manager to reload its library.
 */
using System.Windows;
using System.Windows.Controls;
using NEAT.Genetics;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using MaestroLibrary.MasterManagers;
using MaestroLibrary.Sequencing;
using PrinoZa.Playback;

namespace NEATVisuals
{
    /// <summary>
    /// Interaction logic for KeyBox.xaml
    /// </summary>
    public partial class KeyBox : UserControl
    {
        public static readonly DependencyProperty KeyConstraintProperty = DependencyProperty.Register("KeyConstraint", typeof(string), typeof(KeyBox), new UIPropertyMetadata(null));
        public string KeyConstraint { get { return (string)GetValue(KeyConstraintProperty); } set { SetValue(KeyConstraintProperty, value); } }

        public static readonly DependencyProperty HighlightedProperty = DependencyProperty.Register("Highlighted", typeof(bool), typeof(KeyBox), new UIPropertyMetadata(false));
        public bool Highlighted { get { return (bool)GetValue(HighlightedProperty); } set { SetValue(HighlightedProperty, value); } }

        public KeyBox()
        {
            InitializeComponent();
        }

        private void Border_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // A box that is already highlighted ignores the click, so the redraw and reload run
            // once per highlight. The click itself never clears Highlighted.
            if (Highlighted)
                return;
            Highlighted = true;
            MaestroManager.SharedDataManager.CurrentPairedLibraryObjects.ForEach(x => x.redrawData());
            MasterPlaybackManager.SharedPlaybackManager.ReloadLibrary = true;
        }
    }
}
