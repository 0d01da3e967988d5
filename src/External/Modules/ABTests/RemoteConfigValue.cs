/*
 * Pairs an untyped config value with the ERemoteConfigSource it came from.
 */
namespace LansaVan.Core.External.Modules.ABTests
{
    internal class RemoteConfigValue
    {
        public object Value { get; set; }

        public ERemoteConfigSource Source { get; set; }
    }
}
