/*
 * Declares the device facts a platform supplies, such as language, OS, hardware, time zone,
 * identifiers and device category. Every getter is synchronous, and one call switches on Coppa
 * control.
 */
using LansaVan.Core.Internal.Domain.Entries.Analytics;

namespace LansaVan.Core.External.Dependencies.Providers
{
    internal interface IDeviceProvider
    {
        void CoppaControlEnable();

        string GetSystemLanguage();

        string GetOs();

        string GetOsVersion();

        string GetManufacturer();

        string GetModel();

        int GetTimeZoneOffset();

        /// <summary>
        /// Returns a nullable bool, so a caller must handle null as well as true and false.
        /// </summary>
        bool? GetIsLimitAdTrackingEnabledState();

        string GetUserAgent();

        string GetAdvertisingId();
        string GetSerialId();
        string GetEasClientDeviceInformationId();
        string GetEngine();

        DeviceType GetDeviceType();
    }
}
