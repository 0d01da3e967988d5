/*
 * The kernel both resolves and binds. It loads any number of modules in one call and releases its
 * hosted objects.
 */
using LansaVan.Core.External.Tools.Inject.Syntax;

namespace LansaVan.Core.External.Tools.Inject
{
    internal interface IInjectKernel :
        IResolutionRoot,
        IBindingRoot,
        IFluentSyntax
    {
        void Load(params IInjectModule[] module);

        void ReleaseHostedObjects();
    }
}
