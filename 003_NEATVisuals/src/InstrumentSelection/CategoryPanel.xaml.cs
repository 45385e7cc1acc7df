/*
 * Lets the user step through instrument categories, each a block of eight consecutive indices in
 * GeneratorConfiguration.InstrumentNames. It also flags whether the displayed block matches the
 * instrument of a given evolution. Left and right clicks move InstrumentIndex to the start of the
 * next or previous block within 0 to 127, and Category reads its label from the current name.
 * setEvolution compares blocks once per call, using the index current at that moment.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using MaestroLibrary.MidiImport;
using MaestroLibrary.MasterManagers;
using MaestroLibrary.FunctionEvaluation;
using MaestroLibrary;
using Toub.Sound.Midi;

namespace NEATVisuals.InstrumentSelection
{
    /// <summary>
    /// Interaction logic for CategoryPanel.xaml
    /// </summary>
    public partial class CategoryPanel : UserControl
    {
        public CategoryPanel()
        {
            InitializeComponent();
            InstrumentIndex = 0;
        }
        public void setEvolution(int semKey)
        {
            this.semKey = semKey;
            int myCat = GeneratorConfiguration.InstrumentNames.IndexOf(MasterOutputManager.SharedOutputManager.instrumentForEvolution(semKey));
            // Integer division groups indices by eight, so 10 and 14 both give 1 and match. A name
            // missing from the list gives IndexOf -1, and -1 / 8 is 0 in C#, which matches the
            // first block.
            IsCurrentlySelected = (myCat / 8 == InstrumentIndex / 8);
        }


        public static readonly DependencyProperty IsCurrentlySelectedProperty
            = DependencyProperty.Register("IsCurrentlySelected", typeof(bool), typeof(CategoryPanel),
        new UIPropertyMetadata(false));

        public bool IsCurrentlySelected
        {
            get { return (bool)GetValue(IsCurrentlySelectedProperty); }
            set
            {
                SetValue(IsCurrentlySelectedProperty, value);
            }
        }
        public string Category
        {
            // Text before the first colon of the current name, or the whole name when it has no
            // colon.
            get { return GeneratorConfiguration.InstrumentNames[InstrumentIndex].Split(':')[0]; }
        }
        private int semKey;

        public static readonly DependencyProperty InstrumentIndexProperty
            = DependencyProperty.Register("InstrumentIndex", typeof(int), typeof(CategoryPanel),
        new UIPropertyMetadata(0));

        public int InstrumentIndex
        {
            get { return (int)GetValue(InstrumentIndexProperty); }
            set { SetValue(InstrumentIndexProperty, value); 
            }
        }

        private void TestClick_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Jumps to the start of the next block and wraps after the last: 13 gives 21 / 8 * 8 =
            // 16, and 120 gives 128 % 128 = 0.
            InstrumentIndex = ((InstrumentIndex + 8) / 8 * 8) % 128;
        }

        private void TestClick_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            // From 13, (13 - 8) / 8 * 8 is 0. From 3, -5 / 8 truncates to 0, so it also lands on
            // 0. From 0, the value -8 is passed to modNegSafe with modulus 128.
            InstrumentIndex = GenotypeActivator.modNegSafe((InstrumentIndex - 8) / 8 * 8, 128);
        }

        public void setInstrument(string currentInstrument)
        {
            // IndexOf returns -1 for a name that is not in the list.
            InstrumentIndex = GeneratorConfiguration.InstrumentNames.IndexOf(currentInstrument);
        }

        public void setInstrument(int instrumentIx)
        {
            InstrumentIndex = instrumentIx;
        }
    }
}
