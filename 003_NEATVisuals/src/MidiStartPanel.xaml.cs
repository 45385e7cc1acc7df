/*
 * A start panel that hands three clicks to delegates its host assigns: load MIDI, quickstart and
 * load file. Each preview mouse-up handler checks its delegate for null and, if one is set,
 * invokes it with the panel as sender and empty EventArgs. A click with nothing assigned does
 * nothing.
 */
namespace NEATVisuals
{
    /// <summary>
    /// Interaction logic for MidiStartPanel.xaml
    /// </summary>
    public partial class MidiStartPanel : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// These are settable delegate properties, not events, so assigning a new value replaces
        /// any earlier handler.
        /// </summary>
        private System.EventHandler loadMidiClick;
        public System.EventHandler LoadMidiClick { get { return loadMidiClick; } set { loadMidiClick = value; } } 
        
        private System.EventHandler quickstartClick;
        public System.EventHandler QuickstartClick { get { return quickstartClick; } set { quickstartClick = value; } }

        private System.EventHandler loadFileClick;
        public System.EventHandler LoadFileClick { get { return loadFileClick; } set { loadFileClick = value; } }

        public MidiStartPanel() {
            InitializeComponent();           
        }

        private void LoadMidi_PreviewMouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e){
            
            // The preview mouse-up event tunnels, so this runs before child elements handle the
            // release.
            if(LoadMidiClick != null){
                LoadMidiClick(this, new System.EventArgs());
            }
        }

        private void Quickstart_PreviewMouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e){
            
            if (QuickstartClick != null)
            {
                QuickstartClick(this, new System.EventArgs());
            }
        }

        private void LoadFile_PreviewMouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e){
            
            if (LoadFileClick != null)
            {
                LoadFileClick(this, new System.EventArgs());
            }
        }
    }
}
