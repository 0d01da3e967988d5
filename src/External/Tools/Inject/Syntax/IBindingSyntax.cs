/*
 * Base of the fluent binding steps, giving access to the binding being built.
 */
using LansaVan.Core.External.Tools.Inject.Bindings;

namespace LansaVan.Core.External.Tools.Inject.Syntax
{
    internal interface IBindingSyntax : IFluentSyntax
    {
        IBinding Binding { get; }
    }

}
