using System.Threading.Tasks;
using LansaVan.Core.External;
using LansaVan.Core.Internal.Backends;
using Xunit;

namespace LansaVan.Core.Tests
{
    public class ManageTests
    {
        [Fact]
        public async Task TestUrlsAndVersionsAreKept()
        {
            var manage = CoreModulesMediator.Manage;
            var previousRoot = Api.DebugUrlRoot;
            var previousSegment = Api.DebugUrlSegment;
            var previousVersion = manage.SdkVersion;
            try
            {
                manage.SetTestProxyUrl("http://127.0.0.1:5999");
                manage.SetTestCustomUrl("custom/");
                manage.SdkVersion = "9.8.7";
                manage.ExcludeMigrationVersion = "1.0.0";

                // The getters are async, but they return exactly the values just set.
                Assert.Equal("http://127.0.0.1:5999", await manage.GetTestProxyUrl());
                Assert.Equal("custom/", await manage.GetTestCustomUrl());
                Assert.Equal("9.8.7", manage.SdkVersion);
                Assert.Equal("1.0.0", manage.ExcludeMigrationVersion);
            }
            finally
            {
                manage.SetTestProxyUrl(previousRoot);
                manage.SetTestCustomUrl(previousSegment);
                manage.SdkVersion = previousVersion;
                manage.ExcludeMigrationVersion = previousVersion;
            }
        }
    }
}
