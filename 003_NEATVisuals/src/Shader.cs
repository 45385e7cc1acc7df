/*
 * Adorner that paints one rectangle over the whole adorned element, sized to its current
 * ActualWidth and ActualHeight. By default the fill is black at half opacity with no outline. The
 * second constructor runs the first and then replaces both the brush and the pen. The adorned
 * element must be a FrameworkElement, or the cast in OnRender throws.
 */
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

using System.Windows.Controls;

namespace NEATVisuals
{
    public class Shader : Adorner
    {
        private SolidColorBrush background;

        private SolidColorBrush Background
        {
            get { return background; }
            set { background = value; }
        }

        private Pen strokeBorder;

        private Pen StrokeBorder
        {
            get { return strokeBorder; }
            set { strokeBorder = value; }
        }

        public Shader(UIElement adornedElement) : base(adornedElement) 
        {
            Background = new SolidColorBrush(System.Windows.Media.Colors.Black);
            // Opacity is set on the brush itself, so only the fill is half transparent.
            Background.Opacity = 0.5;
            StrokeBorder = null;

        }

        public Shader(UIElement adornedElement, SolidColorBrush background, Pen strokeBorder): this(adornedElement)
        {
            Background = background;
            StrokeBorder = strokeBorder;
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            FrameworkElement c = (FrameworkElement) AdornedElement;
            
            Rect r = new Rect(0, 0, c.ActualWidth, c.ActualHeight);
            drawingContext.DrawRectangle(Background, StrokeBorder, r);
        }
    }
}
