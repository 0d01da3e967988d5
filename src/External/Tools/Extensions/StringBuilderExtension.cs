/*
 * Appends a fixed string only when a separate checked value is present: a non-empty string, a
 * nonzero long or double, or a nullable with a value. The checked value itself is never appended.
 */
namespace LansaVan.Core.External.Tools.Extensions
{
    using System;
    using System.Text;

    internal static class StringBuilderExtension
    {
        public static void AppendIfNotNullOrEmpty(this StringBuilder stringBuilder, string checking, string append)
        {
            if (!string.IsNullOrEmpty(checking))
            {
                stringBuilder.Append(append);
            }
        }

        public static void AppendIfNotDefault(this StringBuilder stringBuilder, long checking, string append)
        {
            if (checking != default(long))
            {
                stringBuilder.Append(append);
            }
        }

        public static void AppendIfNotDefault(this StringBuilder stringBuilder, double checking, string append)
        {
            // Appends only when the value differs from zero by more than double.Epsilon. Both 0.0
            // and -0.0 are skipped, and so is NaN, because comparing NaN is false.
            if (!(Math.Abs(checking - default(double)) > double.Epsilon))
            {
                return;
            }

            stringBuilder.Append(append);
        }

        public static void AppendIfNotNull<T>(this StringBuilder stringBuilder, T? checking, string append)
            where T : struct
        {
            if (!checking.HasValue)
            {
                return;
            }

            stringBuilder.Append(append);
        }
    }
}
