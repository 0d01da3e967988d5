/*
 * Classifies a Type as an integer or floating-point numeric type by its TypeCode, unwrapping
 * Nullable<T> first. Both methods return false for null and for any non-numeric type, such as
 * string or a class.
 */
using System;

namespace LansaVan.Core.External.Tools.Extensions
{
    internal static class TypeExtension
    {
        public static bool IsIntegerType(this Type type)
        {
            if (type == null)
            {
                return false;
            }

            // Nullable<T> and other non-primitive types report TypeCode.Object. Only Nullable<T>
            // is unwrapped to its underlying type, and anything else is rejected here.
            if (Type.GetTypeCode(type) == TypeCode.Object)
            {
                if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Nullable<>))
                {
                    type = Nullable.GetUnderlyingType(type);
                }
                else
                {
                    return false;
                }
            }

            // Type.GetTypeCode returns an enum's underlying code, so enums such as DayOfWeek count
            // as integer types. Char also counts, while Boolean does not.
            switch (Type.GetTypeCode(type))
            {
                case TypeCode.Char:
                case TypeCode.SByte:
                case TypeCode.Byte:
                case TypeCode.Int16:
                case TypeCode.UInt16:
                case TypeCode.Int32:
                case TypeCode.UInt32:
                case TypeCode.Int64:
                case TypeCode.UInt64:
                    return true;
                default:
                    return false;
            }
        }

        public static bool IsFloatType(this Type type)
        {
            if (type == null)
            {
                return false;
            }

            if (Type.GetTypeCode(type) == TypeCode.Object)
            {
                if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Nullable<>))
                {
                    type = Nullable.GetUnderlyingType(type);
                }
                else
                {
                    return false;
                }
            }

            // Decimal counts as a float type here, alongside Single and Double. int? unwraps to
            // Int32 and returns false.
            switch (Type.GetTypeCode(type))
            {
                case TypeCode.Single:
                case TypeCode.Double:
                case TypeCode.Decimal:
                    return true;

                default:
                    return false;
            }
        }
    }
}
