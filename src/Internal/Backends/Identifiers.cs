/*
 * Immutable set of identifiers sent with backend requests. Only the application and device ids are
 * required constructor arguments. The other string ids default to null, and the backend ids and
 * the timestamp default to 0. The constructor stores every value exactly as given, with no checks.
 */
using LansaVan.Core.External.Tools;

namespace LansaVan.Core.Internal.Backends
{
    internal sealed class Identifiers
    {
        public string ApplicationId { get; }
        public string DeviceId { get; }
        public string PreviousDeviceId { get; }
        public string CrossPlatformId { get; }
        public string PreviousCrossPlatformId { get; }
        public long BackendDeviceId { get; }
        public long BackendCrossPlatformId { get; }
        public long LansavanIdTimestamp { get; }

        public Identifiers(string applicationId, string deviceId, string previousDeviceId = null, string crossPlatformId = null, string previousCrossPlatformId = null,
            long backendDeviceId = 0, long backendCrossPlatformId = 0, long lansavanIdTimestamp = 0)
        {
            ApplicationId = applicationId;
            DeviceId = deviceId;
            PreviousDeviceId = previousDeviceId;
            CrossPlatformId = crossPlatformId;
            PreviousCrossPlatformId = previousCrossPlatformId;
            BackendDeviceId = backendDeviceId;
            BackendCrossPlatformId = backendCrossPlatformId;
            LansavanIdTimestamp = lansavanIdTimestamp;
        }
    }
}
