namespace MaestroLibrary.MasterManagers
{
    /// <summary>
    /// Names shared across the library.
    /// </summary>
    public static class MaestroGlobals
    {
        /// <summary>
        /// The function of the bias conductor. CalcEngine parses it, so it must be an expression:
        /// a constant input of 1 whatever X is.
        /// </summary>
        public const string BiasIdentifier = "1";

        /// <summary>
        /// Identifier of the library piece that holds all conductors.
        /// </summary>
        public const string ConductorIdentifier = "Conductors";
    }
}
