/*
 * Runs every public module of the core once, in a fixed order, and writes what each returns to the
 * console. Setup comes first: the proxy URL, the A/B defaults and callbacks, the analytics
 * listeners and COPPA control are all set before Initialize. After that the program goes through
 * identity and settings, the A/B config, events, the user card, a config reset, a receipt check,
 * toggling tracking and sessions, and finally Deinitialize. The TaskCompletionSource configChanged
 * links the A/B change callback to the wait that comes before ApplyConfig. Show is the single
 * helper that turns a parameter dictionary into text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using LansaVan.Core.External;
using LansaVan.Core.External.Modules.Analytics;
using LansaVan.Core.External.Modules.Logging;
using LansaVan.Core.Internal.Logs;

namespace LansaVan.Core.Example
{
    /// <summary>
    /// Runs each job of the core once through CoreModulesMediator against the backend stand-in,
    /// and prints what the core gives back. Usage: dotnet run --project example -- URL [APP_KEY]
    /// </summary>
    internal static class Program
    {
        private static async Task Main(string[] args)
        {
            // With no arguments the run uses a local address and the app key "example-app". A
            // second argument is read only when a first one is given.
            var url = args.Length > 0 ? args[0] : "http://127.0.0.1:5080";
            var appKey = args.Length > 1 ? args[1] : "example-app";
            Log.LogMessageEventHandler = (level, sender, message) =>
            {
                // The handler receives every log message. Only those whose level compares at or
                // below ELogLevel.Warning are printed, so which messages appear depends on the
                // enum's order.
                if (level <= ELogLevel.Warning) Console.WriteLine(message);
            };

            // Manage: every backend request goes to the stand-in.
            var manage = CoreModulesMediator.Manage;
            manage.SetTestProxyUrl(url);
            // Reads the proxy URL back, which shows that the value set on the line above is the
            // one in use.
            Console.WriteLine($"Manage: proxy {await manage.GetTestProxyUrl()}, SDK {manage.SdkVersion}");

            // A/B tests: defaults before Initialize, which runs InitModule.
            var abTests = CoreModulesMediator.ABTests;
            // The default values are plain strings, so "reward" is the text "50" and not a number.
            abTests.DefaultParams = new Dictionary<string, object> { { "difficulty", "normal" }, { "reward", "50" } };
            abTests.ToInit = true;
            abTests.OnRemoteConfigReceive = result => Console.WriteLine($"A/B: remote config received: {result}");
            abTests.OnRemoteConfigPrepare = () => Console.WriteLine("A/B: remote config prepared");
            // The task completes on the first config change. TrySetResult does not throw if the
            // callback fires again, so later changes are printed but do not fault.
            var configChanged = new TaskCompletionSource<bool>();
            abTests.OnRemoteConfigChange = (result, error) =>
            {
                Console.WriteLine($"A/B: remote config changed: {result} {error}");
                configChanged.TrySetResult(true);
            };

            // Analytics: initialization.
            var analytics = CoreModulesMediator.Analytics;
            // The listener and the completion callback are registered before Initialize, so they
            // are already in place when it runs.
            await analytics.SetIdentifiersListener(id => Console.WriteLine($"Identifiers listener: backend id {id}"));
            await analytics.SetInitializationCompleteCallback(() => Console.WriteLine("Initialization complete"));
            await analytics.CoppaControlEnable();
            await analytics.Initialize(appKey, ELogLevel.Debug, 1, "player-1", "1.4.2", true);
            // Initialize above is passed ELogLevel.Debug. This line sets the logging module to
            // Warning afterwards, and the next line prints the level now in effect.
            CoreModulesMediator.Logging.LogLevel = ELogLevel.Warning;
            Console.WriteLine($"Logging: level {CoreModulesMediator.Logging.LogLevel}");

            // Identity and settings.
            Console.WriteLine($"Device id: {await analytics.GetDeviceId()}");
            await analytics.SetUserId("player-2");
            // The old id passed to ReplaceUserId is the "player-2" set just above, and "player-3"
            // is the new one.
            await analytics.ReplaceUserId("player-2", "player-3");
            Console.WriteLine($"User id: {await analytics.GetUserId()}");
            await analytics.SetCurrentLevel(2);
            Console.WriteLine($"Level: {await analytics.GetCurrentLevel()}");
            await analytics.SetApplicationVersion("1.4.3");
            Console.WriteLine($"Application version: {await analytics.GetApplicationVersion()}");
            Console.WriteLine($"Tracking: {await analytics.GetTrackingAvailability()}");
            Console.WriteLine($"SDK version: {analytics.GetSdkVersion()}, folder: {analytics.GetSdkFolderPath()}");

            // A/B tests: the group's parameters over the defaults.
            await Task.WhenAny(configChanged.Task, Task.Delay(10000));
            // Printing the parameters before and after ApplyConfig shows what applying the
            // received config changes.
            Console.WriteLine($"A/B: remote params before apply: {Show(abTests.RemoteParams)}");
            await abTests.ApplyConfig();
            Console.WriteLine($"A/B: remote params after apply: {Show(abTests.RemoteParams)}");

            // Events; the first one has an empty name, which the core refuses.
            await analytics.CustomEvent("", new Dictionary<string, object>());
            // The parameter values have different types: a string, a long (3L), a double and a
            // bool.
            await analytics.CustomEvent("level_started", new Dictionary<string, object> { { "world", "forest" }, { "attempt", 3L }, { "speed", 1.5 }, { "hard", true } });
            await analytics.StartProgressionEvent("forest-1", 2, "map");
            await analytics.FinishProgressionEvent("forest-1", true, 95, new Dictionary<string, long> { { "gold", 30 }, { "gems", 1 } }, new Dictionary<string, long> { { "gold", 120 }, { "xp", 40 } });
            await analytics.VirtualCurrencyPayment("sword-1", "weapon", 1, 200, "gold");
            // This overload takes a dictionary of currency amounts, here gold 150 and gems 3, in
            // place of one amount and one currency name.
            await analytics.VirtualCurrencyPayment("pack-1", "bundle", 2, new Dictionary<string, int> { { "gold", 150 }, { "gems", 3 } });
            await analytics.CurrencyAccrual(EAccrualType.Earned, "quest", "gold", 75);
            await analytics.CurrencyAccrual(EAccrualType.Bought, "shop", "gems", 10);
            await analytics.Tutorial(1);
            await analytics.Tutorial(2);
            await analytics.LevelUp(3, new Dictionary<string, long> { { "gold", 845 }, { "gems", 12 } });
            await analytics.CurrentBalance(new Dictionary<string, long> { { "gold", 845 }, { "gems", 12 } });
            await analytics.RealCurrencyPayment("order-77", 4.99, "gems_pack", "USD");
            await analytics.SocialNetworkConnect("facebook");
            await analytics.SocialNetworkPost("twitter", "new_record");
            await analytics.Referrer(new Dictionary<EReferralProperty, string> { { EReferralProperty.Source, "newsletter" }, { EReferralProperty.Campaign, "winter" }, { EReferralProperty.Medium, "email" } });
            await analytics.AdImpression("admob", 0.015, "level_end", "banner-1");

            // User card.
            var userCard = CoreModulesMediator.UserCard;
            await userCard.Set("vip", true);
            // The long 500L set here is incremented by 25L below. The double rating, 4.5, is
            // incremented by 0.25.
            await userCard.Set("coins", 500L);
            await userCard.Set("rating", 4.5);
            await userCard.Set("nickname", "Hero");
            await userCard.Increment("coins", 25L);
            await userCard.Increment("rating", 0.25);
            // "vip" is unset after being set to true, and the loop below reads it back.
            await userCard.Unset("vip");
            await userCard.Set("tester", true);
            await userCard.Set("cheater", false);
            // Buffered events are sent before the card values are read back.
            await analytics.SendBufferedEvents();
            foreach (var key in new[] { "vip", "coins", "rating", "nickname", "tester" })
            {
                // A null value from Get prints as "(none)".
                Console.WriteLine($"User card {key}: {await userCard.Get(key) ?? "(none)"}");
            }

            await userCard.ClearUser();
            // Reads "nickname" after ClearUser to show what clearing the user leaves.
            Console.WriteLine($"User card nickname after ClearUser: {await userCard.Get("nickname") ?? "(none)"}");

            // A/B tests: the defaults again.
            await abTests.ResetConfig();
            Console.WriteLine($"A/B: remote params after reset: {Show(abTests.RemoteParams)}, defaults: {Show(abTests.DefaultParams)}");

            // Receipt anti-cheat.
            var receipt = "<Receipt Version=\"1.0\" CertificateId=\"A656B9B1B3AA509EEA30222E6D5E7DBDA9822DCD\"><ProductReceipt Id=\"1\" ProductId=\"gems_pack\" /></Receipt>";
            // The result carries both a receipt status and a verification result, and both are
            // printed.
            var verify = await CoreModulesMediator.AntiCheat.VerifyReceipt(receipt);
            Console.WriteLine($"Receipt check: {verify.ReceiptStatus} {verify.VerificationResult}");

            // Tracking off and on again, sessions, delivery.
            await analytics.SetTrackingAvailability(false);
            Console.WriteLine($"Tracking: {await analytics.GetTrackingAvailability()}");
            await analytics.SetTrackingAvailability(true);
            Console.WriteLine($"Tracking: {await analytics.GetTrackingAvailability()}");
            await analytics.SendBufferedEvents();
            // Pauses 1.5 s between the flush and ending the session with StopActivity.
            await Task.Delay(1500);
            await analytics.StopActivity();
            // StartActivity follows StopActivity straight away, and another flush comes after it.
            await analytics.StartActivity();
            await analytics.SendBufferedEvents();
            await Task.Delay(1000);

            CoreModulesMediator.Deinitialize();
            // Waits 1 s after Deinitialize before printing "Done" and returning from Main.
            await Task.Delay(1000);
            Console.WriteLine("Done");
        }

        private static string Show(IDictionary<string, object> values)
        {
            // A null or empty dictionary gives "(none)". Otherwise the pairs are joined as
            // key=value: the defaults above give "difficulty=normal, reward=50".
            return values == null || values.Count == 0 ? "(none)" : string.Join(", ", values.Select(x => $"{x.Key}={x.Value}"));
        }
    }
}
