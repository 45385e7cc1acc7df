using System;
using System.IO;
using FluidSynth;

namespace FluidSynth.Tests
{
	// Settings whose audio driver renders to a temporary WAV file, and a reader of its peak.
	static class Render
	{
		public const string Font = "/usr/share/sounds/sf2/TimGM6mb.sf2";

		public static Settings FileSettings(out string wav)
		{
			wav = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".wav");
			var settings = new Settings();
			settings.AudioDriver = "file";
			settings.AudioFileName = wav;
			settings.AudioFileType = "wav";
			return settings;
		}

		// Largest absolute 16-bit sample in [from, to) seconds of the stereo 44.1 kHz data chunk.
		public static int Peak(string wav, double from = 0, double to = double.MaxValue)
		{
			byte[] b = File.ReadAllBytes(wav);
			int data = 12;
			while (BitConverter.ToInt32(b, data) != 0x61746164) // "data"
				data += 8 + BitConverter.ToInt32(b, data + 4);
			data += 8;
			long start = data + (long)(from * 44100) * 4;
			long end = Math.Min(b.Length, data + (long)Math.Min(to * 44100 * 4, b.Length));
			int peak = 0;
			for (long i = start; i + 1 < end; i += 2)
				peak = Math.Max(peak, Math.Abs((int)BitConverter.ToInt16(b, (int)i)));
			return peak;
		}
	}
}
