/*
 * Checks the typed properties of Settings. Values read back after being set, and names missing
 * from the library or values out of range throw. The SettingAttribute on each property reports its
 * default, range, hints and options.
 */
using System;
using System.Reflection;
using FluidSynth;
using Xunit;

namespace FluidSynth.Tests
{
	public class SettingsTests
	{
		[Fact]
		public void TypedSettingsReadBackWhatWasSetAndUnknownNamesFail()
		{
			using (var s = new Settings()) {
				s.AudioDriver = "file";
				s.SynthGain = 0.5;
				s.SynthPolyphony = 64;
				s.SynthReverbActive = false;
				Assert.Equal("file", s.AudioDriver);
				Assert.Equal(0.5, s.SynthGain);
				Assert.Equal(64, s.SynthPolyphony);
				Assert.False(s.SynthReverbActive);
				// audio.dsound.device does not exist in this library build.
				Assert.Throws<ArgumentException>(() => s.AudioDirectSoundDevice);
				// Reading a missing setting throws ArgumentException, but writing one throws
				// FluidSynthException, so the two directions fail with different types.
				Assert.Throws<FluidSynthException>(() => s.AudioDirectSoundDevice = "x");
			}
		}

		[Fact]
		public void OutOfRangeValueIsRejected()
		{
			using (var s = new Settings()) {
				// synth.audio-channels ranges 1..128.
				Assert.Throws<FluidSynthException>(() => s.SynthAudioChannels = 256);
			}
		}

		/// <summary>
		/// Finds a property of Settings by name and returns its attribute of type T. It yields null
		/// when the property carries no T attribute.
		/// </summary>
		static T Attr<T>(string property) where T : SettingAttribute
		{
			return typeof(Settings).GetProperty(property).GetCustomAttribute<T>();
		}

		[Fact]
		public void AttributesReportDefaultRangeOptionsAndRealtime()
		{
			var gain = Attr<DoubleSettingAttribute>("SynthGain");
			gain.GetRange(out double min, out double max);
			Assert.Equal(0.2, gain.Default, 6);
			Assert.Equal(0.0, min);
			Assert.Equal(10.0, max);

			var channels = Attr<IntegerSettingAttribute>("SynthMidiChannels");
			channels.GetRange(out int imin, out int imax);
			Assert.Equal(16, channels.Default);
			// The minimum equals the default of 16, so no smaller channel count is accepted.
			Assert.Equal(16, imin);
			Assert.Equal(256, imax);
			// The library flags a setting realtime only once a synth uses that settings object, so
			// the attributes' reference settings report none.
			Assert.False(channels.IsRealtime);

			var reverb = Attr<BooleanSettingAttribute>("SynthReverbActive");
			Assert.True(reverb.Default);
			Assert.True(reverb.Hints.HasFlag(SettingHint.Toggled));

			var driver = Attr<StringSettingAttribute>("AudioDriver");
			Assert.Contains("file", driver.Options);
			Assert.Equal("auto", Attr<StringSettingAttribute>("AudioFileType").Default);
			Assert.True(driver.IsAvailable);
			// This is the same setting whose get and set threw in the first test.
			Assert.False(Attr<StringSettingAttribute>("AudioDirectSoundDevice").IsAvailable);
		}

		[Fact]
		public void OptionsOfAFreeStringSettingThrow()
		{
			// AudioFileName takes free text, so asking for its list of options throws instead of
			// returning one.
			Assert.Throws<InvalidOperationException>(() => Attr<StringSettingAttribute>("AudioFileName").Options);
		}
	}
}
