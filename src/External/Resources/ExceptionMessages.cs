/*
 * Returns fixed and templated message texts about storage, SDK and activity lifecycle state. The
 * two instance messages interpolate a Type, which prints its full name, so typeof(string) gives
 * "Instance of [System.String] type is initialized".
 */
using System;

namespace LansaVan.Core.External.Resources
{
    internal static class ExceptionMessages
    {
        #region Internal

        public static string StorageIsAlreadyInitialized()
        {
            return "The storage is already initialized";
        }

        public static string SdkIsNotInitialized()
        {
            return "The SDK is not initialized";
        }

        public static string ActivityCannotBeStartedBeforeSdkStarts()
        {
            return "Activity cannot be launched before the SDK starts";
        }

        public static string SdkIsAlreadyRunning()
        {
            return "The SDK is already running";
        }

        public static string InstanceOfTypeIsInitialized(Type type)
        {
            return $"Instance of [{type}] type is initialized";
        }

        public static string InstanceOfTypeIsNotInitialized(Type type)
        {
            return $"Instance of [{type}] type is not initialized";
        }

        #endregion
    }
}
