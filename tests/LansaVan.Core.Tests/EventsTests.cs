using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using LansaVan.Core.External;
using LansaVan.Core.External.Modules.Analytics;
using LansaVan.Core.External.Tools.Inject.Syntax;
using LansaVan.Core.Internal.Logs;
using LansaVan.Core.Internal.Storages;
using LansaVan.Core.Internal.Storages.Entries;
using Newtonsoft.Json.Linq;
using Xunit;

namespace LansaVan.Core.Tests
{
    /// <summary>
    /// Jobs 5-14: each event call reaches v2/analytics/report with the fields that were passed,
    /// and the restriction layer's rules refuse bad input.
    /// </summary>
    public class EventsTests : CoreTest
    {
        /// <summary>
        /// The modules live in the static mediator, which is shared by every test; this is why the
        /// tests run one at a time.
        /// </summary>
        private static IAnalyticsModule Analytics => CoreModulesMediator.Analytics;

        /// <summary>
        /// Sends what is stored and waits for the first event with this code.
        /// </summary>
        private async Task<JObject> Sent(string code)
        {
            // Flushes what the core has stored, so the report is posted now rather than later.
            await Analytics.SendBufferedEvents();
            var events = await StandIn.WaitFor(() => StandIn.Events(AppKey, code), x => x.Count > 0);
            // Requests reads the output log in order, so First is the oldest matching event. If
            // the wait ran out with no events, First throws.
            return events.First();
        }

        [Fact]
        public async Task CustomEventCarriesEachKindOfParameter()
        {
            await Initialize();

            // One parameter of each kind, string, long, double and bool, and the JSON comparison
            // below checks that all four arrive with their values.
            await Analytics.CustomEvent("level_started", new Dictionary<string, object>
            {
                { "world", "forest" }, { "attempt", 3L }, { "speed", 1.5 }, { "hard", true }
            });

            var sent = await Sent("ce");
            Assert.Equal("level_started", (string)sent["name"]);
            Assert.True(JToken.DeepEquals(JObject.Parse("{'world':'forest','attempt':3,'speed':1.5,'hard':true}"), sent["parameters"]));
        }

        [Fact]
        public async Task ProgressionEventCarriesItsStartAndFinish()
        {
            await Initialize();

            await Analytics.StartProgressionEvent("forest-1", 2, "map");
            // The sent pe event merges the finish data (success, a duration of 95, and the spent
            // and earned maps) with the difficulty and source given at the start.
            await Analytics.FinishProgressionEvent("forest-1", true, 95,
                new Dictionary<string, long> { { "gold", 30 } }, new Dictionary<string, long> { { "gold", 120 }, { "xp", 40 } });

            var sent = await Sent("pe");
            Assert.Equal("forest-1", (string)sent["name"]);
            Assert.True(JToken.DeepEquals(JObject.Parse("{'difficulty':2,'source':'map','success':true,'duration':95}"), sent["parameters"]));
            Assert.True(JToken.DeepEquals(JObject.Parse("{'gold':30}"), sent["spent"]));
            Assert.True(JToken.DeepEquals(JObject.Parse("{'gold':120,'xp':40}"), sent["earned"]));
        }

        [Fact]
        public async Task VirtualCurrencyPaymentIsSentInBothForms()
        {
            await Initialize();

            // The single-currency overload, with a price of 200 in gold, and the dictionary
            // overload below both end up as a purchasePrice object keyed by currency.
            await Analytics.VirtualCurrencyPayment("sword-1", "weapon", 1, 200, "gold");
            await Analytics.VirtualCurrencyPayment("pack-1", "bundle", 2, new Dictionary<string, int> { { "gold", 150 }, { "gems", 3 } });
            await Analytics.SendBufferedEvents();

            // Waits for both events, and the indexes below rely on them arriving in call order.
            var sent = await StandIn.WaitFor(() => StandIn.Events(AppKey, "vp"), x => x.Count == 2);
            Assert.Equal(("sword-1", "weapon", 1L), ((string)sent[0]["purchaseId"], (string)sent[0]["purchaseType"], (long)sent[0]["purchaseAmount"]));
            Assert.True(JToken.DeepEquals(JObject.Parse("{'gold':200}"), sent[0]["purchasePrice"]));
            Assert.Equal(("pack-1", 2L), ((string)sent[1]["purchaseId"], (long)sent[1]["purchaseAmount"]));
            Assert.True(JToken.DeepEquals(JObject.Parse("{'gold':150,'gems':3}"), sent[1]["purchasePrice"]));
        }

