/*
 * Chooses what a binding produces: a factory for the type itself, a factory for an implementation,
 * or a ready instance. The instance overload returns void, so no scope step can follow it.
 */
using System;
namespace LansaVan.Core.External.Tools.Inject.Syntax
{
    internal interface IBindingToSyntax<T> : IBindingSyntax
    {
        IBindingInSyntax<T> ToSelf(Func<IResolutionRoot, T> expression);

        IBindingInSyntax<T> To<TImplementation>(Func<IResolutionRoot, TImplementation> expression) where TImplementation : T;

        void To<TImplementation>(TImplementation instance) where TImplementation : T;
    }
}
