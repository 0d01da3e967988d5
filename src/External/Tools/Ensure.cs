/*
 * Guard methods that return normally when their condition holds and throw otherwise. The argument
 * checks take the name to report in the exception, and the initialization checks take the type to
 * name in the message.
 */
using System;
using LansaVan.Core.External.Resources;

namespace LansaVan.Core.External.Tools
{
    static class Ensure
    {
        public static void ArgumentNotNull(object argument, string name)
        {
            if (argument == null)
                throw new ArgumentNullException(name, "The argument is null!");
        }

        /// <summary>
        /// Throws NullReferenceException rather than ArgumentNullException, for a value that is not
        /// one of the caller's parameters.
        /// </summary>
        public static void ReferenceNotNull(object reference, string name)
        {
            if (reference == null)
                throw new NullReferenceException($"The '{name}' reference is null!");
        }

        /// <summary>
        /// The exception type tells null from empty: null gives ArgumentNullException and "" gives
        /// ArgumentOutOfRangeException. A whitespace-only string such as " " passes.
        /// </summary>
        public static void ArgumentNotNullOrEmpty(string argument, string name)
        {
            if (argument == null)
                throw new ArgumentNullException(name, "The argument is null!");
            if (argument.Length == 0)
                throw new ArgumentOutOfRangeException(name, "The string is empty!");
        }

        public static void ArgumentNotNullOrEmpty<T>(T[] argument, string name)
        {
            if (argument == null)
                throw new ArgumentNullException(name, "The argument is null!");
            if (argument.Length == 0)
                throw new ArgumentOutOfRangeException(name, "The array is empty!");
        }
        
        /// <summary>
        /// Throws when the flag is false. NotInitialized below is the mirror and throws when the
        /// flag is true.
        /// </summary>
        public static void Initialized(Type type, bool initialized)
        {
            if (!initialized)
            {
                throw new InvalidOperationException(ExceptionMessages.InstanceOfTypeIsNotInitialized(type));
            }
        }
        
        public static void NotInitialized(Type type, bool initialized)
        {
            if (initialized)
            {
                throw new InvalidOperationException(ExceptionMessages.InstanceOfTypeIsInitialized(type));
            }
        }
    }
}
