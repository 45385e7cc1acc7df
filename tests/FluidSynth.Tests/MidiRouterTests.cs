/*
 * Checks that a note rule added to a router built from fresh settings rewrites a note-on before
 * the router raises AcceptedMidiEvent with it.
 */
using FluidSynth;
using Xunit;

namespace FluidSynth.Tests
{
	public class MidiRouterTests
	{
		[Fact]
		public void RuleTransformsEventsOnTheirWay()
		{
			using (var settings = new Settings())
			using (var router = new MidiRouter(settings)) {
				router.ClearRules();
				var rule = new MidiRouterRule();
				// Channel 0..15 moves up one, keys move up an octave.
				rule.SetChannel(0, 15, 1, 1);
				rule.SetParam1(0, 127, 1, 12);
				router.AddRule(rule, MidiRouter.RuleType.Note);
				int channel = -1, key = -1, velocity = -1;
				// The handler copies the forwarded event's fields into locals, so the asserts read
				// what the router passed on, and -1 remains if nothing arrived.
				router.AcceptedMidiEvent += e => { channel = e.Channel; key = e.Key; velocity = e.Velocity; };
				using (var evt = new MidiEvent()) {
					evt.Type = 0x90;
					evt.Channel = 2;
					evt.Key = 60;
					evt.Velocity = 100;
					router.HandleMidiEvent(evt);
				}
				// Traced through the rule: channel 2 × 1 + 1 = 3 and key 60 × 1 + 12 = 72, while
				// velocity has no rule and arrives as sent.
				Assert.Equal(3, channel);
				Assert.Equal(72, key);
				Assert.Equal(100, velocity);
			}
		}
	}
}
