using System.Xml.Serialization;

namespace PrinoZa.Interfaces {
    //---------------------------------------------------------
    // interfaces for Data Displaying
    //---------------------------------------------------------
    public interface iPairingData : iPlaybackHandler {
        /// <summary>
        /// The int return lets the data side report whether the display was accepted.
        /// </summary>
        int pair(iPairingDisplay ipd); // return type in case we need to disallow 
        void depair(iPairingDisplay ipd);

        /// <summary>
        /// Clears the data's internal cache.
        /// </summary>
        void flashCachedData(); // deletes internal cache
        void redrawData(); // redraws data with some arbitrary degree of change.  (we need to pass in information here)
    }
}
