/*
 * Builds validation message texts about calls that are rejected, truncated or skipped. Most take
 * the calling method's name and start with the shared InMethodAnErrorHasOccurred prefix. The
 * specific problem follows, usually on a tab-indented line. The configuration exclusion, tracking,
 * session-not-active, backend restriction and cancellation messages use their own wording without
 * the prefix. Generic overloads print their values through ToString, so the caller's type decides
 * the format.
 */
namespace LansaVan.Core.External.Resources
{
    internal static class ValidationLogs
    {
        /// <summary>
        /// For method "Initialize" this returns "In the Initialize method an error has occurred:",
        /// and callers append the detail after it.
        /// </summary>
        private static string InMethodAnErrorHasOccurred(string method)
        {
            return "In the " + method + " method an error has occurred:";
        }

        #region Sdk

        /// <summary>
        /// In the Sdk region the detail follows the prefix after a space on the same line. Most
        /// Internal region messages start the detail on a new line instead.
        /// </summary>
        public static string SdkIsAlreadyInitialized(string method)
        {
            return InMethodAnErrorHasOccurred(method) + " The SDK is already initialized";
        }

        public static string CallMethodBeforeInitialized(string method)
        {
            // method appears twice, so "Foo" gives "In the Foo method an error has occurred: Call
            // the Foo before calling the Initialize method."
            return InMethodAnErrorHasOccurred(method) + " Call the " + method + " before calling the Initialize method.";
        }

        public static string SdkIsNotInitializedYet(string method)
        {
            return InMethodAnErrorHasOccurred(method) + " The SDK is not initialized yet!";
        }

        #endregion

        #region ConfigurationCache

        public static string AllEventsAreExcluded()
        {
            return "All events are excluded by project configuration";
        }

        public static string EventWithCodeIsExcluded(string code)
        {
            return "Event '" + code + "' is excluded by project configuration";
        }

        /// <summary>
        /// argument prints through its ToString inside single quotes, next to the event code.
        /// </summary>
        public static string EventWithCodeAndArgumentIsExcluded<T>(string code, T argument)
        {
            return $"Event '{code}' with '{argument}' argument is excluded by project configuration";
        }

        #endregion

        #region UserCard

        /// <summary>
        /// type is a caller-supplied description printed after "must be", and value prints through
        /// its ToString.
        /// </summary>
        public static string ValueOfReservedKeyMustBe<T>(string key, T value, string type)
        {
            return $"Invalid value! The [{value}] value of the reserved key [{key}] must be {type}";
        }

        /// <summary>
        /// min and max share T, so both bounds come from one type. The range is shown as a closed
        /// interval, such as [0, 100].
        /// </summary>
        public static string ValueOfReservedKeyMustBeInRange<T>(string key, string type, T min, T max)
        {
            return $"Invalid value! The value of the reserved key [{key}] must be of {type} type in the range [{min}, {max}]";
        }

        #endregion

        #region Internal

        /// <summary>
        /// The message has three lines: the prefix, the argument name with its full original value,
        /// and max in quotes as the length the string was cut to.
        /// </summary>
        public static string StringWasTruncatedTo(string method, string argument, string value, long max)
        {
            return $"{InMethodAnErrorHasOccurred(method)}" +
                   $"\n\t{argument}: {value} is longer than it is permitted." +
                   $"\n\tThe string was truncated to '{max}'!";
        }

        public static string ExecutionOfMethodWasCanceled(string method)
        {
            return "Execution of the " + method + " method was canceled!";
        }

        /// <summary>
        /// value and min share T. For example, argument "level", value -1 and min 0 give "level
        /// [-1] is less than the min [0] permitted value!".
        /// </summary>
        public static string ValuesIsLessThanMinPermittedValue<T>(string method, string argument, T value, T min)
        {
            return $"{InMethodAnErrorHasOccurred(method)}" +
                   $"\n\t{argument} [{value}] is less than the min [{min}] permitted value!";
        }

