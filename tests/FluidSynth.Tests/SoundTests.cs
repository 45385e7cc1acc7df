/*
 * Renders notes scheduled through a Sequencer into a WAV file, using Render's file driver, and
 * then measures the peak level. A scheduled note must be heard, and after SilenceNotes and
 * RemoveEvents the end of the file must be silent. The Thread.Sleep calls give the sequencer's
 * clock time to deliver events before everything is disposed.
 */
using System.IO;
using System.Threading;
using FluidSynth;
using FluidSynth.Event;
using Xunit;

namespace FluidSynth.Tests
{
	public class SoundTests
	{
		[Fact]
		public void ScheduledNotesRenderToAnAudibleWav()
		{
			string wav;
			using (var settings = Render.FileSettings(out wav)) {
				using (var synth = new Synthesizer(settings)) {
					var font = synth.LoadSoundfont(Render.Font, true);
					synth.SetSoundfont(0, font);
					using (var seq = new Sequencer(true)) {
						seq.Synthesizer = synth;
						uint now = seq.Tick;
						seq.SendAt(new ProgramChangeEvent(0, 19), now, true, true);
						seq.SendAt(new NoteOnEvent(0, 60, 127), now + 20, true, true);
						seq.SendAt(new NoteOffEvent(0, 60), 400, false, true);
						Thread.Sleep(600);
					}
				}
			}
			// 1000 out of a 16-bit maximum of 32767 counts as clearly audible.
			Assert.True(Render.Peak(wav) > 1000);
			File.Delete(wav);
		}

		[Fact]
		public void PauseSilencesSoundingNotesAndDropsPendingOnes()
		{
			string wav;
			using (var settings = Render.FileSettings(out wav)) {
				settings.SynthReverbActive = false;
				settings.SynthChorusActive = false;
				using (var synth = new Synthesizer(settings)) {
					synth.LoadSoundfont(Render.Font, true);
					using (var seq = new Sequencer(true)) {
						seq.Synthesizer = synth;
						seq.SendAt(new ProgramChangeEvent(0, 19), 0, false, true);
						seq.SendAt(new NoteOnEvent(0, 60, 127), 0, false, true);
						// This note is due at tick 700, later than the pause that follows the 300
						// ms sleep, so RemoveEvents must drop it for the tail to stay silent.
						seq.SendAt(new NoteOnEvent(0, 64, 127), 700, false, true);
						Thread.Sleep(300);
						// As SequencerSoundManager.pauseSound does.
						seq.SilenceNotes(0);
						seq.RemoveEvents();
						Thread.Sleep(900);
					}
				}
			}
			// The WAV starts when the synth is made, not when the notes are sent, so only its last
			// half second is sure to follow the pause.
			double seconds = new FileInfo(wav).Length / 176400.0;
			// 176400 bytes is one second of stereo 16-bit samples at 44.1 kHz (44100 × 2 × 2). The
			// header bytes make the estimate slightly long.
			Assert.True(Render.Peak(wav) > 1000);
			Assert.Equal(0, Render.Peak(wav, seconds - 0.5));
			File.Delete(wav);
		}
	}
}
