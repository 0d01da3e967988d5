/*
 * Typed shortcuts over IResolutionRoot.Resolve that cast the result to T and can run a
 * configurator on it. The TryGet forms turn an ActivationException into default(T).
 */
namespace LansaVan.Core.External.Tools.Inject.Syntax
{
    using System;
    using Exceptions;

    internal static class ResolutionExtensions
    {
        public static T Get<T>(this IResolutionRoot root, string key = null)
        {
            // The cast throws InvalidCastException if the bound object is not a T.
            return (T)root.Resolve(typeof(T), key);
        }

        public static T Get<T>(this IResolutionRoot root, Action<T> configurator, string key = null)
        {
            var value = (T)root.Resolve(typeof(T), key);

            if (configurator != null)
            {
                configurator(value);
            }

            return value;
        }

        public static T TryGet<T>(this IResolutionRoot root, string key = null)
        {
            return TryGet<T>(root, typeof(T), key);
        }

        public static T TryGet<T>(this IResolutionRoot root, Action<T> configurator, string key = null)
        {
            var value = TryGet<T>(root, typeof(T), key);

            // The configurator also runs when resolution fell back to default(T), so it may
            // receive null.
            if (configurator != null)
            {
                configurator(value);
            }

            return value;
        }

        /// <summary>
        /// Only ActivationException is caught; a missing binding or a failed cast still throws.
        /// </summary>
        private static T TryGet<T>(this IResolutionRoot root, Type type, string key)
        {
            try
            {
                return (T)root.Resolve(type, key);
            }
            catch (ActivationException)
            {
                return default(T);
            }
        }
    }
}
