using System.Threading.Tasks;
using LansaVan.Core.External;
using Xunit;

namespace LansaVan.Core.Tests
{
    /// <summary>
    /// The core's requests reach the backend stand-in through the real transport, and its answers
    /// come back into the core.
    /// </summary>
    public class BackendStandInTests : CoreTest
    {
        [Fact]
        public async Task InitializeGetsAConfigAndBackendIdsAndItsReportsArrive()
        {
            long backendId = 0;
            await CoreModulesMediator.Analytics.SetIdentifiersListener(id => backendId = id);

            await Initialize();
            var deviceId = await CoreModulesMediator.Analytics.GetDeviceId();

            var config = await StandIn.WaitFor(() => StandIn.Requests(AppKey, "v2/analytics/config"), x => x.Count > 0);
            Assert.Equal(deviceId, (string)config[0]["headers"]["DeviceId"]);
            var identification = StandIn.Requests(AppKey, "v2/analytics/identification");
            Assert.Equal(deviceId, (string)identification[0]["headers"]["DeviceId"]);
            Assert.NotEqual(0, await StandIn.WaitFor(() => backendId, id => id != 0));

            var events = await StandIn.WaitFor(() => StandIn.Events(AppKey), x => x.Count > 0);
            Assert.Contains(events, x => (string)x["code"] == "di");
        }
    }
}