        [Fact]
        public async Task CurrencyAccrualsAreAggregatedWhenTheirTimerFires()
        {
            using (StandIn.UseConfig(new JObject { { "currencyAggregationTimeout", 1000 } }))
            {
                await Initialize();
                // Waits until the config is answered and taken in, so that the 1000 ms timeout is
                // in force before the accruals are made.
                await Answered("v2/analytics/config");

                await Analytics.CurrencyAccrual(EAccrualType.Earned, "quest", "gold", 75);
                await Analytics.CurrencyAccrual(EAccrualType.Earned, "quest", "gold", 25);
                await Analytics.CurrencyAccrual(EAccrualType.Bought, "shop", "gems", 10);
                // Longer than the 1000 ms timeout, so the timer has fired and turned the three
                // accruals into a ca event.
                await Task.Delay(1500);

                var sent = await Sent("ca");
                // The earned gold from quest adds up as 75 + 25 = 100, while the bought gems sit
                // under their own type and source.
                Assert.True(JToken.DeepEquals(JObject.Parse("{'quest':{'gold':100}}"), sent["earned"]));
                Assert.True(JToken.DeepEquals(JObject.Parse("{'shop':{'gems':10}}"), sent["bought"]));
            }
        }

        [Fact]
        public async Task EachUserKeepsTheTimeOfItsOwnLastAccrual()
        {
            // Old SDK data with two users, so the core knows more than one user when the accruals
            // are made.
            WriteMigrationData(new JObject
            {
                { "DeviceId", "accrual-device" },
                { "ActiveUserId", "player-1" },
                { "Users", new JArray { new JObject { { "UserId", "player-1" } }, new JObject { { "UserId", "player-2" } } } }
            });

            await Initialize(level: null);
            await Analytics.CurrencyAccrual(EAccrualType.Earned, "quest", "gold", 5);
            await Analytics.CurrencyAccrual(EAccrualType.Earned, "quest", "gold", 5);

            // Each known user must own its own accrual-info row, including player-2, who made no
            // accrual here, so the two sets of ids must match.
            var users = CoreInjectKernel.Kernel.Get<IRepository<UserEntry>>().GetAll().Select(x => x.Id).OrderBy(x => x);
            var infos = CoreInjectKernel.Kernel.Get<IRepository<CurrencyAccrualInfoEntry>>().GetAll();
            Assert.Equal(users, infos.Select(x => x.UserId).OrderBy(x => x));
        }

        [Fact]
        public async Task TutorialStepsAreSentOnce()
        {
            await Initialize();

            await Analytics.Tutorial(1);
            await Analytics.Tutorial(2);
            // Repeating step 1 must not send it again, so only steps 1 and 2 arrive, in that
            // order.
            await Analytics.Tutorial(1);
            await Analytics.SendBufferedEvents();

            var sent = await StandIn.WaitFor(() => StandIn.Events(AppKey, "tr"), x => x.Count == 2);
            Assert.Equal(new[] { 1L, 2L }, sent.Select(x => (long)x["step"]));
        }

        [Fact]
        public async Task LevelUpAndCurrentBalanceCarryTheBalances()
        {
            await Initialize();

            await Analytics.LevelUp(2, new Dictionary<string, long> { { "gold", 845 }, { "gems", 12 } });
            await Analytics.CurrentBalance(new Dictionary<string, long> { { "gold", 800 } });

            var levelUp = await Sent("lu");
            Assert.Equal(2, (long)levelUp["level"]);
            Assert.True(JToken.DeepEquals(JObject.Parse("{'gold':845,'gems':12}"), levelUp["balance"]));
            var balance = await Sent("cb");
            Assert.True(JToken.DeepEquals(JObject.Parse("{'gold':800}"), balance["balance"]));
            // LevelUp also changes the level the core reports, from the 1 given at Initialize to
            // 2.
            Assert.Equal(2, await Analytics.GetCurrentLevel());
        }

        [Fact]
        public async Task RealCurrencyPaymentIsSent()
        {
            await Initialize();

            // The price 4.99 is compared as a double after the JSON round trip.
            await Analytics.RealCurrencyPayment("order-77", 4.99, "gems_pack", "USD");

            var sent = await Sent("rp");
            Assert.Equal(("order-77", 4.99, "gems_pack", "USD"),
                ((string)sent["orderId"], (double)sent["price"], (string)sent["productId"], (string)sent["currencyCode"]));
        }

        [Fact]
        public async Task SocialNetworkConnectAndPostAreSent()
        {
            await Initialize();

            await Analytics.SocialNetworkConnect("facebook");
            await Analytics.SocialNetworkPost("twitter", "new_record");

            Assert.Equal("facebook", (string)(await Sent("sc"))["socialNetwork"]);
            var post = await Sent("sp");
            Assert.Equal(("twitter", "new_record"), ((string)post["socialNetwork"], (string)post["postReason"]));
        }

