/*
 * Declares the analytics API. It covers setup through Initialize, identity and state getters and
 * setters, session start and stop, and a set of typed event reports. Every member except the two
 * folder and version queries returns a Task, so callers await or chain them. The module is
 * releasable, so its owner can free it.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using LansaVan.Core.External.Tools.Inject;
using LansaVan.Core.External.Modules.Logging;

namespace LansaVan.Core.External.Modules.Analytics
{
    /// <summary>
    /// Tells CurrencyAccrual whether an amount was Earned or Bought, with Earned as the zero
    /// default.
    /// </summary>
    internal enum EAccrualType : long
    {
        Earned = 0,
        Bought = 1
    }

    /// <summary>
    /// Keys of the dictionary that Referrer takes, each mapped to a string value.
    /// </summary>
    internal enum EReferralProperty : long
    {
        Source = 0,
        Campaign = 1,
        Content = 2,
        Medium = 3,
        Term = 4
    }

    internal interface IAnalyticsModule : IReleasable
    {
        string GetSdkFolderPath();

        string GetSdkVersion();

        Task SetIdentifiersListener(Action<long> listener);

        Task SetInitializationCompleteCallback(Action callback);

        Task<string> GetDeviceId();

        Task<string> GetApplicationVersion();

        Task SetApplicationVersion(string applicationVersion);

        Task<string> GetUserId();

        Task SetUserId(string userId);

        Task ReplaceUserId(string fromUserId, string toUserId);

        Task<int> GetCurrentLevel();

        Task SetCurrentLevel(int level);

        Task<bool> GetTrackingAvailability();

        Task SetTrackingAvailability(bool value);

        Task CoppaControlEnable();

        /// <summary>
        /// currentLevel and trackingAvailable are nullable, so the caller can leave them unset.
        /// userId and applicationVersion are strings and can likewise be null.
        /// </summary>
        Task Initialize(string appKey,
                                 ELogLevel logLevel,
                                 int? currentLevel,
                                 string userId,
                                 string applicationVersion,
                                 bool? trackingAvailable);

        Task SendBufferedEvents();

        Task StartActivity();

        Task StopActivity();

        Task CustomEvent(string eventName, IReadOnlyDictionary<string, object> parameters);

        Task StartProgressionEvent(string eventName, int? difficulty, string source);

        /// <summary>
        /// spent and earned map string keys to long amounts, unlike the int amounts used by the
        /// payment overloads below.
        /// </summary>
        Task FinishProgressionEvent(string eventName, bool successfulCompletion, int duration, IReadOnlyDictionary<string, long> spent, IReadOnlyDictionary<string, long> earned);

        /// <summary>
        /// Two overloads: one takes a single int price with a currency string, and the other takes
        /// a dictionary of int prices keyed by string.
        /// </summary>
        Task VirtualCurrencyPayment(string purchaseId, string purchaseType, int purchaseAmount, int purchasePrice, string purchaseCurrency);

        Task VirtualCurrencyPayment(string purchaseId, string purchaseType, int purchaseAmount, IReadOnlyDictionary<string, int> purchasePrice);

        Task CurrencyAccrual(EAccrualType type, string source, string name, int amount);

        Task Tutorial(int step);

        Task LevelUp(int level, IReadOnlyDictionary<string, long> balances);

        Task CurrentBalance(IReadOnlyDictionary<string, long> balance);

        Task RealCurrencyPayment(string orderId, double price, string productId, string currencyCode);

        Task SocialNetworkConnect(string socialNetwork);

        Task SocialNetworkPost(string socialNetwork, string postReason);

        Task Referrer(IReadOnlyDictionary<EReferralProperty, string> utmData);

        Task AdImpression(string network, double revenue, string placement, string unit);
    }
}
