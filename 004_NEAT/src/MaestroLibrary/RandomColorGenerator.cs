/*
 * Hands out frozen brushes whose colours come from a Random seeded with 25, so each run repeats
 * the same colours. Brush caches one brush per key, with key 0 fixed to black. A new key takes the
 * next colour, so the colour a key gets depends on the order in which keys are first requested.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media;


namespace MaestroLibrary
{
    public class RandomColorGenerator
    {
        private readonly Random _random;
        int[] threeIx = { 223, 32, 32 };
        int shiftIx = 0;

        Dictionary<int, SolidColorBrush> brushes = new Dictionary<int,SolidColorBrush>();

        public RandomColorGenerator()
        {
            _random = new Random(25);
            SolidColorBrush c = new SolidColorBrush(Colors.Black);
            c.Freeze();
            brushes.Add(0, c);
        }

        public SolidColorBrush Brush(int i)
        {
            if (brushes.ContainsKey(i) == false)
                brushes.Add(i, GetNextBrush());
            return brushes[i];
        }

        public SolidColorBrush GetNextBrush()
        {
            SolidColorBrush retVal = new SolidColorBrush(GetNext());
            retVal.Freeze();
            return retVal;
        }

        public Color GetNext()
        {
            byte[] bytes = new byte[3];
            // Each channel is Next(limit)+32, so a limit of 223 gives 32..254 and a limit of 32
            // gives 32..63. shiftIx rotates which byte gets the wide range, and bytes 0, 1 and 2
            // land in R, B and G. The first colour therefore leans red, the second green and the
            // third blue.
            bytes[0] = (byte)(_random.Next((threeIx[shiftIx % 3])) + 32);
            bytes[1] = (byte)(_random.Next((threeIx[(shiftIx + 1) % 3])) + 32);
            bytes[2] = (byte)(_random.Next((threeIx[(shiftIx + 2) % 3])) + 32);
            shiftIx++;


            return new Color() { A = 255, R = bytes[0], B = bytes[1], G = bytes[2] };
        }
    }
}