        [Fact]
        public async Task ReferrerCarriesEachUtmProperty()
        {
            await Initialize();

            await Analytics.Referrer(new Dictionary<EReferralProperty, string>
            {
                { EReferralProperty.Source, "newsletter" }, { EReferralProperty.Campaign, "winter" },
                { EReferralProperty.Content, "banner" }, { EReferralProperty.Medium, "email" }, { EReferralProperty.Term, "gems" }
            });

            var sent = await Sent("rf");
            // Each EReferralProperty becomes a lower-case field of the same name on the rf event.
            Assert.Equal(new[] { "newsletter", "winter", "banner", "email", "gems" },
                new[] { "source", "campaign", "content", "medium", "term" }.Select(x => (string)sent[x]));
        }

        [Fact]
        public async Task AdImpressionIsSent()
        {
            await Initialize();

            await Analytics.AdImpression("admob", 0.015, "level_end", "banner-1");

            // An ad impression is sent under the code adrv.
            var sent = await Sent("adrv");
            Assert.Equal(("admob", 0.015, "level_end", "banner-1"),
                ((string)sent["network"], (double)sent["revenue"], (string)sent["placement"], (string)sent["unit"]));
        }

        [Fact]
        public async Task BadInputIsRefusedWithTheCodesMessagesAndGoodInputGoesThrough()
        {
            await Initialize();
            var errors = new List<string>();
            // Collects every log message; the finally block sets the handler back to null, so
            // later tests are not captured.
            Log.LogMessageEventHandler = (level, sender, message) => errors.Add(message);
            try
            {
                // An empty event name refuses the whole call.
                await Analytics.CustomEvent("", new Dictionary<string, object>());
                // The empty key and the NaN value are dropped one by one, so the event still goes
                // out, and the single ce that arrives carries only kept.
                await Analytics.CustomEvent("named", new Dictionary<string, object> { { "", 1L }, { "nan", double.NaN }, { "kept", 1L } });
                // A purchase amount of 0, a currency amount of 0 and a negative tutorial step are
                // each refused, so no vp or tr event may arrive.
                await Analytics.VirtualCurrencyPayment("id", "type", 0, 10, "gold");
                await Analytics.CurrencyAccrual(EAccrualType.Earned, "quest", "gold", 0);
                await Analytics.Tutorial(-3);
                await Analytics.SendBufferedEvents();
            }
            finally
            {
                Log.LogMessageEventHandler = null;
            }

            Assert.Contains(errors, x => x.Contains("CustomEvent") && x.Contains("The custom event name"));
            Assert.Contains(errors, x => x.Contains("The key of the parameters dictionary"));
            // The message for the NaN value names its key in brackets.
            Assert.Contains(errors, x => x.Contains("[nan]"));
            Assert.Contains(errors, x => x.Contains("VirtualCurrencyPayment") && x.Contains("The purchase amount"));
            Assert.Contains(errors, x => x.Contains("CurrencyAccrual") && x.Contains("The currency amount"));
            Assert.Contains(errors, x => x.Contains("Tutorial") && x.Contains("The step argument value"));
            var sent = await StandIn.WaitFor(() => StandIn.Events(AppKey, "ce"), x => x.Count > 0);
            Assert.True(JToken.DeepEquals(JObject.Parse("{'kept':1}"), sent.Single()["parameters"]));
            Assert.Empty(StandIn.Events(AppKey, "vp").Concat(StandIn.Events(AppKey, "tr")));
        }

        [Fact]
        public async Task LongNamesAreCutAndCurrenciesPastTheConfigsNumberAreDropped()
        {
            // Sets the config's currency limit to 2 for this test.
            using (StandIn.UseConfig(new JObject { { "numberOfCurrencies", 2 } }))
            {
                await Initialize();
                await Answered("v2/analytics/config");

                // A 100-character name and a 300-character value, both longer than the limits
                // checked below.
                await Analytics.CustomEvent(new string('n', 100), new Dictionary<string, object> { { "v", new string('v', 300) } });
                // Forty characters outside the Basic Multilingual Plane take 80 UTF-16 units. The
                // limit counts each as one character, so 40 stays under 72 and all 80 units are
                // kept.
                await Analytics.CustomEvent(string.Concat(Enumerable.Repeat("\U0001F409", 40)), new Dictionary<string, object>());
                // Three currencies against a limit of two, so one is dropped; which one is dropped
                // is not checked.
                await Analytics.CurrentBalance(new Dictionary<string, long> { { "gold", 1 }, { "gems", 2 }, { "wood", 3 } });
            }

            // Runs after the config file is restored, because the core already took in the limits
            // at the config answer; the first ce event is the 100-character one.
            var custom = await Sent("ce");
            // 100 characters are cut to 72.
            Assert.Equal(72, ((string)custom["name"]).Length);
            // 300 characters are cut to 255.
            Assert.Equal(255, ((string)custom["parameters"]["v"]).Length);
            Assert.Contains(StandIn.Events(AppKey, "ce"), x => ((string)x["name"]).Length == 80);
            var balance = await Sent("cb");
            Assert.Equal(2, ((JObject)balance["balance"]).Count);
        }
    }
}
