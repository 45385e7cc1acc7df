// Stand-in for the unavailable Toub.Sound.Midi library, written from this repo's callers.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using NA = NAudio.Midi;

namespace Toub.Sound.Midi
{
    /// <summary>
    /// A standard MIDI file in memory: its format (0, 1 or 2), its division (ticks per quarter
    /// note) and its tracks. Files are read and written through NAudio.Midi.
    /// </summary>
    public class MidiSequence : IEnumerable
    {
        private readonly List<MidiTrack> tracks = new List<MidiTrack>();

        public MidiSequence(int format, int division)
        {
            Format = format;
            Division = division;
        }

        public int Format { get; }

        public int Division { get; }

        public int NumberOfTracks
        {
            get { return tracks.Count; }
        }

        public void AddTrack(MidiTrack track)
        {
            tracks.Add(track);
        }

        /// <summary>
        /// The tracks in file order, as a new array.
        /// </summary>
        public MidiTrack[] GetTracks()
        {
            return tracks.ToArray();
        }

        public IEnumerator GetEnumerator()
        {
            return tracks.GetEnumerator();
        }

        /// <summary>
        /// Reads a standard MIDI file. Each event's delta time is taken from the absolute times
        /// NAudio reads, and channels 1 to 16 become 0 to 15.
        /// </summary>
        public static MidiSequence Import(string path)
        {
            // Without strict checking, so files with unpaired note ons still load.
            NA.MidiFile file = new NA.MidiFile(path, false);
            MidiSequence sequence = new MidiSequence(file.FileFormat, file.DeltaTicksPerQuarterNote);

            for (int i = 0; i < file.Tracks; i++)
            {
                MidiTrack track = new MidiTrack();
                long lastTime = 0;
                foreach (NA.MidiEvent e in file.Events[i])
                {
                    MidiEvent converted = FromNAudio(e);
                    converted.DeltaTime = e.AbsoluteTime - lastTime;
                    lastTime = e.AbsoluteTime;
                    track.Events.Add(converted);
                }
                sequence.AddTrack(track);
            }

            return sequence;
        }

        /// <summary>
        /// Writes the sequence as a standard MIDI file, summing delta times into absolute times and
        /// turning channels 0 to 15 into NAudio's 1 to 16.
        /// </summary>
        public void Save(string path)
        {
            NA.MidiEventCollection file = new NA.MidiEventCollection(Format, Division);

            foreach (MidiTrack track in tracks)
            {
                IList<NA.MidiEvent> written = file.AddTrack();
                long time = 0;
                foreach (MidiEvent e in track.Events)
                {
                    time += e.DeltaTime;
                    written.Add(e.ToNAudio(time));
                }
                if (track.RequireEndOfTrack && !track.HasEndOfTrack)
                    written.Add(new EndOfTrack(0).ToNAudio(time));
            }

            // PrepareForExport is left out on purpose: it re-sorts events and drops tracks.
            NA.MidiFile.Export(path, file);
        }

        /// <summary>
        /// The event of this library for one NAudio event. DeltaTime is left 0 for the caller.
        /// </summary>
        private static MidiEvent FromNAudio(NA.MidiEvent e)
        {
            if (e is NA.NoteEvent)
            {
                NA.NoteEvent note = (NA.NoteEvent)e;
                byte channel = (byte)(note.Channel - 1);
                switch (e.CommandCode)
                {
                    // A note on with velocity 0 stays a NoteOn; callers read it as a note end.
                    case NA.MidiCommandCode.NoteOn:
                        return new NoteOn(0, channel, (byte)note.NoteNumber, (byte)note.Velocity);
                    case NA.MidiCommandCode.NoteOff:
                        return new NoteOff(0, channel, (byte)note.NoteNumber, (byte)note.Velocity);
                    case NA.MidiCommandCode.KeyAfterTouch:
                        return new Aftertouch(0, channel, (byte)note.NoteNumber, (byte)note.Velocity);
                }
            }
            else if (e is NA.ControlChangeEvent)
            {
                NA.ControlChangeEvent cc = (NA.ControlChangeEvent)e;
                return new Controller(0, (byte)(e.Channel - 1), (byte)cc.Controller, (byte)cc.ControllerValue);
            }
            else if (e is NA.PatchChangeEvent)
                return new ProgramChange(0, (byte)(e.Channel - 1), (byte)((NA.PatchChangeEvent)e).Patch);
            else if (e is NA.ChannelAfterTouchEvent)
                return new ChannelPressure(0, (byte)(e.Channel - 1), (byte)((NA.ChannelAfterTouchEvent)e).AfterTouchPressure);
            else if (e is NA.PitchWheelChangeEvent)
            {
                int pitch = ((NA.PitchWheelChangeEvent)e).Pitch;
                return new PitchWheel(0, (byte)(e.Channel - 1), (byte)((pitch >> 7) & 0x7F), (byte)(pitch & 0x7F));
            }
            else if (e is NA.SysexEvent)
                return SysexFromNAudio(e);
            else if (e is NA.MetaEvent)
                return MetaFromNAudio((NA.MetaEvent)e);

            throw new NotSupportedException("MIDI event " + e.CommandCode + " at tick " + e.AbsoluteTime + " is not supported.");
        }

