/*
 * The last fluent step, which chooses singleton or transient scope for the binding.
 */
namespace LansaVan.Core.External.Tools.Inject.Syntax
{
    internal interface IBindingInSyntax<T> : IBindingSyntax
    {
        void InSingletonScope();
        void InTransientScope();
    }
}
