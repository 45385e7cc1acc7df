/*
 * Declares three enums with explicit values starting at zero, for transform group order, display
 * style and data source kind.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;

namespace NEATVisuals
{
    public enum GroupOrdering
    {
        Translate = 0,
        Rotate = 1,
        Scale = 2,
        /// <summary>
        /// Total equals the count of the three transform entries above it.
        /// </summary>
        Total = 3
    }
    public enum DisplayTypes
    {
        Ticks = 0,
        StaffNotation = 1,
        Minimalist = 2
    }
    public enum DataTypes
    {
        Evolution = 0,
        Conductor = 1,
        Midi = 2
    }
}
