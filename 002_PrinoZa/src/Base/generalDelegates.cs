using System;

using PrinoZa.Sequencing;

namespace PrinoZa.Base {
    // PlayInputHandler
    //     - Virtual delegate for updating the UI w/ Library Object information as it plays
    public delegate void PlayInputHandler (BaseLibraryObject lib);

    //------------------------------------------------------------------
    // TickHandler - Delegate used for UpdateFromClock invocations
    //                     Signals a tick from the SongConductor, used
    //                     for updating loaded data and components
    //------------------------------------------------------------------
    public delegate void TickHandler (double songPosition, double totalSongTime);

    /// <summary>
    /// Signature for callbacks that take and return nothing.
    /// </summary>
    public delegate void NullMethodHandler ();

    /// <summary>
    /// Signature for callbacks that take one double.
    /// </summary>
    public delegate void NullDoubleMethodHandler (double input);
}
