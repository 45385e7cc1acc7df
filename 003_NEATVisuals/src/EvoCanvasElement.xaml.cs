/*
 * Wraps a timeline display of several individuals and a ratings panel, and hands work on to both.
 * Assigning LibraryObject stores it and passes it to each child, with the display covering ticks 0
 * to 7500. A network-view request from the ratings panel is raised again as NetworkViewClick with
 * the same sender and genome key. A right-button release over the display is passed to
 * RightMouseClickInside.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MaestroLibrary.Sequencing;
using MaestroLibrary.MasterManagers;
using System.Windows.Threading;
using NEAT.MasterManagers;
using PrinoZa.Sequencing;

namespace NEATVisuals
{
    /// <summary>
    /// Interaction logic for EvoCanvasElement.xaml
    /// </summary>
    public partial class EvoCanvasElement : UserControl
    {
        /// <summary>
        /// This is a public delegate field, not an event, so outside code may replace or call it
        /// directly. It is invoked with this control as the sender.
        /// </summary>
        public MouseButtonEventHandler RightMouseClickInside;

        public event ViewDelegate NetworkViewClick;

        public TimelessDisplayShell MultiEveDisplay
        {
            get { return MultiDisplay; }
        }

        public RatingsPanel EveRatings
        {
            get { return RatingDisplay; }
        }

        LibraryObject libObject;
        public LibraryObject LibraryObject { set { setMultiIndividual(value); } get { return libObject; } }

        public EvoCanvasElement()
        {
            InitializeComponent();
            RatingDisplay.NetworkView += new ViewDelegate(RatingDisplay_NetworkView);
        }

        void RatingDisplay_NetworkView(UIElement sender, int genomeKey)
        {
            if (NetworkViewClick != null)
                NetworkViewClick(sender, genomeKey);
        }

        public void setMultiIndividual(LibraryObject lObject)
        {
            libObject = lObject;
            RatingDisplay.setMultiIdentifier(lObject);
            MultiDisplay.setTimelessDisplayData(lObject, 0, 7500, null);
        }

        public void tempSyncIndividual()
        {

        }

        private void Root_SizeChanged(object sender, SizeChangedEventArgs e)
        {

        }

        private void MultiDisplay_PreviewMouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (RightMouseClickInside != null)
            {
                RightMouseClickInside(this, e);
            }
        }

        public bool AutoScroll { get { return MultiDisplay.AutoScroll; } }
        /// <summary>
        /// The value is passed unchanged to the display's own moveStartingTick.
        /// </summary>
        internal void moveStartTick(double startPlace)
        { 
            MultiDisplay.moveStartingTick(startPlace);
        }

        private void RatingDisplay_Loaded(object sender, RoutedEventArgs e)
        {

        }

    }
}
