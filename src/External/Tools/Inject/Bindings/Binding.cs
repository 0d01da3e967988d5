/*
 * Holds one registration of the injection container: the target type and optional key it answers
 * for, a factory delegate and a scope. Resolve runs the factory on every call for transient
 * bindings, or once for singletons, whose result is cached until Release clears it. Nothing here
 * is synchronised; InjectKernel calls Resolve under its lock.
 */
namespace LansaVan.Core.External.Tools.Inject.Bindings
{
    using System;
    using Exceptions;
    using Syntax;

    internal sealed class Binding : IBinding
    {
        private object instance;

        public string Key { get; set; }

        public Type TargetType { get; set; }

        public BindingTypes BindingType { get; set; }

        public BindingScopes BindingScope { get; set; }

        public Func<IResolutionRoot, object> Expression { get; set; }

        public Binding(Type targetType, string key)
        {
            Ensure.ArgumentNotNull(targetType, "targetType");

            this.TargetType = targetType;
            this.Key = key;
        }

        public object Resolve(IResolutionRoot resolutionRoot)
        {
            object resolveInstance;

            switch (this.BindingScope)
            {
                case BindingScopes.Transient:
                    resolveInstance = this.Expression(resolutionRoot);
                    break;
                case BindingScopes.Singleton:
                    // The first non-null result is stored. A null result is not cached, so the
                    // factory runs again on the next call and the check below throws.
                    resolveInstance = this.instance ?? (this.instance = this.Expression(resolutionRoot));
                    break;
                default:
                    // Any scope other than Transient or Singleton cannot be resolved.
                    throw new ActivationException(ExceptionFormatter.CouldNotResolveBinding(this.TargetType));
            }

            if (resolveInstance == null)
            {
                throw new ActivationException(ExceptionFormatter.CouldNotResolveBinding(this.TargetType));
            }

            return resolveInstance;
        }

        public void Release()
        {
            // Transient results are never held, so there is nothing to release.
            if (this.BindingScope == BindingScopes.Transient || this.instance == null)
            {
                return;
            }

            var releasable = this.instance as IReleasable;
            if (releasable != null)
            {
                // Only a cached singleton that implements IReleasable is released. Clearing the
                // field afterwards makes the next Resolve call the factory again.
                releasable.Release();
            }

            this.instance = null;
        }
    }
}
