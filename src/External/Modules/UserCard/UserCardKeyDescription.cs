/*
 * Describes a user card key by its value Type and a type name, and checks the type with Ensure in
 * both constructors. The one-argument constructor takes type.Name, so typeof(bool) gets "Boolean".
 * The other constructor needs a non-empty explicit name.
 */
using System;
using LansaVan.Core.External.Tools;

namespace LansaVan.Core.External.Modules.UserCard
{
    internal class UserCardKeyDescription
    {
        public Type Type;
        public string TypeName;

        public UserCardKeyDescription(Type type)
        {
            Ensure.ArgumentNotNull(type, nameof(type));
            Type = type;
            TypeName = type.Name;
        }

        public UserCardKeyDescription(Type type, string typeName)
        {
            Ensure.ArgumentNotNull(type, nameof(type));
            Ensure.ArgumentNotNullOrEmpty(typeName, nameof(typeName));
            Type = type;
            TypeName = typeName;
        }
    }
}
