/*
 * Accumulates a user's audience attributes from several sources and turns them into a JSON object.
 * The attributes cover device and locale, level, the latest people event, payment figures and
 * channel or campaign. SetAudienceLocalData, SetBackendUserData and Merge overwrite a nullable
 * field only when the incoming value is non-null, so earlier data survives partial updates;
 * SetUserData copies every backend field, nulls included. The two backend setters can only raise
 * Payer to true, while Merge copies Payer as it is and can set it back to false. UpdateLifetime
 * derives Lifetime from Created and the clock, so it needs Created already set and must run before
 * ToJsonObject for the lifetime to appear there.
 */
using System;
using LansaVan.Core.External.Tools;
using LansaVan.Core.External.Tools.Extensions;
using LansaVan.Core.Internal.Backends.Json.Identification;
using LansaVan.Core.Internal.Domain.Entities.Events;
using Newtonsoft.Json.Linq;

namespace LansaVan.Core.Internal.Domain.Entities.ABTests
{
    internal class ABTestsAudienceStateEntity
    {
        public double? DisplayDiagonal { get; set; }
        public string Country { get; set; }
        public string Language { get; set; }
        /// <summary>
        /// The local data struct carries the level as an int, which widens into this long without
        /// loss.
        /// </summary>
        public long UserLevel { get; set; }
        public PeopleEventEntity PeopleEvent { get; set; }
        public bool Payer { get; set; }
        public long? Lifetime { get; set; }
        public long? Created { get; set; }
        public bool? IsNewUser { get; set; }
        public string FirstVersion { get; set; }
        public long? PayingCapacity { get; set; }
        public long? PaymentsCount { get; set; }
        public double? PaymentsSum { get; set; }
        public long? SBSPaymentsCount { get; set; }
        public double? SBSPaymentsSum { get; set; }
        public long? Channel { get; set; }
        public long? Campaign { get; set; }

        public void SetAudienceLocalData(AudienceLocalData localData)
        {
            // Null device or locale values keep what was already stored. UserLevel is not nullable
            // and always overwrites, so a default struct resets the level to 0.
            DisplayDiagonal = localData.DisplayDiagonal ?? DisplayDiagonal;
            Country = localData.Country ?? Country;
            Language = localData.Language ?? Language;
            UserLevel = localData.UserLevel;
        }

        public void SetPeopleEventData(PeopleEventEntity peopleData)
        {
            PeopleEvent = peopleData;
        }

        public void SetBackendUserData(UserDataJson backendUserData)
        {
            // A null payload leaves every field, including Payer, as it was.
            if (backendUserData == null) return;

            Created = backendUserData.Created ?? Created;
            IsNewUser = backendUserData.NewUser ?? IsNewUser;
            FirstVersion = backendUserData.FirstVersion ?? FirstVersion;
            PayingCapacity = backendUserData.PCapacity ?? PayingCapacity;
            PaymentsCount = backendUserData.PCount ?? PaymentsCount;
            PaymentsSum = backendUserData.PSum ?? PaymentsSum;
            SBSPaymentsCount = backendUserData.SBSCount ?? SBSPaymentsCount;
            SBSPaymentsSum = backendUserData.SBSSum ?? SBSPaymentsSum;
            Channel = backendUserData.Channel ?? Channel;
            Campaign = backendUserData.Campaign ?? Campaign;

            // Lifted comparisons treat null as false. So PaymentsCount null with SBSPaymentsCount
            // 2 marks a payer, while both null or both 0 leave Payer unchanged rather than
            // clearing it.
            if (PaymentsCount > 0 || SBSPaymentsCount > 0)
            {
                Payer = true;
            }
        }

