/*
 * Receives each playback tick as a position plus the total tick count.
 */
using System.Xml.Serialization;

namespace PrinoZa.Interfaces {
    public interface iPlaybackHandler {
        void tickClock(double playbackPosition, double totalTicks);
    }
}
