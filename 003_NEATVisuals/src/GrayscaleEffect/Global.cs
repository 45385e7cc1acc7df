using System;
using System.Reflection;

namespace NEATVisuals.GrayscaleEffect
{
    // This class defines a convenient method for creating pack:// Uri's
    internal static class Global
    {
        static string assemblyShortName = null;

        static string AssemblyShortName
        {
            get
            {
                // Computed once on first use and cached; later calls return the stored name.
                if (assemblyShortName == null)
                {
                    Assembly a = typeof(Global).Assembly;


                    // Pull out the short name.
                    assemblyShortName = a.ToString().Split(',')[0];
                }

                return assemblyShortName;
            }
        }

        public static Uri MakePackUri(string relativeFile)
        {

            // Make a pack uri from the generic xaml form
            String uriString = "pack://application:,,,/" + AssemblyShortName + ";component/" + relativeFile;
            // Return the pack uri.
            return new Uri(uriString);
        }
    }
}
