/*
 * A clickable tile for one instrument index that shows whether an evolution currently uses that
 * instrument. setEvolution stores the evolution key and asks the shared output manager for that
 * evolution's instrument name. It then finds the name's position in InstrumentNames and marks the
 * tile selected when that position equals InstrumentIndex. A click only raises SelectedClick, so
 * the owning view applies the choice.
 */
using System;
using System.Linq;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Input;
using MaestroLibrary.MidiImport;
using MaestroLibrary.MasterManagers;
using PrinoZa.Playback;

namespace NEATVisuals.InstrumentSelection
{
    /// <summary>
    /// Interaction logic for InstrumentPanel.xaml
    /// </summary>
    public partial class InstrumentPanel : UserControl
    {
        public static readonly DependencyProperty IsCurrentlySelectedProperty = DependencyProperty.Register("IsCurrentlySelected", typeof(bool), typeof(InstrumentPanel), new UIPropertyMetadata(false));

        public static readonly DependencyProperty InstrumentIndexProperty = DependencyProperty.Register("InstrumentIndex", typeof(int), typeof(InstrumentPanel), new UIPropertyMetadata(0));

        private int semKey;

        public event EventHandler SelectedClick;

        public InstrumentPanel()
        {
            InitializeComponent();
            // Starts at the first instrument; InstrumentSelect overwrites this before calling
            // setEvolution.
            this.InstrumentIndex = 0;
        }

        public int SingleEvolutionKey
        {
            get
            {
                return semKey;
            }
        }

        /// <summary>
        /// Call this after InstrumentIndex is set, because selection is computed only here and is
        /// not recomputed when InstrumentIndex changes later.
        /// </summary>
        public void setEvolution(int semKey)
        {
            this.semKey = semKey;
            // get the instrument from the selectEvolutionManager
            // determine if we should be the selected instrument
            int instrumentIndex = MaestroLibrary.MidiImport.GeneratorConfiguration.InstrumentNames.IndexOf(MasterOutputManager.SharedOutputManager.instrumentForEvolution(semKey));
            // IndexOf gives -1 when the name is not in the list, so no tile with a non-negative
            // index is selected.
            IsCurrentlySelected = (instrumentIndex == this.InstrumentIndex);
        }

        public bool IsCurrentlySelected
        {
            get { return (bool)GetValue(IsCurrentlySelectedProperty); }
            set { SetValue(IsCurrentlySelectedProperty, value); }
        }


        public int InstrumentIndex
        {
            get { return (int)GetValue(InstrumentIndexProperty); }
            set { SetValue(InstrumentIndexProperty, value); }
        }

        private void SelectClick_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (this.SelectedClick != null)
            {
                // The tile is the sender, so the handler can read its InstrumentIndex and
                // SingleEvolutionKey.
                SelectedClick(this, new EventArgs());
                
            }
            
        }

        private void TestClick_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
        }
    }
}
