/*
 * The point where a finished binding object is registered.
 */
using LansaVan.Core.External.Tools.Inject.Bindings;

namespace LansaVan.Core.External.Tools.Inject.Syntax
{
    internal interface IBindingRoot : IFluentSyntax
    {
        void AddBinding(IBinding binding);
    }
}
