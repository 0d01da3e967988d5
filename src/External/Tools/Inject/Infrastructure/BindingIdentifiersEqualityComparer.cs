/*
 * Gives BindingIdentifier value equality, so the kernel's dictionary treats two identifiers with
 * the same type and key as one entry.
 */
namespace LansaVan.Core.External.Tools.Inject.Infrastructure
{
    using System.Collections.Generic;
    using Bindings;

    internal class BindingIdentifiersEqualityComparer : IEqualityComparer<BindingIdentifier>
    {
        public bool Equals(BindingIdentifier x, BindingIdentifier y)
        {
            if (ReferenceEquals(x, y))
            {
                return true;
            }

            if (x == null)
            {
                return false;
            }

            if (y == null)
            {
                return false;
            }

            if (x.GetType() != y.GetType())
            {
                return false;
            }

            // Keys are compared ordinally and case-sensitively, and two null keys are equal.
            return x.Type == y.Type &&
                   x.Key == y.Key;
        }

        public int GetHashCode(BindingIdentifier obj)
        {
            unchecked
            {
                // Null parts hash as 0. Multiplying the type hash by 397 before the XOR mixes the
                // two parts, and unchecked lets the product wrap on overflow instead of throwing.
                return ((obj.Type != null ? obj.Type.GetHashCode() : 0) * 397) ^
                       (obj.Key != null ? obj.Key.GetHashCode() : 0);
            }
        }
    }
}