        private static MidiEvent MetaFromNAudio(NA.MetaEvent e)
        {
            byte id = (byte)e.MetaEventType;

            if (e is NA.TextEvent)
            {
                string text = ((NA.TextEvent)e).Text;
                switch (e.MetaEventType)
                {
                    case NA.MetaEventType.TextEvent: return new Text(0, text);
                    case NA.MetaEventType.Copyright: return new Copyright(0, text);
                    case NA.MetaEventType.SequenceTrackName: return new SequenceTrackName(0, text);
                    case NA.MetaEventType.TrackInstrumentName: return new Instrument(0, text);
                    case NA.MetaEventType.Lyric: return new Lyric(0, text);
                    case NA.MetaEventType.Marker: return new Marker(0, text);
                    case NA.MetaEventType.CuePoint: return new CuePoint(0, text);
                    case NA.MetaEventType.ProgramName: return new ProgramName(0, text);
                    case NA.MetaEventType.DeviceName: return new DeviceName(0, text);
                }
                return new UnknownMetaMidiEvent(0, id, ((NA.TextEvent)e).Data);
            }
            if (e is NA.TempoEvent)
                return new Tempo(0, ((NA.TempoEvent)e).MicrosecondsPerQuarterNote);
            if (e is NA.TimeSignatureEvent)
            {
                NA.TimeSignatureEvent ts = (NA.TimeSignatureEvent)e;
                return new TimeSignature(0, (byte)ts.Numerator, (byte)ts.Denominator,
                    (byte)ts.TicksInMetronomeClick, (byte)ts.No32ndNotesInQuarterNote);
            }
            if (e is NA.KeySignatureEvent)
            {
                NA.KeySignatureEvent ks = (NA.KeySignatureEvent)e;
                return new KeySignature(0, (Key)(sbyte)ks.SharpsFlats, (Tonality)ks.MajorMinor);
            }
            if (e is NA.SmpteOffsetEvent)
            {
                NA.SmpteOffsetEvent so = (NA.SmpteOffsetEvent)e;
                return new SMPTEOffset(0, (byte)so.Hours, (byte)so.Minutes, (byte)so.Seconds, (byte)so.Frames, (byte)so.SubFrames);
            }
            if (e is NA.SequencerSpecificEvent)
                return new Proprietary(0, ((NA.SequencerSpecificEvent)e).Data);
            if (e.MetaEventType == NA.MetaEventType.EndTrack)
                return new EndOfTrack(0);

            // RawMetaEvent (channel prefix, port and unknown types) and the sequence number, which
            // NAudio gives no getter for, are read from the bytes the event writes.
            byte[] data = e is NA.RawMetaEvent ? ((NA.RawMetaEvent)e).Data : MetaData(e);
            switch (e.MetaEventType)
            {
                case NA.MetaEventType.TrackSequenceNumber:
                    if (data.Length == 2)
                        return new SequenceNumber(0, (data[0] << 8) | data[1]);
                    break;
                case NA.MetaEventType.MidiChannel:
                    if (data.Length == 1)
                        return new ChannelPrefix(0, data[0]);
                    break;
                case NA.MetaEventType.MidiPort:
                    if (data.Length == 1)
                        return new MidiPort(0, data[0]);
                    break;
            }
            return new UnknownMetaMidiEvent(0, id, data);
        }

        /// <summary>
        /// The data bytes of a meta event: what follows 0xFF, the type byte and the length.
        /// </summary>
        private static byte[] MetaData(NA.MetaEvent e)
        {
            BinaryReader reader = ExportedBytes(e);
            reader.ReadByte();
            reader.ReadByte();
            int length = NA.MidiEvent.ReadVarInt(reader);
            return reader.ReadBytes(length);
        }

        /// <summary>
        /// NAudio keeps a sysex event's data private, so it is taken from the bytes the event
        /// writes: 0xF0, the length, the rest. The result holds 0xF0 and the rest.
        /// </summary>
        private static MidiEvent SysexFromNAudio(NA.MidiEvent e)
        {
            BinaryReader reader = ExportedBytes(e);
            reader.ReadByte();
            NA.MidiEvent.ReadVarInt(reader);
            MemoryStream rest = new MemoryStream();
            rest.WriteByte(0xF0);
            reader.BaseStream.CopyTo(rest);
            return new SystemExclusiveMidiEvent(0, rest.ToArray());
        }

        /// <summary>
        /// The bytes NAudio writes for one event, positioned after its (zero) delta time.
        /// </summary>
        private static BinaryReader ExportedBytes(NA.MidiEvent e)
        {
            MemoryStream stream = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(stream);
            long time = e.AbsoluteTime;
            e.Export(ref time, writer);
            writer.Flush();
            stream.Position = 0;
            BinaryReader reader = new BinaryReader(stream);
            NA.MidiEvent.ReadVarInt(reader);
            return reader;
        }
    }
}
