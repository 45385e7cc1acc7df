using System.Xml.Serialization;

using PrinoZa.Base;

namespace PrinoZa.Interfaces {
    //---------------------------------------------------------
    // interfaces for Data Displaying
    //---------------------------------------------------------
    public interface iPairingDisplay : iKeyObject {
        /// <summary>
        /// rewindValue is non-zero when the renderer thread has been updated and drawing must step
        /// back.
        /// </summary>
        void redrawRequested (iPairingData ipd, double rewindValue); // rewind isn't 0 in cases where we have updated the renderer thread
        void dataCacheCleared (iPairingData ipd);
        void tickClock (iPairingData ipd, double locationInSong, double totalTicks);
        /// <summary>
        /// Asks the display to drop the data items with these keys.
        /// </summary>
        void removeData (IntList dataToRemove);
    }
}
