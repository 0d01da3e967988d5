/*
 * Tests a per-user card module through its Set, Increment, Unset, Get and ClearUser calls,
 * checking both the values it keeps and the "pl" events that StandIn records for AppKey. Each test
 * calls Initialize before touching UserCard and flushes with SendBufferedEvents or waits before
 * reading events. The first test restarts with Deinitialize and Initialize to check the values
 * survive, the second seeds migration data before starting, and the third installs a config and a
 * log handler to capture refused calls.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using LansaVan.Core.External;
using LansaVan.Core.External.Modules.UserCard;
using LansaVan.Core.Internal.Logs;
using Newtonsoft.Json.Linq;
using Xunit;

namespace LansaVan.Core.Tests
{
    /// <summary>
    /// Job 16: the user card is stored per user and sent as people events; the reserved keys send
    /// their own events and stay out of the card.
    /// </summary>
    public class UserCardTests : CoreTest
    {
        private static IUserCardModule UserCard => CoreModulesMediator.UserCard;

        /// <summary>
        /// Polls StandIn until at least count "pl" events exist for AppKey and returns them, so
        /// callers usually read the newest with Last.
        /// </summary>
        private Task<List<JObject>> People(int count)
        {
            return StandIn.WaitFor(() => StandIn.Events(AppKey, "pl"), x => x.Count >= count);
        }

        [Fact]
        public async Task ValuesAreStoredSentAndKeptAcrossARestart()
        {
            await Initialize();

            await UserCard.Set("vip", true);
            await UserCard.Set("coins", 500L);
            await UserCard.Set("rating", 4.5);
            await UserCard.Set("nickname", "Hero");
            // Increments add to the stored value: 500 plus 25 gives 525 and 4.5 plus 0.25 gives
            // 4.75, both checked in the sent parameters and again after the restart.
            await UserCard.Increment("coins", 25L);
            await UserCard.Increment("rating", 0.25);
            // Unset keeps the key in the sent parameters with a null value rather than dropping
            // it, as the expected JSON shows.
            await UserCard.Unset("vip");
            await CoreModulesMediator.Analytics.SendBufferedEvents();

            var sent = (await People(1)).Last();
            Assert.True(JToken.DeepEquals(JObject.Parse("{'vip':null,'coins':525,'rating':4.75,'nickname':'Hero'}"), sent["parameters"]));

            await Deinitialize();
            await Initialize();

            Assert.Null(await UserCard.Get("vip"));
            Assert.Equal(525L, await UserCard.Get("coins"));
            Assert.Equal(4.75, await UserCard.Get("rating"));
            Assert.Equal("Hero", await UserCard.Get("nickname"));

            await UserCard.ClearUser();
            Assert.Null(await UserCard.Get("nickname"));
            // ClearUser is expected to send a "pl" event whose parameters are null, so the wait
            // looks for that event instead of a count.
            var cleared = await StandIn.WaitFor(() => StandIn.Events(AppKey, "pl"), x => x.Any(e => e["parameters"].Type == JTokenType.Null));
            Assert.Equal(JTokenType.Null, cleared.Last()["parameters"].Type);
        }

        [Fact]
        public async Task TheReservedKeysSendTheirOwnEventsAndStayOutOfTheCard()
        {
            // The migrated card holds tester, cheater and nick; only nick is expected to reach the
            // card's people events.
            WriteMigrationData(new JObject
            {
                { "DeviceId", "card-device" },
                { "Users", new JArray { new JObject { { "UserId", "card-device" }, { "UserCard", new JObject { { "tester", true }, { "cheater", true }, { "nick", "old" } } } } } }
            });

            await Initialize();
            await UserCard.Set("Cheater", true);
            await UserCard.Set("tester", true);
            await UserCard.Set("level_name", "forest");
            await CoreModulesMediator.Analytics.SendBufferedEvents();

            // Single requires exactly one "ch" event and one "tstr" event, so the reserved keys
            // must not be sent twice.
            Assert.True((bool)(await StandIn.WaitFor(() => StandIn.Events(AppKey, "ch"), x => x.Count > 0)).Single()["cheater"]);
            Assert.True((bool)(await StandIn.WaitFor(() => StandIn.Events(AppKey, "tstr"), x => x.Count > 0)).Single()["tester"]);
            var people = await StandIn.WaitFor(() => StandIn.Events(AppKey, "pl"), x => x.Any(e => e["parameters"].Type == JTokenType.Object && e["parameters"]["level_name"] != null));
            Assert.Equal("old", (string)people.First()["parameters"]["nick"]);
            Assert.All(people, x => Assert.Null(x["parameters"]["tester"] ?? x["parameters"]["cheater"]));
            Assert.Null(await UserCard.Get("tester"));
        }

        [Fact]
        public async Task BadInputIsRefusedAndTheKeyCountFromTheConfigSendsAndClearsTheCard()
        {
            var errors = new List<string>();
            using (StandIn.UseConfig(new JObject { { "userCardKeyCount", 2 } }))
            {
                await Initialize();
                await Answered("v2/analytics/config");
                // The handler collects each logged message so refused calls can be matched by
                // text; the finally block removes it so later code does not keep adding to this
                // list.
                Log.LogMessageEventHandler = (level, sender, message) => errors.Add(message);
                try
                {
                    await UserCard.Set("tester", 5L);
                    await UserCard.Set("", "value");
                    // A 70-character key and 300-character value are expected to be cut to 64 and
                    // 255 characters rather than refused.
                    await UserCard.Set(new string('k', 70), new string('v', 300));
                    await UserCard.Set("second", 2L);
                    // With userCardKeyCount at 2, this third accepted key is expected to send the
                    // card and then clear it, so Get returns null for second afterwards.
                    await UserCard.Set("third", 3L);
                }
                finally
                {
                    Log.LogMessageEventHandler = null;
                }
            }

            Assert.Contains(errors, x => x.Contains("reserved key [tester]"));
            Assert.Contains(errors, x => x.Contains("The key argument"));
            var people = await StandIn.WaitFor(() => StandIn.Events(AppKey, "pl"), x => x.Count > 0);
            var card = (JObject)people.First()["parameters"];
            Assert.Equal(new[] { new string('k', 64), "second", "third" }, card.Properties().Select(x => x.Name).OrderBy(x => x));
            Assert.Equal(255, ((string)card[new string('k', 64)]).Length);
            Assert.Null(await UserCard.Get("second"));
        }
    }
}
