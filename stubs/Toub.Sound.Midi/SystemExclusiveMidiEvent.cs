// Stand-in for the unavailable Toub.Sound.Midi library, written from this repo's callers.
using System.IO;
using NA = NAudio.Midi;

namespace Toub.Sound.Midi
{
    /// <summary>
    /// A system exclusive message. Data is the whole message as sent to a device, starting with
    /// 0xF0 and normally ending with 0xF7.
    /// </summary>
    public class SystemExclusiveMidiEvent : MidiEvent
    {
        public SystemExclusiveMidiEvent(long deltaTime, byte[] data)
            : base(deltaTime)
        {
            Data = data;
        }

        public byte[] Data { get; private set; }

        internal override NA.MidiEvent ToNAudio(long absoluteTime)
        {
            // A file stores 0xF0, the length of the rest, then the rest.
            int skip = Data.Length > 0 && Data[0] == 0xF0 ? 1 : 0;
            byte[] body = new byte[Data.Length - skip];
            System.Array.Copy(Data, skip, body, 0, body.Length);
            return new SysexWriter(absoluteTime, body);
        }

        /// <summary>
        /// NAudio offers no public way to build a sysex event, so this one writes the file form
        /// itself.
        /// </summary>
        private sealed class SysexWriter : NA.MidiEvent
        {
            private readonly byte[] body;

            public SysexWriter(long absoluteTime, byte[] body)
                : base(absoluteTime, 1, NA.MidiCommandCode.Sysex)
            {
                this.body = body;
            }

            public override void Export(ref long absoluteTime, BinaryWriter writer)
            {
                // Writes the delta time and the 0xF0 status byte.
                base.Export(ref absoluteTime, writer);
                WriteVarInt(writer, body.Length);
                writer.Write(body);
            }
        }
    }
}
