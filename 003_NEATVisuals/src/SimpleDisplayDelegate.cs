/*
 * Declares three callback delegate types: one receives a list of strings, one a UI element with an
 * integer genome key, and one a sender with two doubles.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Effects;
using System.Windows.Media.Animation;

using IntervalTreeLib;

using NEAT;
using PrinoZa;
using MaestroLibrary;
using Toub.Sound.Midi;
using MaestroLibrary.Sequencing;

namespace NEATVisuals
{
    public delegate void ListStringDelegate(List<String> stringList);
    public delegate void ViewDelegate(UIElement sender, int genomeKey);
    /// <summary>
    /// Both tick values arrive as doubles, so handlers get fractional positions.
    /// </summary>
    public delegate void ClickDelegate(object sender, double clickTick, double normalTickInSong);
}
