namespace LansaVan.Core.External.Tools.Inject.Bindings
{
    using Syntax;

    /// <summary>
    /// The whole fluent chain of one binding: the target first, then the scope.
    /// </summary>
    internal interface IBindingBuilder<T> : IBindingToSyntax<T>, IBindingInSyntax<T>
    {
    }
}
