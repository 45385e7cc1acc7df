/*
 * A picker that shows one page of eight InstrumentPanel tiles from the instrument list for an
 * evolution. setEvolution takes a multi-evolution key and keeps only the first of its
 * single-evolution keys. It reads that evolution's instrument and points CategoryPanel at it.
 * syncInstruments then renumbers the tiles to the eight-wide page that holds CategoryPanel's index
 * and refreshes each tile's selection. Clicking a tile stores its instrument for the evolution,
 * resyncs, flags the playback library for reload and raises DoneClick.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Input;
using MaestroLibrary.MasterManagers;
using MaestroLibrary.MidiImport;
using PrinoZa.Playback;

namespace NEATVisuals.InstrumentSelection
{
    /// <summary>
    /// Interaction logic for InstrumentSelect.xaml
    /// </summary>
    public partial class InstrumentSelect : UserControl
    {
        /// <summary>
        /// A plain settable delegate rather than an event, so assigning it replaces any earlier
        /// handler.
        /// </summary>
        public EventHandler DoneClick
        { get; set; }

        public EventHandler CancelClick
        {
            get;
            set;
        }

        public static readonly DependencyProperty SelectedIndexProperty = DependencyProperty.Register("SelectedIndex", typeof(int), typeof(InstrumentSelect), new UIPropertyMetadata(0));

        public int SelectedIndex
        {
            get { return (int)GetValue(SelectedIndexProperty); }
            set { SetValue(SelectedIndexProperty, value); }
        }

        private int memKey;

        private int semKey;

        private List<InstrumentPanel> ips = new List<InstrumentPanel>(8);

        public InstrumentSelect()
        {
            InitializeComponent();
            createInstrumentPanels();
        }

        private void createInstrumentPanels()
        {
            // The tiles start at CategoryPanel's index and the seven that follow it;
            // syncInstruments later realigns them to a page boundary.
            for (int i = 0; i < 8; i++)
            {
                InstrumentPanel ip = new InstrumentPanel();
                // get category x instrumentPanels away from the current index
                ip.InstrumentIndex = this.CategoryPanel.InstrumentIndex + i;
                ip.Margin = new Thickness(5);
                ip.SelectedClick += new EventHandler(ip_SelectedClick);
                ips.Add(ip);
                this.InstrumentWrapper.Children.Add(ip);
            }
        }

        void ip_SelectedClick(object sender, EventArgs e)
        {
            InstrumentPanel setter = sender as InstrumentPanel;
            // The instrument is stored by name, taken from the tile's index, against the evolution
            // key the tile received in setEvolution.
            MasterOutputManager.SharedOutputManager.setInstrumentForEvolution(setter.SingleEvolutionKey, GeneratorConfiguration.InstrumentNames[setter.InstrumentIndex]);
            syncInstruments();
            // reload the library with the new instrument
            MasterPlaybackManager.SharedPlaybackManager.ReloadLibrary = true;

            this.SelectedIndex = setter.InstrumentIndex;
            if (this.DoneClick != null)
                this.DoneClick(this, new EventArgs());
        }

        public void setEvolution(int memKey)
        {
            this.memKey = memKey;
            List<int> semKeys = NEAT.MasterManagers.MasterEvolutionManager.SharedEvolutionManager.getSingleEvolutionKeys(memKey);

            // Only the first single-evolution key is used; an empty list throws here.
            semKey = semKeys[0];


            string currInstrument = MasterOutputManager.SharedOutputManager.instrumentForEvolution(semKey);
            SelectedIndex = GeneratorConfiguration.InstrumentNames.IndexOf(currInstrument);
            CategoryPanel.setInstrument(currInstrument);

            syncInstruments();
        }

        private void Done_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            
        }

        private void Cancel_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // don't care
        }

        private void CategoryPanel_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Resyncs after CategoryPanel is clicked, so the tiles follow whatever index it now
            // holds.
            syncInstruments();
        }

        /// <summary>
        /// Syncs the selection of the instrument panels with the current selected evolution
        /// and the instrument panel evolutions are set to the evolution that represents it
        /// </summary>
        private void syncInstruments()
        {
            // set the indeces of the instrument panels based on the current instrument in our category panel
            int ind = this.CategoryPanel.InstrumentIndex / 8 * 8;

            this.CategoryPanel.setEvolution(semKey);

            // Integer division rounds down to a page start. With a CategoryPanel index of 13, ind
            // = 13 / 8 * 8 = 8, so the tiles show 8 to 15, and i % 8 maps 8..15 onto slots 0..7 in
            // order.
            for (int i = ind; i < ind + 8; i++)
            {
                ips[i % 8].InstrumentIndex = i;
                ips[i % 8].setEvolution(semKey);
            }
        }

        private void CategoryPanel_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {

        }
    }
}
