/*
 * Defines one method that inserts a LibraryObject and reports the outcome as a bool.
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
    public interface iLibraryDataInserter
    {
        /// <summary>
        /// Callers may omit start and end, which then arrive as -1.
        /// </summary>
        bool insertLibraryData(LibraryObject libObj, double start = -1, double end = -1);
    }
}
