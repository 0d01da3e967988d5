/*
 * Fluent helper returned by InjectModule.Bind that fills in the binding it wraps: To and ToSelf
 * set the binding type and factory, and InSingletonScope and InTransientScope set the scope. The
 * binding is already registered with the kernel when the builder is made, so each call changes a
 * live registration.
 */
namespace LansaVan.Core.External.Tools.Inject.Bindings
{
    using System;
    using Syntax;

    internal class BindingBuilder<T> : IBindingBuilder<T>
    {
        public IBinding Binding { get; }

        public BindingBuilder(IBinding binding)
        {
            Ensure.ArgumentNotNull(binding, "binding");
            this.Binding = binding;
        }

        public IBindingInSyntax<T> ToSelf(Func<IResolutionRoot, T> expression)
        {
            Ensure.ArgumentNotNull(expression, "expression");
            this.Binding.BindingType = BindingTypes.Self;
            // The typed factory is wrapped so it fits the binding's object-returning Expression.
            this.Binding.Expression = resolutionRoot => expression(resolutionRoot);
            return this;
        }

        public IBindingInSyntax<T> To<TImplementation>(Func<IResolutionRoot, TImplementation> expression)
            where TImplementation : T
        {
            Ensure.ArgumentNotNull(expression, "expression");
            this.Binding.BindingType = BindingTypes.Type;
            this.Binding.Expression = resolutionRoot => expression(resolutionRoot);
            return this;
        }

        /// <summary>
        /// The given instance is captured and always returned as a singleton. Returning void ends
        /// the chain, so no scope call can follow. A null instance makes every Resolve throw
        /// ActivationException.
        /// </summary>
        public void To<TImplementation>(TImplementation instance)
            where TImplementation : T
        {
            this.Binding.BindingType = BindingTypes.Type;
            this.Binding.Expression = resolutionRoot => instance;
            this.Binding.BindingScope = BindingScopes.Singleton;
        }

        public void InSingletonScope()
        {
            this.Binding.BindingScope = BindingScopes.Singleton;
        }

        public void InTransientScope()
        {
            this.Binding.BindingScope = BindingScopes.Transient;
        }

        Type IFluentSyntax.GetType() { return this.GetType(); }
    }
}
