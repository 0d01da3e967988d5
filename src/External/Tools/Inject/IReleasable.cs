/*
 * A single-method contract for objects that their owner can release.
 */
namespace LansaVan.Core.External.Tools.Inject
{
    internal interface IReleasable
    {
        void Release();
    }
}
