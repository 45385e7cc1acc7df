namespace NEAT.MasterManagers
{
    public sealed class Singleton
    {
        /// <summary>
        /// Built once when the type initialises. The private constructor stops any other instance
        /// being made.
        /// </summary>
        private static readonly Singleton instance = new Singleton();

        // Explicit static constructor to tell C# compiler
        // not to mark type as beforefieldinit
        static Singleton()
        {
        }

        private Singleton()
        {
        }

        public static Singleton Instance
        {
            get
            {
                return instance;
            }
        }
    }
}
