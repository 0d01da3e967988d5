/*
 * Holds two string key constants for the main and network queues, each equal to its own name.
 */
namespace LansaVan.Core.External
{
    internal static class CoreInjectIdentifiers
    {
        public const string MAIN_QUEUE_INJECT_KEY = "MAIN_QUEUE_INJECT_KEY";
        public const string NETWORK_QUEUE_INJECT_KEY = "NETWORK_QUEUE_INJECT_KEY";
    }
}
