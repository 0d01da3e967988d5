using System;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using LansaVan.Core.External.Dependencies.Providers;
using LansaVan.Core.Internal.Domain.Entries.Analytics;

namespace LansaVan.Core.Platform
{
    /// <summary>
    /// What .NET tells of this machine. The identifiers that this OS does not give are null, so
    /// the core makes its own device id.
    /// </summary>
    internal sealed class DeviceProvider : IDeviceProvider
    {
        private const string VENDOR_FILE = "/sys/class/dmi/id/sys_vendor";
        private const string PRODUCT_FILE = "/sys/class/dmi/id/product_name";

        /// <summary>
        /// From now on no identifier is given: this machine gives none at any time.
        /// </summary>
        public void CoppaControlEnable()
        {
        }

        public string GetSystemLanguage()
        {
            return CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
        }

        public string GetOs()
        {
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows)) return "Windows";
            if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX)) return "macOS";
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux)) return "Linux";
            return RuntimeInformation.OSDescription;
        }

        public string GetOsVersion()
        {
            return Environment.OSVersion.Version.ToString();
        }

        public string GetManufacturer()
        {
            return ReadSystemFile(VENDOR_FILE);
        }

        public string GetModel()
        {
            return ReadSystemFile(PRODUCT_FILE);
        }

        /// <summary>
        /// Seconds from UTC, e.g. 10800 for UTC+03:00.
        /// </summary>
        public int GetTimeZoneOffset()
        {
            return (int)TimeZoneInfo.Local.GetUtcOffset(DateTime.Now).TotalSeconds;
        }

        public bool? GetIsLimitAdTrackingEnabledState()
        {
            return null;
        }

        public string GetUserAgent()
        {
            return null;
        }

        public string GetAdvertisingId()
        {
            return null;
        }

        public string GetSerialId()
        {
            return null;
        }

        public string GetEasClientDeviceInformationId()
        {
            return null;
        }

        public string GetEngine()
        {
            return RuntimeInformation.FrameworkDescription;
        }

        public DeviceType GetDeviceType()
        {
            return DeviceType.Desktop;
        }

        /// <summary>
        /// Null where the OS has no such file or it can't be read.
        /// </summary>
        private static string ReadSystemFile(string path)
        {
            try
            {
                return File.Exists(path) ? File.ReadAllText(path).Trim() : null;
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
