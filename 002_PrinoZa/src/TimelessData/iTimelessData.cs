using System.Collections.Generic;
using System.Xml.Serialization;
using IntervalTreeLib;

using PrinoZa.Base;
using PrinoZa.Interfaces;
using PrinoZa.IntervalTrees;
using PrinoZa.Midi;

namespace PrinoZa.TimelessData {
    /// <summary>
    /// A keyed piece of musical data that is independent of song timing, can pair with displays,
    /// receives ticks and serialises to XML.
    /// </summary>
    public interface iTimelessData : iKeyObject, iPairingData, iPlaybackHandler, IXmlSerializable {
        GenotypeNetworkType NetworkType {
            get;
        }

        List<int> UsedChannels {
            get;
        }

        MidiInfo ChannelInformation {
            get;
        }

        /// <summary>
        /// Returns the events in the tick range startTick to endTick for the given key, against a
        /// song of totalTickCount ticks.
        /// </summary>
        EventIntervalList timelessIntervalOutputs(int semKey, double totalTickCount, double startTick, double endTick);

		double TotalTickLength {
			get;
		}
        
		/// <summary>
		/// Returns the event lists offset by offsetTick between start and end, using the supplied
		/// tempo tree.
		/// </summary>
		List<EventIntervalList> zeroedTimelessIntervalOutputs(double offsetTick, double start, double end, TempoIntervalTree crushedTempo);
        DataType DataType {
            get;
        }

        string DataIdentifier {
            get;
        }

        // TYPICAL TIMELESS DATA IMPLEMENTATION - in many cases but not all of an iTimelessData object, we're
        // going to inherit the "IntervalTree" structure which can be queried for  real-time up to date
        // values for the object.  There are cases where this isn't the case, and iTimelessData objects 
        // might need to be queried on time.
        Interval<NoteEvent, double> timelessDataAtPoint(double componentStart, double queryPoint);

    }
}
