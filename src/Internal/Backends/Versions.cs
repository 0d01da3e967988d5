/*
 * Mutable version data sent with config and A/B config requests. The exclude and A/B config
 * versions are nullable, so absent values stay null.
 */
namespace LansaVan.Core.Internal.Backends
{
    internal sealed class Versions
    {
        public string SdkVersion { get; set; }
        public long SdkCodeVersion { get; set; }
        public string ApplicationVersion { get; set; }
        public string ApplicationBuildVersion { get; set; }
        public long? ExcludeVersion { get; set; }
        public long? ABTestsConfigVersion { get; set; }
    }
}
