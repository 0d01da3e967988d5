/*
 * Static version values with initial defaults; the public setters let other code replace them at
 * runtime.
 */
namespace LansaVan.Core.Internal.Parameters
{
    internal static class VersionParameters
    {
        public static long SdkCodeVersion { get; set; } = 14;
        
        public static string SdkVersion { get; set; } = "2.4.0";
        
        public static string ExcludeMigrationVersion { get; set; } = "2.4.0";
    }
}
