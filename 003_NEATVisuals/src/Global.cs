/*
 * Builds WPF pack URIs for resource files inside this assembly, caching the assembly's short name
 * on first use.
 */
using System;

namespace NEATVisuals
{
    static class Global
    {
        static string assemblyShortName;
        static string AssemblyShortName
        {
            get
            {
                if (assemblyShortName == null)
                {
                    var assembly = typeof(Global).Assembly;
                    // The first comma-separated field of the assembly's full display name is its
                    // simple name.
                    assemblyShortName = assembly.ToString().Split(',')[0];
                }
                return assemblyShortName;
            }
        }
        public static Uri MakePackUri(string relativeFile)
        {
            string uriString = "pack://application:,,,/" + AssemblyShortName + ";component/" + relativeFile;
            return new Uri(uriString);
        }
    }
}
