/*
 * Declares three string getters for the application's bundle, version and build version.
 */
namespace LansaVan.Core.External.Dependencies.Providers
{
    internal interface IApplicationProvider
    {
        string GetBundle();

        string GetApplicationVersion();

        string GetApplicationBuildVersion();
    }
}
