/*
 * Argument checks that report a failure by logging an error through ValidationLogs and returning
 * false, rather than throwing, so each caller decides what to do with a rejected value. The
 * InInterval methods test inclusive bounds for int, long and double. The NotNull, NotEmpty and
 * NotNullOrEmpty families differ in how they treat null: NotEmpty lets null pass and
 * NotNullOrEmpty rejects it. Each method logs at most one error, for the first check that fails.
 */
using System.Collections;
using LansaVan.Core.External.Resources;
using LansaVan.Core.Internal.Logs;

namespace LansaVan.Core.Internal.Restrictions
{
    internal class Validator : IValidator
    {
        public long? NumberOfCurrencies { get; set; }

        /// <summary>
        /// Both bounds are inclusive: with min 1 and max 5, the values 1 and 5 pass, while 0 or 6
        /// log an error and return false.
        /// </summary>
        public bool InInterval(string method, string argument, int value, int min, int max)
        {
            if (value < min)
            {
                Log.Error(this, ValidationLogs.ValuesIsLessThanMinPermittedValue(method, argument, value, min));
                return false;
            }

            if (value > max)
            {
                Log.Error(this, ValidationLogs.ValuesIsGreaterThanMaxPermittedValue(method, argument, value, max));
                return false;
            }

            return true;
        }

        public bool InInterval(string method, string argument, long value, long min, long max)
        {
            if (value < min)
            {
                Log.Error(this, ValidationLogs.ValuesIsLessThanMinPermittedValue(method, argument, value, min));
                return false;
            }

            if (value > max)
            {
                Log.Error(this, ValidationLogs.ValuesIsGreaterThanMaxPermittedValue(method, argument, value, max));
                return false;
            }

            return true;
        }

        /// <summary>
        /// NaN is rejected first because every comparison with NaN is false, so it would otherwise
        /// pass both bound checks; infinities get their own message before the bounds are reached.
        /// </summary>
        public bool InInterval(string method, string argument, double value, double min, double max)
        {
            if (double.IsNaN(value))
            {
                Log.Error(this, ValidationLogs.ArgumentCannotBeNan(method, argument));
                return false;
            }

            if (double.IsInfinity(value))
            {
                Log.Error(this, ValidationLogs.ArgumentCannotBeInfinity(method, argument));
                return false;
            }

            if (value < min)
            {
                Log.Error(this, ValidationLogs.ValuesIsLessThanMinPermittedValue(method, argument, value, min));
                return false;
            }

            if (value > max)
            {
                Log.Error(this, ValidationLogs.ValuesIsGreaterThanMaxPermittedValue(method, argument, value, max));
                return false;
            }

            return true;
        }

        /// <summary>
        /// For a non-nullable value type, value == null is always false, so this returns true; it
        /// rejects only null references and null Nullable values.
        /// </summary>
        public bool NotNull<TValue>(string method, string argument, TValue value)
        {
            if (value == null)
            {
                Log.Error(this, ValidationLogs.ArgumentIsNull(method, argument));
                return false;
            }

            return true;
        }

        /// <summary>
        /// Null is accepted here and only a zero-length string fails; NotNullOrEmpty rejects null
        /// as well.
        /// </summary>
        public bool NotEmpty(string method, string argument, string value)
        {
            if (value == null)
            {
                return true;
            }

            if (value.Length == 0)
            {
                Log.Error(this, ValidationLogs.ArgumentIsEmpty(method, argument));
                return false;
            }

            return true;
        }

        /// <summary>
        /// Same rule for collections: null passes, and a Count of 0 fails.
        /// </summary>
        public bool NotEmpty(string method, string argument, ICollection collection)
        {
            if (collection == null)
            {
                return true;
            }

            if (collection.Count == 0)
            {
                Log.Error(this, ValidationLogs.ArgumentIsEmpty(method, argument));
                return false;
            }

            return true;
        }

        /// <summary>
        /// Null and empty get separate messages: null logs the null message, and "" logs the empty
        /// message.
        /// </summary>
        public bool NotNullOrEmpty(string method, string argument, string value)
        {
            if (value == null)
            {
                Log.Error(this, ValidationLogs.ArgumentIsNull(method, argument));
                return false;
            }

            if (value.Length == 0)
            {
                Log.Error(this, ValidationLogs.ArgumentIsEmpty(method, argument));
                return false;
            }

            return true;
        }

        public bool NotNullOrEmpty(string method, string argument, ICollection collection)
        {
            if (collection == null)
            {
                Log.Error(this, ValidationLogs.ArgumentIsNull(method, argument));
                return false;
            }

            if (collection.Count == 0)
            {
                Log.Error(this, ValidationLogs.ArgumentIsEmpty(method, argument));
                return false;
            }

            return true;
        }

        /// <summary>
        /// Length must match exactly: "abc" with length 3 passes, and with length 2 or 4 fails; the
        /// int Length is widened to long for the comparison.
        /// </summary>
        public bool NotNullAndLengthIsEqual(string method, string argument, string value, long length)
        {
            if (value == null)
            {
                Log.Error(this, ValidationLogs.ArgumentIsNull(method, argument));
                return false;
            }

            if (value.Length != length)
            {
                Log.Error(this, ValidationLogs.ArgumentLengthMustBeEqualTo(method, argument, value, length));
                return false;
            }

            return true;
        }
    }
}