        /// <summary>
        /// Mirror of the minimum check, using the max bound.
        /// </summary>
        public static string ValuesIsGreaterThanMaxPermittedValue<T>(string method, string argument, T value, T max)
        {
            return $"{InMethodAnErrorHasOccurred(method)}" +
                   $"\n\t{argument} [{value}] is greater than the max [{max}] permitted value!";
        }

        public static string ArgumentIsNull(string method, string argument)
        {
            return InMethodAnErrorHasOccurred(method) + "\n\t " + argument + " is null!";
        }

        public static string ArgumentIsEmpty(string method, string argument)
        {
            return InMethodAnErrorHasOccurred(method) + "\n\t" + argument + " is empty!";
        }

        public static string ArgumentMustBeOfValidType(string method, string argument, string type)
        {
            return InMethodAnErrorHasOccurred(method) + "\n\t" + argument +
                   "\n\tParameter must be of valid type (Bool, Int, Double, String).";
        }

        /// <summary>
        /// NaN and Infinity have separate texts. Both name only the argument, not its value.
        /// </summary>
        public static string ArgumentCannotBeNan(string method, string argument)
        {
            return InMethodAnErrorHasOccurred(method) + "\n\t" + argument + "\n\tParameter cannot be NaN.";
        }

        public static string ArgumentCannotBeInfinity(string method, string argument)
        {
            return InMethodAnErrorHasOccurred(method) + "\n\t" + argument + "\n\tParameter cannot be Infinity.";
        }

        /// <summary>
        /// value is the offending text and size the required length, so "abc" with 4 reports
        /// "Parameter [abc] length must be equal to [4]."
        /// </summary>
        public static string ArgumentLengthMustBeEqualTo(string method, string argument, string value, long size)
        {
            return $"{InMethodAnErrorHasOccurred(method)}" +
                   $"\n\t{argument} is invalid" +
                   $"\n\tParameter [{value}] length must be equal to [{size}].";
        }

        /// <summary>
        /// The active and inactive session states have mirrored messages that share the prefix.
        /// </summary>
        public static string SessionIsAlreadyActive(string method)
        {
            return InMethodAnErrorHasOccurred(method) + "\n\tThe session is already active!";
        }

        public static string SessionIsAlreadyInactive(string method)
        {
            return InMethodAnErrorHasOccurred(method) + "\n\tThe session is already inactive!";
        }

        /// <summary>
        /// This and the next three messages lead with the method name and do not use the shared
        /// prefix.
        /// </summary>
        public static string TrackingIsNotAvailable(string method)
        {
            return "The method " + method + " cannot be executed because tracking is not available!";
        }

        public static string SessionIsNotActive(string method)
        {
            return "The method " + method + " cannot be executed because session is not active!";
        }

        public static string MethodRestrictedByBackend(string method)
        {
            return
                $"The method {method} cannot be executed because SDK was restricted by backend!";
        }

        /// <summary>
        /// This overload also names the restricted parameter, printed through its ToString.
        /// </summary>
        public static string MethodRestrictedByBackend<T>(string method, T parameter)
        {
            return
                $"The method {method} cannot be executed because parameter [{parameter}] was restricted by backend!";
        }

        /// <summary>
        /// The key is bracketed on the line after the prefix.
        /// </summary>
        public static string KeyRestricted(string method, string key)
        {
            return InMethodAnErrorHasOccurred(method) + "\n\tThe [" + key + "] key is restricted!";
        }

        #endregion

        #region CrashCounter

        /// <summary>
        /// Same wording as the ConfigurationCache exclusion messages, with a key in place of an
        /// argument.
        /// </summary>
        public static string EventWithCodeAndKeyIsExcluded(string code, string key)
        {
            return "Event '" + code + "' with '" + key + "' key is excluded by project configuration";
        }

        #endregion
    }
}
