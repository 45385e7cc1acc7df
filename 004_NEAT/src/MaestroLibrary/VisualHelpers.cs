/*
 * Captures the mouse to an element and releases it once the dispatcher reaches ApplicationIdle
 * priority, after pending higher-priority work such as input and rendering.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Markup;
using System.Windows.Threading;

using PrinoZa.Base;

namespace MaestroLibrary
{
    public static class VisualHelpers
    {

        public static void IgnoreMouseForTime(System.Windows.UIElement ui)
        {
            ui.CaptureMouse();
            NullMethodHandler releaseCapture = () => { ui.ReleaseMouseCapture(); };
            ui.Dispatcher.BeginInvoke(releaseCapture, DispatcherPriority.ApplicationIdle, null);
            
        }
    }
}
