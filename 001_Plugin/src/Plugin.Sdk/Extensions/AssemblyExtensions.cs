using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Plugin.Sdk.Extensions
{
    /// <summary>
    /// Расширения сборки.
    /// </summary>
    public static class AssemblyExtensions
    {
        /// <summary>
        /// Классы сборки, которые удалось загрузить (без WPF типы окон не загружаются).
        /// </summary>
        public static IEnumerable<Type> GetLoadableClasses(this Assembly assembly)
        {
            Type[] types;

            try
            {
                types = assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                types = e.Types;
            }

            return types.Where(type => type != null && type.IsClass && !type.IsAbstract && CanLoad(type));
        }

        private static bool CanLoad(Type type)
        {
            try
            {
                // Mono загружает поля класса при этой проверке: без WPF окна и их ViewModel не загружаются.
                typeof(IDisposable).IsAssignableFrom(type);
                return true;
            }
            catch (TypeLoadException)
            {
                return false;
            }
        }
    }
}
