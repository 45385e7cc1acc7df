/*
 * Each test gets its own settings and synthesizer rendering to a temporary WAV. They are built in
 * the constructor and released in Dispose. The tests check that chorus, reverb and tuning values
 * read back as set, and that bad tuning requests throw FluidSynthException.
 */
using System;
using System.IO;
using System.Linq;
using FluidSynth;
using Xunit;

namespace FluidSynth.Tests
{
	public class SynthTests : IDisposable
	{
		string wav;
		Settings settings;
		Synthesizer synth;

		public SynthTests()
		{
			settings = Render.FileSettings(out wav);
			synth = new Synthesizer(settings);
		}

		public void Dispose()
		{
			// The synth is disposed before the settings it was created from, and the WAV is
			// deleted only after both are released.
			synth.Dispose();
			settings.Dispose();
			File.Delete(wav);
		}

		[Fact]
		public void ChorusAndReverbReadBackWhatWasSet()
		{
			synth.Chorus.Set(5, 2.0, 0.5, 8.0, ChorusModulation.Triangle);
			// Speed is changed after Set, so the read-back shows that one property overrides the
			// value Set gave it.
			synth.Chorus.Speed = 1.5;
			Assert.Equal(5, synth.Chorus.VoiceCount);
			Assert.Equal(2.0, synth.Chorus.Level, 5);
			Assert.Equal(1.5, synth.Chorus.Speed, 5);
			Assert.Equal(8.0, synth.Chorus.Depth, 5);
			Assert.Equal(ChorusModulation.Triangle, synth.Chorus.Modulation);

			synth.Reverb.Set(0.6, 0.3, 20.0, 0.7);
			synth.Reverb.Width = 50.0;
			Assert.Equal(0.6, synth.Reverb.Roomsize, 5);
			Assert.Equal(0.3, synth.Reverb.Damping, 5);
			Assert.Equal(50.0, synth.Reverb.Width, 5);
			Assert.Equal(0.7, synth.Reverb.Level, 5);
		}

		[Fact]
		public void TuningIsCreatedSelectedAndRead()
		{
			// Key k is tuned to k × 100 + 10 cents, for example key 60 to 6010, ten cents above
			// equal temperament.
			double[] pitch = Enumerable.Range(0, 128).Select(k => k * 100.0 + 10).ToArray();
			synth.Tuning.CreateKeyTuning(1, 2, "stretched", pitch);
			synth.Tuning.SelectTuning(0, 1, 2);
			synth.Tuning.GetTuning(1, 2, out string name, out double[] read);
			Assert.Equal("stretched", name);
			Assert.Equal(pitch, read);
			Assert.Contains(synth.Tuning.ListTunings(), t => t.bank == 1 && t.preset == 2);
		}

		[Fact]
		public void TuningFailuresThrow()
		{
			// Bank 3, preset 4 was never created on this fresh synth.
			Assert.Throws<FluidSynthException>(() => synth.Tuning.GetTuning(3, 4, out string name, out double[] pitch));
			// The synth has 16 MIDI channels.
			Assert.Throws<FluidSynthException>(() => synth.Tuning.SelectTuning(99, 0, 0));
		}
	}
}
