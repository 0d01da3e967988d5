/*
 * Container that owns modules and bindings behind one lock. Loading a module calls its OnLoad,
 * during which the module's Bind calls come back through AddBinding and register under a
 * type-and-key identifier. Resolve later finds that identifier and asks the binding for an
 * instance, and ReleaseHostedObjects lets every binding drop cached singletons. The lock is
 * re-entrant for the same thread, so AddBinding during Load, and nested resolves from inside
 * factories, do not deadlock.
 */
namespace LansaVan.Core.External.Tools.Inject
{
    using System;
    using System.Collections.Generic;
    using Bindings;
    using Exceptions;
    using Infrastructure;
    using Syntax;

    internal class InjectKernel : IInjectKernel
    {
        private readonly object kernelLockObject = new object();
        private readonly Dictionary<string, IInjectModule> kernelModules = new Dictionary<string, IInjectModule>();

        private readonly Dictionary<BindingIdentifier, IBinding> kernelBindings =
            new Dictionary<BindingIdentifier, IBinding>(new BindingIdentifiersEqualityComparer());

        public InjectKernel(params IInjectModule[] modules)
        {
            Ensure.ArgumentNotNull(modules, "modules");
            this.Load(modules);
        }

        public void Load(params IInjectModule[] modules)
        {
            Ensure.ArgumentNotNull(modules, "modules");

            lock (this.kernelLockObject)
            {
                // Modules are processed in order; if one throws, the modules before it stay loaded
                // and the rest are not processed.
                foreach (var module in modules)
                {
                    if (string.IsNullOrEmpty(module.Name))
                    {
                        throw new NotSupportedException(ExceptionFormatter.ModulesWithNullOrEmptyNamesAreNotSupported(
                            module.GetType()));
                    }

                    IInjectModule existingModule;
                    if (this.kernelModules.TryGetValue(module.Name, out existingModule))
                    {
                        throw new NotSupportedException(ExceptionFormatter.ModuleWithSameNameIsAlreadyLoaded(module,
                            existingModule));
                    }

                    // OnLoad runs before the module is recorded. If it throws, the module is not
                    // recorded, but bindings it had already added stay registered.
                    module.OnLoad(this);

                    this.kernelModules.Add(module.Name, module);
                }
            }
        }

        public object Resolve(Type type, string key = null)
        {
            Ensure.ArgumentNotNull(type, "type");

            lock (this.kernelLockObject)
            {
                var identifier = new BindingIdentifier(type, key);

                IBinding binding;
                if (this.kernelBindings.TryGetValue(identifier, out binding))
                {
                    return binding.Resolve(this);
                }

                // A missing type-and-key pair throws InjectException; failures inside a found
                // binding come from Binding.Resolve instead.
                throw new InjectException(ExceptionFormatter.BindingNotFound(type, key));
            }
        }

        public void AddBinding(IBinding binding)
        {
            Ensure.ArgumentNotNull(binding, "binding");

            lock (this.kernelLockObject)
            {
                var identifier = new BindingIdentifier(binding.TargetType, binding.Key);
                // A second binding with the same type and key makes Dictionary.Add throw
                // ArgumentException.
                this.kernelBindings.Add(identifier, binding);
            }
        }

        public void ReleaseHostedObjects()
        {
            lock (this.kernelLockObject)
            {
                foreach (var kernelBinding in this.kernelBindings)
                {
                    // Bindings stay registered; only their cached instances are dropped.
                    kernelBinding.Value.Release();
                }
            }
        }

        Type IFluentSyntax.GetType() { return this.GetType(); }
    }
}
