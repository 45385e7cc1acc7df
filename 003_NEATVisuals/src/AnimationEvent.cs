using System;
using System.Windows;
using System.Windows.Controls;

namespace NEATVisuals
{
    /// <summary>
    /// Animation event over values of type T. AnimeEventHelper only needs its Canvas lookup.
    /// </summary>
    public class AnimationEvent<T>
    {
        /// <summary>
        /// Reads the Canvas attached property named by canvasProperty ("Left", "Top", "Right" or
        /// "Bottom") from dObject; an unset position gives NaN.
        /// </summary>
        public static object getCanvasProperty(DependencyObject dObject, string canvasProperty)
        {
            switch (canvasProperty)
            {
                case "Left": return dObject.GetValue(Canvas.LeftProperty);
                case "Top": return dObject.GetValue(Canvas.TopProperty);
                case "Right": return dObject.GetValue(Canvas.RightProperty);
                case "Bottom": return dObject.GetValue(Canvas.BottomProperty);
                default: throw new ArgumentException("Not a Canvas property: " + canvasProperty, "canvasProperty");
            }
        }
    }
}
