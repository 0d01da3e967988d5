/*
 * Holds test and maintenance hooks. The SDK version and a migration version to exclude are plain
 * properties, while the proxy and custom URLs are set synchronously but read back asynchronously.
 */
using System.Threading.Tasks;

namespace LansaVan.Core.External.Modules.Manage
{
    internal interface IManageModule
    {
        string SdkVersion { get; set; }

        string ExcludeMigrationVersion { get; set; }

        void SetTestProxyUrl(string url);

        Task<string> GetTestProxyUrl();

        void SetTestCustomUrl(string url);

        Task<string> GetTestCustomUrl();

        void TestLogs();

        void TestString(string value);
    }
}
