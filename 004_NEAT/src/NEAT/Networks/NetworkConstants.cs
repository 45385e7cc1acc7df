/*
 * Holds the connection-weight limit, 2.0, through a public, writable static field.
 */
namespace NEAT.Networks
{
    public class NetworkConstants
    {
        public static double MaxConnectionWeight { get { return maxConnectionWeight; } }
        public static double maxConnectionWeight = 2.0;

        public NetworkConstants()
        {
        }
    }
}
