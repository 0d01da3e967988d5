/*
 * Immutable type-and-key pair that the kernel uses as its dictionary key. Equality comes from
 * BindingIdentifiersEqualityComparer, because this class does not override Equals.
 */
namespace LansaVan.Core.External.Tools.Inject.Bindings
{
    using System;

    internal class BindingIdentifier
    {
        public Type Type { get; }

        public string Key { get; }

        public BindingIdentifier(Type type, string key)
        {
            this.Type = type;
            this.Key = key;
        }

        public override string ToString()
        {
            return string.Format("Binding identifier of '{0}' type and '{1}' key", this.Type, this.Key);
        }
    }
}
