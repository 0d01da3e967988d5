/*
 * Settable data bag; Platform.GetApplicationInfo fills Version and BuildVersion and leaves Bundle
 * unset.
 */
namespace LansaVan.Core.Internal.Platforms
{
    internal class ApplicationInfo
    {
        public string Bundle { get; set; }

        public string Version { get; set; }

        public string BuildVersion { get; set; }
    }
}
