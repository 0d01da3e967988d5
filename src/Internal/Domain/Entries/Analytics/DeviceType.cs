/*
 * Public device category that IDeviceProvider.GetDeviceType returns. Unknown is zero and therefore
 * the default.
 */
namespace LansaVan.Core.Internal.Domain.Entries.Analytics
{
    public enum DeviceType
    {
        Unknown = 0,
        Phone = 1,
        Tablet = 2,
        Desktop = 3,
        Watch = 4,
        TV = 5,
        Simulator = 6
    }
}
