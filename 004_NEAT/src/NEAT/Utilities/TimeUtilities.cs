/*
 * Time helpers: intervalCalc divides a span into resolution steps rounded to five decimals, and
 * centerCalc returns half the span's length.
 */
using System;

namespace NEAT.Utilities {
    class TimeUtilities {

        public static Double intervalCalc(double start, double stop, int resolution) {

            return Math.Round(((stop - start) / (double)resolution), 5);

        }

        public static double centerCalc(double start, double stop) {
            return (stop - start) / 2;
        }

    }
}
