/*
 * Adapts the GraphSharp layout to graphs of node genes joined by connection genes, with empty
 * creation and destruction transitions. RemoveElements removes every vertex and edge control and
 * clears the bound graph. A layout pass with no graph removes all elements before running.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using QuikGraph;
using GraphSharp.Controls;
using NEAT.Genetics;

namespace NEATVisuals
{
    public class MaestroGraphLayout : GraphLayout<NodeGene, ConnectGene, MaestroGraph>
    {
        public void RemoveElements()
        {
            RemoveAllGraphElement();
            Children.Clear();
            SetCurrentValue(GraphProperty, null);
        }
        protected override void RunCreationTransition(Control control)
        {
        }
 
        protected override void RunDestructionTransition(Control control, bool dontRemoveAfter)
        {
        }
        protected override void Layout(bool continueLayout)
        {
            if (Graph == null)
                RemoveAllGraphElement();
 
            base.Layout(continueLayout);
        }

        protected override void RemoveVertexControl(NodeGene vertex)
        {
            _vertexControls.Remove(vertex);
        }
        protected override void RemoveEdgeControl(ConnectGene edge)
        {
            _edgeControls.Remove(edge);
        }
    }
}
