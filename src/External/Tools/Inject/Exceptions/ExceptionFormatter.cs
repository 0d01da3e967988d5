/*
 * Builds the message texts for the injection container's exceptions, each inserting the offending
 * type, key or module into a fixed sentence.
 */
namespace LansaVan.Core.External.Tools.Inject.Exceptions
{
    using System;
    using System.IO;

    internal static class ExceptionFormatter
    {
        public static string ModulesWithNullOrEmptyNamesAreNotSupported(Type type)
        {
            return string.Format("Module of type ({0}) with null or empty name are not supported", type);
        }

        public static string BindingWithSameTargetTypeAlreadyBound(Type type)
        {
            return string.Format("Binding with same target type ({0}) already bound", type);
        }

        public static string ModuleWithSameNameIsAlreadyLoaded(IInjectModule newModule, IInjectModule existingModule)
        {
            // This message spans two lines written with WriteLine, so it ends with the platform
            // newline.
            using (var builder = new StringWriter())
            {
                builder.WriteLine("Error loading module '{0}' of type {1}", newModule.Name, newModule.GetType());
                builder.WriteLine("Another module (of type {0}) with the same name has already been loaded",
                    existingModule.GetType());
                return builder.ToString();
            }
        }

        public static string NoSuchTargetTypeRegistered(Type targetType)
        {
            return string.Format("No such target type ({0}) has been registered in the kernel container.", targetType);
        }

        public static string CouldNotResolveBinding(Type type)
        {
            return string.Format("Error when resolve binding of type '{0}'.", type);
        }

        /// <summary>
        /// A null key formats as nothing between the quotes, giving text such as "Binding for type
        /// 'System.String' and key '' not found!".
        /// </summary>
        public static string BindingNotFound(Type type, string key)
        {
            return string.Format("Binding for type '{0}' and key '{1}' not found!", type, key);
        }
    }
}
