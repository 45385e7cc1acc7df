using System.Windows;

namespace NEATVisuals
{
    /// <summary>
    /// Attached Helper
    /// </summary>
    public class AttachedHelper
    {
        /// <summary>
        /// The kind of flow object an element is tagged as.
        /// </summary>
        public enum UIObjectType
        {
            CenterObject,
            SmallObject
        }

        /// <summary>
        /// This attached height can be set on any DependencyObject; elements without a value read
        /// 100.
        /// </summary>
        public static readonly DependencyProperty FlowObjectHeightProperty =
            DependencyProperty.RegisterAttached( "FlowObjectHeight", typeof(double), typeof(AttachedHelper), new UIPropertyMetadata(100.0));

        /// <summary>
        /// Gets the flow object height.
        /// </summary>
        /// <param name="obj">The obj.</param>
        /// <returns></returns>
        public static double GetFlowObjectHeight(DependencyObject obj)
        {
            // A null obj throws NullReferenceException.
            return (double)obj.GetValue(FlowObjectHeightProperty);
        }

        /// <summary>
        /// Sets the flow object height.
        /// </summary>
        /// <param name="obj">The obj.</param>
        /// <param name="value">The value.</param>
        public static void SetFlowObjectHeight(DependencyObject obj, double value)
        {
            obj.SetValue(FlowObjectHeightProperty, value);
        }


        /// <summary>
        /// Elements that are not tagged read as SmallObject.
        /// </summary>
        public static readonly DependencyProperty FlowObjectTypeProperty =
            DependencyProperty.RegisterAttached("FlowObjectType", typeof(UIObjectType), typeof(AttachedHelper), new UIPropertyMetadata(UIObjectType.SmallObject));

        /// <summary>
        /// Gets the type of the flow object.
        /// </summary>
        /// <param name="obj">The obj.</param>
        /// <returns></returns>
        public static UIObjectType GetFlowObjectType(DependencyObject obj)
        {
            return (UIObjectType)obj.GetValue(FlowObjectTypeProperty);
        }

        /// <summary>
        /// Sets the type of the flow object.
        /// </summary>
        /// <param name="obj">The obj.</param>
        /// <param name="value">The value.</param>
        public static void SetFlowObjectType(DependencyObject obj, UIObjectType value)
        {
            // Setting a value on an element overrides the SmallObject default for that element
            // only.
            obj.SetValue(FlowObjectTypeProperty, value);
        }
        
    }
}