        public void Merge(ABTestsAudienceStateEntity state)
        {
            if (state == null) return;

            DisplayDiagonal = state.DisplayDiagonal ?? DisplayDiagonal;
            Country = state.Country ?? Country;
            Language = state.Language ?? Language;
            // UserLevel and Payer are not nullable, so the incoming state always wins for them,
            // even when it holds the defaults 0 and false.
            UserLevel = state.UserLevel;
            PeopleEvent = state.PeopleEvent ?? PeopleEvent;
            Payer = state.Payer;
            // Lifetime is merged like the other nullable fields; the incoming value is not
            // recomputed here.
            Lifetime = state.Lifetime ?? Lifetime;
            Created = state.Created ?? Created;
            IsNewUser = state.IsNewUser ?? IsNewUser;
            FirstVersion = state.FirstVersion ?? FirstVersion;
            PayingCapacity = state.PayingCapacity ?? PayingCapacity;
            PaymentsCount = state.PaymentsCount ?? PaymentsCount;
            PaymentsSum = state.PaymentsSum ?? PaymentsSum;
            SBSPaymentsCount = state.SBSPaymentsCount ?? SBSPaymentsCount;
            SBSPaymentsSum = state.SBSPaymentsSum ?? SBSPaymentsSum;
            Channel = state.Channel ?? Channel;
            Campaign = state.Campaign ?? Campaign;
        }

        public void SetUserData(UserDataJson userData)
        {
            if (userData != null)
            {
                // Unlike SetBackendUserData, null values in the payload overwrite stored ones
                // here. A payload without Created therefore also clears Created, and a later
                // UpdateLifetime then leaves Lifetime as it was.
                Created = userData.Created;
                IsNewUser = userData.NewUser;
                FirstVersion = userData.FirstVersion;
                PayingCapacity = userData.PCapacity;
                PaymentsCount = userData.PCount;
                PaymentsSum = userData.PSum;
                SBSPaymentsCount = userData.SBSCount;
                SBSPaymentsSum = userData.SBSSum;
                Channel = userData.Channel;
                Campaign = userData.Campaign;

                // Gives the same result as the lifted test in SetBackendUserData, written with
                // explicit HasValue checks.
                if ((PaymentsCount.HasValue && PaymentsCount.Value > 0) ||
                    (SBSPaymentsCount.HasValue && SBSPaymentsCount.Value > 0))
                {
                    Payer = true;
                }
            }
        }

        public void UpdateLifetime()
        {
            if (Created.HasValue)
            {
                var time = Time.GetTimestampInMilliseconds();
                // Dividing by 86,400,000 milliseconds per day converts to days. For example,
                // Created 36 hours ago gives 1.5, which Ceiling turns into 2, and 0 ms elapsed
                // gives 0. Abs makes a Created in the future count as a positive number of days as
                // well.
                double lifetime = (time - Created.Value) / 86400000d;
                Lifetime = (int)Math.Ceiling(Math.Abs(lifetime));
            }
        }

        public JObject ToJsonObject()
        {
            var json = new JObject();

            json.AddIfValueNotNull("displayDiagonal", DisplayDiagonal);
            json.AddIfValueNotNullOrEmpty("country", Country);
            json.AddIfValueNotNullOrEmpty("language", Language);
            // The level and payingUser keys use plain Add and so always appear. Every other key
            // goes through the conditional helpers.
            json.Add("level", UserLevel);
            // The null-conditional call passes null when no people event is set, instead of
            // throwing, and the helper then decides whether "pl" is written.
            json.AddIfValueNotNull("pl", PeopleEvent?.GetJson());
            json.Add("payingUser", Payer);
            json.AddIfValueNotNull("lifetime", Lifetime);
            json.AddIfValueNotNull("created", Created);
            json.AddIfValueNotNull("newUser", IsNewUser);
            json.AddIfValueNotNullOrEmpty("firstVersion", FirstVersion);
            json.AddIfValueNotNull("pCapacity", PayingCapacity);
            json.AddIfValueNotNull("pCount", PaymentsCount);
            json.AddIfValueNotNull("pSum", PaymentsSum);
            json.AddIfValueNotNull("sbsCount", SBSPaymentsCount);
            json.AddIfValueNotNull("sbsSum", SBSPaymentsSum);
            json.AddIfValueNotNull("channel", Channel);
            json.AddIfValueNotNull("campaign", Campaign);

            return json;
        }
    }
}
