/*
 * A binding ties a key and a target type to a factory expression that it resolves against a
 * resolution root. The scope enum chooses Transient or Singleton, both defaulting to their zero
 * values. The binding-type enum chooses Self or Type. Release is declared beside Resolve.
 */
using System;
using LansaVan.Core.External.Tools.Inject.Syntax;

namespace LansaVan.Core.External.Tools.Inject.Bindings
{
    internal enum BindingScopes
    {
        Transient = 0,
        Singleton = 1
    }

    internal enum BindingTypes
    {
        Self = 0,
        Type = 1
    }

    internal interface IBinding
    {
        string Key { get; set; }

        Type TargetType { get; set; }

        BindingTypes BindingType { get; set; }

        BindingScopes BindingScope { get; set; }

        Func<IResolutionRoot, object> Expression { get; set; }

        object Resolve(IResolutionRoot resolutionRoot);

        void Release();
    }
}
