/*
 * Describes a modal popup by its hosted Control, open state and title, all settable.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;

namespace NEATVisuals.services
{
    public interface IModalDialogPopup
    {
        Control HostedContent { get; set; }
        bool IsOpen { get; set; }
        string Title { get; set; }
    }
}
