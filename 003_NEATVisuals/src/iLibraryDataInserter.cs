using System.Windows;
using System.Windows.Media.Animation;
using System.Windows.Controls;
using System.Windows.Interop;

using NEAT;
using PrinoZa;
using MaestroLibrary;
using MaestroLibrary.ResultTracking;
using PrinoZa.GUI;
using MaestroLibrary.Sequencing;
using NEATVisuals;
using IntervalTreeLib;
using MidiLibrary.Exporting;
using MidiLibrary.Importing;
using Toub.Sound.Midi;
using QuickGraph;

namespace NEATVisuals
{
    /// <summary>
    /// Targets that accept a dragged or chosen library object.
    /// </summary>
    public interface iLibraryDataInserter
    {
        /// <summary>
        /// A start and end of -1 mean no position was given; the result reports whether the insert
        /// happened.
        /// </summary>
        bool insertLibraryData(LibraryObject libObj, double start = -1, double end = -1);
    }
}
