using System.Windows.Controls;

namespace NEATVisuals.InstrumentSelection
{
    /// <summary>
    /// Wrap panel that holds the instrument buttons of InstrumentSelect; rows wrap as in a
    /// WrapPanel and follow the panel's own alignment.
    /// </summary>
    public class AlignableWrapPanel : WrapPanel
    {
    }
}
