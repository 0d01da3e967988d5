/*
 * Declares a releasable contract for a string-keyed custom parameter store with typed setters and
 * getters for bool, long, double and string values. It also tracks which entries were updated,
 * alongside events for card changes, clearing and filled parameters. Updated entries are queried
 * with ContainsUpdates and GetUpdatedParameters, and ReleaseUpdated is their matching release
 * call.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using LansaVan.Core.External.Tools.Inject;

namespace LansaVan.Core.Internal.Services.Implementations
{
    internal interface IPeopleService : IReleasable
    {
        event Func<Task> OnUserCardChange;

        event Func<Task> OnClearedCard;

        event Func<Task> OnFilledCustomParams;

        void SendPeopleCard();

        void ClearCustomParams();

        long GetCustomParamsCount();

        bool IsNeedToClear { get; set; }

        string[] GetKeys();

        bool Contains(string key);

        void SetNull(string key);

        void RemoveNulls();

        bool Remove(string key);

        void Clear();

        /// <summary>
        /// Each SetValue overload returns a bool result that callers can check.
        /// </summary>
        bool SetValue(string key, bool value);

        bool SetValue(string key, long value);

        bool SetValue(string key, double value);

        bool SetValue(string key, string value);

        bool TryGetBool(string key, out bool result);

        bool TryGetLong(string key, out long result);

        bool TryGetDouble(string key, out double result);

        bool TryGetString(string key, out string result);

        /// <summary>
        /// TryGetAny reports success through its bool, while GetAny returns the object with no
        /// success flag.
        /// </summary>
        bool TryGetAny(string key, out object result);

        object GetAny(string key);

        bool ContainsUpdates();

        void ReleaseUpdated();

        /// <summary>
        /// This returns every parameter, while GetUpdatedParameters returns only the tracked
        /// updates.
        /// </summary>
        IReadOnlyDictionary<string, object> GetEntireParameters();

        IReadOnlyDictionary<string, object> GetUpdatedParameters();
    }
}
