/*
 * Holds a uuid plus the current and previous device identifier strings. Each is read and written
 * through DbModel string accessors under the uuid, deviceId and previousDeviceId keys.
 */
namespace LansaVan.Core.Internal.Storages.Entries
{
    internal class DeviceIdentifiersEntry : DbModel
    {
        public string Uuid
        {
            get { return GetString("uuid"); }
            set { SetString("uuid", value); }
        }

        public string DeviceIdentifier
        {
            get { return GetString("deviceId"); }
            set { SetString("deviceId", value); }
        }

        public string PreviousDeviceIdentifier
        {
            get { return GetString("previousDeviceId"); }
            set { SetString("previousDeviceId", value); }
        }
    }
}
