// Stand-in for the unavailable GraphSharp.Controls library, written from this repo's callers
// (MaestroGraphLayout and NetworkView.xaml). Only the members they use; the layout itself is
// done by the GraphShape package.
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using GraphShape.Algorithms.Layout;
using QuikGraph;

namespace GraphSharp.Controls
{
    /// <summary>
    /// Canvas that shows a graph: one control per vertex (a label with the vertex text) and one
    /// per edge (a line between the two vertex centres), placed by the GraphShape layout algorithm
    /// named by LayoutAlgorithmType.
    /// </summary>
    public class GraphLayout<TVertex, TEdge, TGraph> : Canvas
        where TVertex : class
        where TEdge : IEdge<TVertex>
        where TGraph : class, IBidirectionalGraph<TVertex, TEdge>
    {
        public static readonly DependencyProperty GraphProperty = DependencyProperty.Register(
            "Graph", typeof(TGraph), typeof(GraphLayout<TVertex, TEdge, TGraph>),
            new PropertyMetadata(null, (d, e) => ((GraphLayout<TVertex, TEdge, TGraph>)d).OnGraphChanged()));

        public static readonly DependencyProperty LayoutAlgorithmTypeProperty = DependencyProperty.Register(
            "LayoutAlgorithmType", typeof(string), typeof(GraphLayout<TVertex, TEdge, TGraph>),
            new PropertyMetadata(null, (d, e) => ((GraphLayout<TVertex, TEdge, TGraph>)d).Layout(false)));

        protected Dictionary<TVertex, Control> _vertexControls = new Dictionary<TVertex, Control>();
        protected Dictionary<TEdge, Control> _edgeControls = new Dictionary<TEdge, Control>();

        public TGraph Graph
        {
            get { return (TGraph)GetValue(GraphProperty); }
            set { SetValue(GraphProperty, value); }
        }

        public string LayoutAlgorithmType
        {
            get { return (string)GetValue(LayoutAlgorithmTypeProperty); }
            set { SetValue(LayoutAlgorithmTypeProperty, value); }
        }

        /// <summary>
        /// Replaces all controls with ones for the new graph, then lays them out.
        /// </summary>
        private void OnGraphChanged()
        {
            RemoveAllGraphElement();
            TGraph graph = Graph;
            if (graph != null)
            {
                foreach (TVertex vertex in graph.Vertices)
                {
                    Control vertexControl = new Label { Content = vertex, Background = Brushes.White, BorderBrush = Brushes.Black, BorderThickness = new Thickness(1) };
                    SetZIndex(vertexControl, 1);
                    _vertexControls.Add(vertex, vertexControl);
                    Children.Add(vertexControl);
                    RunCreationTransition(vertexControl);
                }
                foreach (TEdge edge in graph.Edges)
                {
                    Control edgeControl = new ContentControl { Content = new Line { Stroke = Brushes.Gray, StrokeThickness = 1 } };
                    _edgeControls.Add(edge, edgeControl);
                    Children.Add(edgeControl);
                    RunCreationTransition(edgeControl);
                }
            }
            Layout(false);
        }

        protected void RemoveAllGraphElement()
        {
            foreach (TVertex vertex in _vertexControls.Keys.ToList())
                RemoveVertexControl(vertex);
            foreach (TEdge edge in _edgeControls.Keys.ToList())
                RemoveEdgeControl(edge);
        }

        protected virtual void RemoveVertexControl(TVertex vertex)
        {
            RunDestructionTransition(_vertexControls[vertex], false);
            _vertexControls.Remove(vertex);
        }

        protected virtual void RemoveEdgeControl(TEdge edge)
        {
            RunDestructionTransition(_edgeControls[edge], false);
            _edgeControls.Remove(edge);
        }

        /// <summary>
        /// No animation: the control simply appears.
        /// </summary>
        protected virtual void RunCreationTransition(Control control)
        {
        }

        /// <summary>
        /// No animation: the control is taken off the canvas unless dontRemoveAfter is set.
        /// </summary>
        protected virtual void RunDestructionTransition(Control control, bool dontRemoveAfter)
        {
            if (!dontRemoveAfter)
                Children.Remove(control);
        }

        /// <summary>
        /// Runs the named GraphShape algorithm ("EfficientSugiyama" runs GraphShape's Sugiyama) on
        /// the measured vertex sizes and moves the controls; an unknown name leaves them in place.
        /// </summary>
        protected virtual void Layout(bool continueLayout)
        {
            TGraph graph = Graph;
            if (graph == null || _vertexControls.Count == 0 || LayoutAlgorithmType == null)
                return;

            var factory = new StandardLayoutAlgorithmFactory<TVertex, TEdge, TGraph>();
            string algorithmType = LayoutAlgorithmType == "EfficientSugiyama" ? "Sugiyama" : LayoutAlgorithmType;
            if (!factory.IsValidAlgorithm(algorithmType))
                return;

            var sizes = new Dictionary<TVertex, GraphShape.Size>();
            var positions = new Dictionary<TVertex, GraphShape.Point>();
            foreach (var pair in _vertexControls)
            {
                pair.Value.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                sizes[pair.Key] = new GraphShape.Size(pair.Value.DesiredSize.Width, pair.Value.DesiredSize.Height);
            }

            var context = new LayoutContext<TVertex, TEdge, TGraph>(graph, positions, sizes, LayoutMode.Simple);
            var algorithm = factory.CreateAlgorithm(algorithmType, context, factory.CreateParameters(algorithmType, null));
            algorithm.Compute();

            // Positions are vertex centres; shift them so the top-left vertex edge is at 0,0.
            var centres = algorithm.VerticesPositions;
            double minX = centres.Min(p => p.Value.X - sizes[p.Key].Width / 2);
            double minY = centres.Min(p => p.Value.Y - sizes[p.Key].Height / 2);
            foreach (var pair in centres)
            {
                Control vertexControl = _vertexControls[pair.Key];
                SetLeft(vertexControl, pair.Value.X - sizes[pair.Key].Width / 2 - minX);
                SetTop(vertexControl, pair.Value.Y - sizes[pair.Key].Height / 2 - minY);
            }
            foreach (var pair in _edgeControls)
            {
                Line line = (Line)((ContentControl)pair.Value).Content;
                GraphShape.Point source = centres[pair.Key.Source];
                GraphShape.Point target = centres[pair.Key.Target];
                line.X1 = source.X - minX;
                line.Y1 = source.Y - minY;
                line.X2 = target.X - minX;
                line.Y2 = target.Y - minY;
            }
        }
    }
}
