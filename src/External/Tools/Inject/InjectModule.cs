/*
 * Base for modules that declare bindings. The kernel calls OnLoad, which stores the binding root
 * and runs the subclass's Load, where Bind registers a binding at once and returns a builder to
 * configure it. Bind works only after OnLoad has set BindingRoot.
 */
namespace LansaVan.Core.External.Tools.Inject
{
    using Bindings;
    using Syntax;

    internal abstract class InjectModule : IInjectModule
    {
        protected InjectModule()
        {
        }

        protected internal IBindingRoot BindingRoot { get; private set; }

        public string Name
        {
            // The name is the full type name, so two instances of one module class cannot both be
            // loaded into a kernel.
            get { return this.GetType().FullName; }
        }

        public void OnLoad(IBindingRoot bindingRoot)
        {
            Ensure.ArgumentNotNull(bindingRoot, "bindingRoot");
            this.BindingRoot = bindingRoot;
            this.Load();
        }

        public abstract void Load();

        public IBindingToSyntax<T> Bind<T>(string key = null)
        {
            var binding = new Binding(typeof(T), key);

            this.BindingRoot.AddBinding(binding);

            return new BindingBuilder<T>(binding);
        }
    }
}
