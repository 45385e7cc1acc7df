/*
 * Clips the border's child to a rounded rectangle that follows the inner edge of the border,
 * recomputing it before every render. When the child is replaced, the previous child gets back the
 * local Clip value it had before it was added.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace NEATVisuals
{
    public class ClippingBorder : Border
    {
        protected override void OnRender(DrawingContext dc)
        {
            OnApplyChildClip();
            base.OnRender(dc);
        }

        public override UIElement Child
        {
            get { return base.Child; }
            set
            {
                if (Child != value)
                {
                    if (Child != null)
                        Child.SetValue(UIElement.ClipProperty, _oldClip);

                    if (value != null)
                        _oldClip = value.ReadLocalValue(UIElement.ClipProperty);
                    else
                        _oldClip = null;

                    base.Child = value;
                }
            }
        }

        protected virtual void OnApplyChildClip()
        {
            UIElement child = Child;

            if (child != null)
            {
                // One radius is used for all corners: the top-left outer radius minus half the
                // left thickness, so radius 10 with thickness 4 gives 8. Max stops it going below
                // zero.
                _clipRect.RadiusX
                    = _clipRect.RadiusY
                    = Math.Max(0.0, CornerRadius.TopLeft - BorderThickness.Left * 0.5);
                _clipRect.Rect = new Rect(Child.RenderSize);
                child.Clip = _clipRect;
            }
        }

        private RectangleGeometry _clipRect = new RectangleGeometry();
        private object _oldClip;
    }
}
