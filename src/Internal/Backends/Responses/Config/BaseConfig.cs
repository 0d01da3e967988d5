/*
 * Result base for RequestConfig, declaring no members of its own.
 */
namespace LansaVan.Core.Internal.Backends.Responses.Config
{
    internal abstract class BaseConfig
    {
    }
}
