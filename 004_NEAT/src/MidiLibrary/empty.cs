/*
 * Declares an empty class with no members in the MidiLibrary namespace.
 */
using MidiLibrary.MusicalInfo;
using MidiLibrary.Helpers;
using Toub.Sound.Midi;

namespace MidiLibrary
{
    public class empty
    {
    }
}
