using System;
using System.Windows.Media;
using System.Windows.Threading;

namespace NEAT.Utilities
{
	/// <summary>
    /// This generates random pleasing colors. 
	/// </summary>
	public class RandomPastelColorGenerator
	{
		/// <summary>
		/// Standard random color generator constructor with a general seed of 2.
		/// </summary>
		public RandomPastelColorGenerator()
		{
			// A fixed seed gives the same colour sequence on every run.
			rSeed = 2;
			_random = new Random(rSeed);
		}

		/// <summary>
		/// The seed used to generate the color sequence.
		/// </summary>
		/// <remarks>Getting a random color generator with a specific seed can be used to ensure a consistent color wheel.</remarks>
		public int RandomSeed
		{
			get { return rSeed; }
			set
			{
				rSeed = value;
                _random = new Random(rSeed);

                // The stream is advanced by the number of draws made so far, so the next colour
                // comes from the same position in the new seed's sequence.
                for (int x = 0; x < nextCalls; x++)
					_random.Next();
			}
        }

		/// <summary>
		/// Get the next random brush (includes a freeze operation)
		/// </summary>
		/// <returns>Returns a randomly generated pastel color.</returns>
		public SolidColorBrush GetNextBrush()
		{
			SolidColorBrush brush = new SolidColorBrush(GetNext());

			// Needed because we will use this object for DataBinding to UI
			// Read more about Freeze() here: http://msdn2.microsoft.com/en-us/library/ms747437.aspx
			brush.Freeze();

			return brush;
		}

		/// <summary>
		/// Get the next random color
		/// </summary>
		/// <returns>Returns a randomly generated pastel color.</returns>
		public Color GetNext()
		{
			byte[] rgb = new byte[3];

			// The first channel that draws from 223 gets 32..254, and each channel that draws from
			// 32 gets 32..63. shiftIx rotates which channel gets the wide range. With shiftIx 0 it
			// is the first byte, and with 1 it is the third.
			rgb[0] = (byte)(_random.Next(threeIx[shiftIx % 3]) + 32);
			rgb[1] = (byte)(_random.Next(threeIx[(shiftIx + 1) % 3]) + 32);
			rgb[2] = (byte)(_random.Next(threeIx[(shiftIx + 2) % 3]) + 32);

			// Counts raw draws so that a later RandomSeed change can replay up to the same
			// position.
			nextCalls += 3;
			shiftIx++;

			// oh this is not at all MVVM
			return new Color()
			{
				A = 255,

				R = rgb[0],
                B = rgb[1],
				G = rgb[2]
			};
		}

		/** private members **/

		private Random _random;

		private int rSeed;

		private int[] threeIx = { 223, 32, 32 };
		public int shiftIx = 0;
		public int nextCalls = 0;
    }
}
