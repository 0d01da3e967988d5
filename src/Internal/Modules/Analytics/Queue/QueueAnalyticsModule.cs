/*
 * Wraps an analytics restriction module so that almost every call is scheduled on a shared task
 * queue. Each async method puts the call of the same name into an async delegate, hands it to
 * EnqueueWithCallback at Normal priority, and awaits the result, so the caller's task finishes
 * only when the queued call does. Getters return the value the delegate produced. Only the SDK
 * version and folder path getters call the restriction module directly. Both dependencies are set
 * in the constructor and cleared by Release, so Release must be called after all other calls.
 */
using LansaVan.Core.External.Modules.Analytics;
using LansaVan.Core.External.Modules.Logging;
using LansaVan.Core.External.Tools;
using LansaVan.Core.External.Tools.Inject;
using LansaVan.Core.External.Tools.Queue;
using LansaVan.Core.Internal.Modules.Analytics.Restriction;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace LansaVan.Core.Internal.Modules.Analytics.Queue
{
	class QueueAnalyticsModule : IQueueAnalyticsModule
	{
		/// <summary>
		/// Every public method calls the member of the same name on this module, with the same
		/// arguments.
		/// </summary>
		private IRestrictionAnalyticsModule restriction;
		/// <summary>
		/// Every method except the two SDK getters sends a delegate through this queue. It is used
		/// for nothing else here.
		/// </summary>
		private ITaskQueue mainQueue;
		private bool isCoppaControlEnabled;
		public QueueAnalyticsModule(IRestrictionAnalyticsModule restriction, ITaskQueue mainQueue)
		{
			// Both checks run before either field is assigned, so a null argument fails
			// construction instead of showing up later as a null dereference inside a queued
			// delegate.
			Ensure.ArgumentNotNull(restriction, "restriction");
			Ensure.ArgumentNotNull(mainQueue, "mainQueue");

			this.restriction = restriction;
			this.mainQueue = mainQueue;
		}


		/// <summary>
		/// Clears both references without draining or waiting on the queue. After this, the SDK
		/// getters throw NullReferenceException at once. Each queued method instead returns a
		/// faulted task, because an async method stores that exception in its task. Queued lambdas
		/// read the restriction field when they run, so any that run after Release also see null.
		/// </summary>
		public void Release()
		{
			this.restriction = null;
			this.mainQueue = null;
		}



		/// <summary>
		/// Does not go through the queue: it calls the restriction module synchronously on the
		/// caller's thread and does not wait for pending queued work.
		/// </summary>
		public string GetSdkVersion()
		{
			return restriction.GetSdkVersion();
		}

		public string GetSdkFolderPath()
		{
			return restriction.GetSdkFolderPath();
		}

		/// <summary>
		/// Registration happens inside the queued delegate, so the listener reaches the restriction
		/// module only when the queue runs it. Awaiting this method waits for that handoff.
		/// </summary>
		public async Task SetIdentifiersListener(Action<long> listener)
		{
			await mainQueue.EnqueueWithCallback(async () =>
			{
				// ConfigureAwait(false) on both the inner and outer awaits lets continuations
				// resume without the caller's synchronization context. Awaiting from a UI thread
				// therefore does not need that thread to be free for completion.
				await restriction.SetIdentifiersListener(listener).ConfigureAwait(false);
			}, TaskPriority.Normal).ConfigureAwait(false);
		}

		public async Task SetInitializationCompleteCallback(Action callback)
		{
			await mainQueue.EnqueueWithCallback(async () =>
			{
				await restriction.SetInitializationCompleteCallback(callback).ConfigureAwait(false);
			}, TaskPriority.Normal).ConfigureAwait(false);
		}

		/// <summary>
		/// The device ID comes back as the result of the queued delegate through
		/// EnqueueWithCallback, so it is read when the queue runs the call, not when this method is
		/// entered.
		/// </summary>
		public async Task<string> GetDeviceId()
		{
			return await mainQueue.EnqueueWithCallback(async () => await restriction.GetDeviceId().ConfigureAwait(false), TaskPriority.Normal).ConfigureAwait(false);
		}

		public async Task<string> GetApplicationVersion()
		{
			return await mainQueue.EnqueueWithCallback(async () => await restriction.GetApplicationVersion().ConfigureAwait(false), TaskPriority.Normal).ConfigureAwait(false);
		}

		public async Task SetApplicationVersion(string applicationVersion)
		{
			await mainQueue.EnqueueWithCallback(async () =>
			{
				await restriction.SetApplicationVersion(applicationVersion).ConfigureAwait(false);
			}, TaskPriority.Normal).ConfigureAwait(false);
		}

		public async Task<string> GetUserId()
		{
			return await mainQueue.EnqueueWithCallback(async () => await restriction.GetUserId().ConfigureAwait(false), TaskPriority.Normal).ConfigureAwait(false);
		}

		/// <summary>
		/// The argument is captured in the closure and forwarded unchanged, null included. This
		/// layer does no validation.
		/// </summary>
		public async Task SetUserId(string userId)
		{
			await mainQueue.EnqueueWithCallback(async () =>
			{
				await restriction.SetUserId(userId).ConfigureAwait(false);
			}, TaskPriority.Normal).ConfigureAwait(false);
		}

		public async Task ReplaceUserId(string fromUserId, string toUserId)
		{
			await mainQueue.EnqueueWithCallback(async () =>
			{
				await restriction.ReplaceUserId(fromUserId, toUserId).ConfigureAwait(false);
			}, TaskPriority.Normal).ConfigureAwait(false);
		}

		public async Task<int> GetCurrentLevel()
		{
			return await mainQueue.EnqueueWithCallback(async () => await restriction.GetCurrentLevel().ConfigureAwait(false), TaskPriority.Normal).ConfigureAwait(false);
		}

		public async Task SetCurrentLevel(int level)
		{
			await mainQueue.EnqueueWithCallback(async () =>
			{
				await restriction.SetCurrentLevel(level).ConfigureAwait(false);
			}, TaskPriority.Normal).ConfigureAwait(false);
		}

		public async Task<bool> GetTrackingAvailability()
		{
			return await mainQueue.EnqueueWithCallback(async () => await restriction.GetTrackingAvailability().ConfigureAwait(false), TaskPriority.Normal).ConfigureAwait(false);
		}

		public async Task SetTrackingAvailability(bool value)
		{
			await mainQueue.EnqueueWithCallback(async () =>
			{
				await restriction.SetTrackingAvailability(value).ConfigureAwait(false);
			}, TaskPriority.Normal).ConfigureAwait(false);
		}

		/// <summary>
		/// Nullable and reference arguments are forwarded as given, so a null currentLevel,
		/// trackingAvailable, userId or applicationVersion reaches the restriction module as null.
		/// No defaults are applied here, and awaiting waits for the queued initialization itself.
		/// </summary>
		public async Task Initialize(string appKey, ELogLevel logLevel, int? currentLevel, string userId, string applicationVersion, bool? trackingAvailable)
		{
			await mainQueue.EnqueueWithCallback(async () =>
			{
				await restriction.Initialize(appKey, logLevel, currentLevel, userId, applicationVersion, trackingAvailable).ConfigureAwait(false);
			}, TaskPriority.Normal).ConfigureAwait(false);
		}

		public async Task SendBufferedEvents()
		{
			await mainQueue.EnqueueWithCallback(async () =>
			{
				await restriction.SendBufferedEvents().ConfigureAwait(false);
			}, TaskPriority.Normal).ConfigureAwait(false);
		}

		public async Task StartActivity()
		{
			await mainQueue.EnqueueWithCallback(async () =>
			{
				await restriction.StartActivity().ConfigureAwait(false);
			}, TaskPriority.Normal).ConfigureAwait(false);
		}

		public async Task StopActivity()
		{
			await mainQueue.EnqueueWithCallback(async () =>
			{
				await restriction.StopActivity().ConfigureAwait(false);
			}, TaskPriority.Normal).ConfigureAwait(false);
		}

		/// <summary>
		/// The closure captures the dictionary reference, not a copy. Entries the caller changes
		/// after this call but before the delegate runs are what the restriction module reads. The
		/// same holds for every dictionary-taking method below.
		/// </summary>
		public async Task CustomEvent(string eventName, IReadOnlyDictionary<string, object> parameters)
		{
			await mainQueue.EnqueueWithCallback(async () =>
			{
				await restriction.CustomEvent(eventName, parameters).ConfigureAwait(false);
			}, TaskPriority.Normal).ConfigureAwait(false);
		}

		public async Task StartProgressionEvent(string eventName, int? difficulty, string source)
		{
			await mainQueue.EnqueueWithCallback(async () =>
			{
				await restriction.StartProgressionEvent(eventName, difficulty, source).ConfigureAwait(false);
			}, TaskPriority.Normal).ConfigureAwait(false);
		}

		public async Task FinishProgressionEvent(string eventName, bool successfulCompletion, int duration, IReadOnlyDictionary<string, long> spent, IReadOnlyDictionary<string, long> earned)
		{
			await mainQueue.EnqueueWithCallback(async () =>
			{
				await restriction.FinishProgressionEvent(eventName, successfulCompletion, duration, spent, earned).ConfigureAwait(false);
			}, TaskPriority.Normal).ConfigureAwait(false);
		}

		/// <summary>
		/// Single-price overload; the price is in one currency.
		/// </summary>
		public async Task VirtualCurrencyPayment(string purchaseId, string purchaseType, int purchaseAmount, int purchasePrice, string purchaseCurrency)
		{
			// This overload is picked when the price is one int plus a currency string. Both
			// overloads enqueue the same way and differ only in which restriction overload they
			// reach.
			await mainQueue.EnqueueWithCallback(async () =>
			{
				await restriction.VirtualCurrencyPayment(purchaseId, purchaseType, purchaseAmount, purchasePrice, purchaseCurrency).ConfigureAwait(false);
			}, TaskPriority.Normal).ConfigureAwait(false);
		}

		/// <summary>
		/// purchasePrice maps currency name to amount and is read at execution time.
		/// </summary>
		public async Task VirtualCurrencyPayment(string purchaseId, string purchaseType, int purchaseAmount, IReadOnlyDictionary<string, int> purchasePrice)
		{
			await mainQueue.EnqueueWithCallback(async () =>
			{
				await restriction.VirtualCurrencyPayment(purchaseId, purchaseType, purchaseAmount, purchasePrice).ConfigureAwait(false);
			}, TaskPriority.Normal).ConfigureAwait(false);
		}

		/// <summary>
		/// Arguments go through without range checks, so a zero or negative amount reaches the
		/// restriction module as is.
		/// </summary>
		public async Task CurrencyAccrual(EAccrualType type, string source, string name, int amount)
		{
			await mainQueue.EnqueueWithCallback(async () =>
			{
				await restriction.CurrencyAccrual(type, source, name, amount).ConfigureAwait(false);
			}, TaskPriority.Normal).ConfigureAwait(false);
		}

		public async Task Tutorial(int step)
		{
			await mainQueue.EnqueueWithCallback(async () =>
			{
				await restriction.Tutorial(step).ConfigureAwait(false);
			}, TaskPriority.Normal).ConfigureAwait(false);
		}

		/// <summary>
		/// balances is captured by reference, like the dictionaries in CustomEvent.
		/// </summary>
		public async Task LevelUp(int level, IReadOnlyDictionary<string, long> balances)
		{
			await mainQueue.EnqueueWithCallback(async () =>
			{
				await restriction.LevelUp(level, balances).ConfigureAwait(false);
			}, TaskPriority.Normal).ConfigureAwait(false);
		}

		public async Task CurrentBalance(IReadOnlyDictionary<string, long> balance)
		{
			await mainQueue.EnqueueWithCallback(async () =>
			{
				await restriction.CurrentBalance(balance).ConfigureAwait(false);
			}, TaskPriority.Normal).ConfigureAwait(false);
		}

		/// <summary>
		/// price is passed as a raw double. No rounding and no currency code check happen before
		/// enqueueing.
		/// </summary>
		public async Task RealCurrencyPayment(string orderId, double price, string productId, string currencyCode)
		{
			await mainQueue.EnqueueWithCallback(async () =>
			{
				await restriction.RealCurrencyPayment(orderId, price, productId, currencyCode).ConfigureAwait(false);
			}, TaskPriority.Normal).ConfigureAwait(false);
		}

		public async Task SocialNetworkConnect(string socialNetwork)
		{
			await mainQueue.EnqueueWithCallback(async () =>
			{
				await restriction.SocialNetworkConnect(socialNetwork).ConfigureAwait(false);
			}, TaskPriority.Normal).ConfigureAwait(false);
		}

		public async Task SocialNetworkPost(string socialNetwork, string postReason)
		{
			await mainQueue.EnqueueWithCallback(async () =>
			{
				await restriction.SocialNetworkPost(socialNetwork, postReason).ConfigureAwait(false);
			}, TaskPriority.Normal).ConfigureAwait(false);
		}

		/// <summary>
		/// The keys are EReferralProperty values. The dictionary is queued by reference, as in the
		/// other dictionary methods.
		/// </summary>
		public async Task Referrer(IReadOnlyDictionary<EReferralProperty, string> utmData)
		{
			await mainQueue.EnqueueWithCallback(async () =>
			{
				await restriction.Referrer(utmData).ConfigureAwait(false);
			}, TaskPriority.Normal).ConfigureAwait(false);
		}

		/// <summary>
		/// revenue, placement and unit are forwarded unchanged, and null strings are not rejected
		/// here.
		/// </summary>
		public async Task AdImpression(string network, double revenue, string placement, string unit)
		{
			await mainQueue.EnqueueWithCallback(async () =>
			{
				await restriction.AdImpression(network, revenue, placement, unit).ConfigureAwait(false);
			}, TaskPriority.Normal).ConfigureAwait(false);
		}

		/// <summary>
		/// As with the setters above, the change reaches the restriction module only when the
		/// queued delegate runs. Awaiting the returned task is the way to know it has.
		/// </summary>
		public async Task CoppaControlEnable()
		{
			await mainQueue.EnqueueWithCallback(async () =>
			{
				await restriction.CoppaControlEnable().ConfigureAwait(false);
			}, TaskPriority.Normal).ConfigureAwait(false);
		}


	}
}
