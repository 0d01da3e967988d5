/*
 * Checks arguments and returns a bool, taking method and argument names with each value. Interval
 * checks cover int, long and double, and the empty checks accept strings or a non-generic
 * ICollection.
 */
using System.Collections;

namespace LansaVan.Core.Internal.Restrictions
{
    internal interface IValidator
    {
        /// <summary>
        /// Nullable, so the currency count can be left unset.
        /// </summary>
        long? NumberOfCurrencies { get; set; }

        bool InInterval(string method, string argument, int value, int min, int max);

        bool InInterval(string method, string argument, long value, long min, long max);

        bool InInterval(string method, string argument, double value, double min, double max);

        bool NotNull<TValue>(string method, string argument, TValue value);

        bool NotEmpty(string method, string argument, string value);

        bool NotEmpty(string method, string argument, ICollection collection);

        bool NotNullOrEmpty(string method, string argument, string value);

        bool NotNullOrEmpty(string method, string argument, ICollection collection);

        /// <summary>
        /// Combines a null check with an exact length match against a long length.
        /// </summary>
        bool NotNullAndLengthIsEqual(string method, string argument, string value, long length);
    }
}
