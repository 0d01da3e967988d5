/*
 * A named module that registers bindings. Bind starts a fluent binding whose key is optional, and
 * OnLoad receives the binding root.
 */
using LansaVan.Core.External.Tools.Inject.Syntax;

namespace LansaVan.Core.External.Tools.Inject
{
    internal interface IInjectModule
    {
        string Name { get; }

        void Load();

        void OnLoad(IBindingRoot root);

        IBindingToSyntax<T> Bind<T>(string key = null);
    }
}
