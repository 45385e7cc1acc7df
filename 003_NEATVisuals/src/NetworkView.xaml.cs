/*
 * Shows a modal view of one genome's pitch and rhythm networks in two graph layouts. Setting
 * GenomeIDToView clears both layouts. It then rebuilds PitchGraph and RhythmGraph through the
 * GraphConverter resource, which finds the genome by key in the output manager. The layout
 * algorithm name steps through a fixed list. Like the graphs, it is announced through
 * PropertyChanged so bindings update. Releasing the mouse on the outer border hides the dialog,
 * and releases inside the grid border are marked handled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using MaestroLibrary.MasterManagers;
using NEAT.Genetics;
using System.ComponentModel;
using PrinoZa;

namespace NEATVisuals
{
    /// <summary>
    /// Interaction logic for NetworkView.xaml
    /// </summary>
    public partial class MaestroNetworkView : ModalBase, INotifyPropertyChanged
    {

        string layoutAlgorithmType;
        MaestroGraph pitchGraph;
        MaestroGraph rhythmGraph;
        int count = 0;

        /// <summary>
        /// The default is -1. WPF calls genomeIDChange only when the value actually changes, so
        /// setting the same ID again does not rebuild the graphs.
        /// </summary>
        public static readonly DependencyProperty GenomeIDToViewProperty = DependencyProperty.Register("GenomeIDToView", typeof(int), typeof(MaestroNetworkView), new UIPropertyMetadata(-1, genomeIDChange));

        public int GenomeIDToView
        {

            get { return (int)GetValue(GenomeIDToViewProperty); }
            set
            {
                SetValue(GenomeIDToViewProperty, value);
                }
        }
        private static void genomeIDChange(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            MaestroNetworkView nView = d as MaestroNetworkView;
            if (nView != null)
            {
                nView.swapGraph((int)e.NewValue);
            }
        }
        private void swapGraph(int id)
        {
            // The old vertex and edge controls are removed before the new graphs are assigned, so
            // none from the previous genome remain.
            pitchLayout.RemoveElements();
            rhythmLayout.RemoveElements();
            
            MaestroIDConvert mic = (MaestroIDConvert)TryFindResource("GraphConverter");
            // The converter parameter chooses which of the genome's networks becomes the graph.
            PitchGraph = (MaestroGraph)mic.Convert(id, typeof(MaestroGraph), GenotypeNetworkType.Pitch, System.Globalization.CultureInfo.CurrentCulture);
            RhythmGraph = (MaestroGraph)mic.Convert(id, typeof(MaestroGraph), GenotypeNetworkType.Rhythm, System.Globalization.CultureInfo.CurrentCulture);
        }

        List<string> layoutAlgorithmTypes = new List<string>();
        List<string> layoutOptions = new List<string>()
        {
            "EfficientSugiyama",
            "Tree",
            "BoundedFR",
            "Circular",
            "CompoundFDP",
            "FR",
            "ISOM",
            "KK",
            "LinLog"
            
        };

        int layoutIx = -1;
        public MaestroNetworkView()
        {
            InitializeComponent();
            // Starting from -1 and stepping by 1 selects index 0, EfficientSugiyama, as the first
            // layout.
            cycleLayoutTypes(1);
           
        }

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {

            // The graph grid takes three quarters of the view in each dimension, so 800 by 600
            // gives 600 by 450.
            NetworkViewGrid.Width = 0.75 * sizeInfo.NewSize.Width;
            NetworkViewGrid.Height = 0.75 * sizeInfo.NewSize.Height;

            base.OnRenderSizeChanged(sizeInfo);
        }

        public void cycleLayoutTypes(int direction)
        {
            // The index wraps both ways. With 9 options, stepping -1 from 0 gives -1, then 8, and
            // stepping +1 from 8 gives 9, then 0. Steps no larger than the list length wrap
            // correctly.
            layoutIx += direction;
            if (layoutIx < 0)
                layoutIx += layoutOptions.Count;
            layoutIx %= layoutOptions.Count;
            LayoutAlgorithmType = layoutOptions[layoutIx];
        }

        public List<string> LayoutAlgorithmTypes { get { return layoutAlgorithmTypes; } }
        public string LayoutAlgorithmType
        {
            get { return layoutAlgorithmType; }
            set
            {
                layoutAlgorithmType = value;
                NotifyPropertyChanged("LayoutAlgorithmType");
            }
        }
        public MaestroGraph PitchGraph 
        {
            get { return pitchGraph; }
            set
            {
                pitchGraph = value;
                NotifyPropertyChanged("PitchGraph");
            }
        }
        public MaestroGraph RhythmGraph
        {
            get { return rhythmGraph; }
            set
            {
                rhythmGraph = value;
                NotifyPropertyChanged("RhythmGraph");
        }
        }
        public event PropertyChangedEventHandler PropertyChanged;
        private void NotifyPropertyChanged(String info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

        private void Border_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {

            HideHandlerDialog();
        }

        private void GridBorder_LeftMouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {

            e.Handled = true;
        }

      
    }
    public class MaestroIDConvert : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Values that are not ints pass through unchanged. An int is used as a genome key, and
            // the parameter must be a GenotypeNetworkType.
            if (value is int)
            {
                return MaestroQuickConvert.GraphFromGenome(MasterOutputManager.SharedOutputManager.GenotypeFromKey((int)value), (GenotypeNetworkType)parameter);
            }
            else
                return value;
        }
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException("Don't plan on converting from a MaestroGraph to a key. No reason for that!");
        }
    
    }
}
