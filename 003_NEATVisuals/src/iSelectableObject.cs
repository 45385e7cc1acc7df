/*
 * Defines one read-write IsSelected flag so selectable objects can share a common type.
 */
using System.Windows;
using System.Windows.Media.Animation;
using System.Windows.Controls;
using System.Windows.Interop;

using NEAT;
using PrinoZa;
using MaestroLibrary;
using MaestroLibrary.Sequencing;
using NEATVisuals;
using IntervalTreeLib;
using Toub.Sound.Midi;

namespace NEATVisuals
{
    public interface iSelectableObject
    {
        bool IsSelected { get; set; }
    }
}
