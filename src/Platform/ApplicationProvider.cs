using System.Reflection;
using LansaVan.Core.External.Dependencies.Providers;

namespace LansaVan.Core.Platform
{
    /// <summary>
    /// The running program's entry assembly: its name is the bundle, its version the application
    /// and build versions.
    /// </summary>
    internal sealed class ApplicationProvider : IApplicationProvider
    {
        public string GetBundle()
        {
            return GetEntryAssemblyName()?.Name;
        }

        /// <summary>
        /// Major.minor.build, e.g. "1.2.3".
        /// </summary>
        public string GetApplicationVersion()
        {
            return GetEntryAssemblyName()?.Version?.ToString(3);
        }

        /// <summary>
        /// The full four-part version, e.g. "1.2.3.4".
        /// </summary>
        public string GetApplicationBuildVersion()
        {
            return GetEntryAssemblyName()?.Version?.ToString();
        }

        private static AssemblyName GetEntryAssemblyName()
        {
            return Assembly.GetEntryAssembly()?.GetName();
        }
    }
}
