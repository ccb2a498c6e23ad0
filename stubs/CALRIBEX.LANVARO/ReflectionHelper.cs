// Stand-in for the LANVARO host: a plain, in-memory replacement of the host types this module calls.
using System.Collections;

namespace System.Reflection
{
    public static class ReflectionHelper
    {
        /// <summary>The number of steps from <paramref name="type"/> up its base classes to <paramref name="baseType"/> (0 for the type itself).</summary>
        public static int AmountOfBaseClasses(Type type, Type baseType)
        {
            var count = 0;
            for (var current = type; current != null && current != baseType; current = current.BaseType)
            {
                count++;
            }
            return count;
        }

        /// <summary>The last write time of the assembly file (now, where it has none).</summary>
        public static DateTime GetBuildDate(this Assembly assembly)
        {
            return string.IsNullOrEmpty(assembly.Location) ? DateTime.Now : System.IO.File.GetLastWriteTime(assembly.Location);
        }

        public static string GetFullName(this Assembly assembly) => assembly.FullName;

        public static string GetVersionString(Assembly assembly) => assembly.GetName().Version?.ToString();

        public static bool Inherits<T>(Type type) => Inherits(type, typeof(T));

        public static bool Inherits(Type type, Type baseType) => type != null && baseType != null && baseType.IsAssignableFrom(type);

        public static bool IsCollection(Type type) => type != typeof(string) && typeof(IEnumerable).IsAssignableFrom(type);

        public static bool IsPrimary(Type type)
        {
            type = Nullable.GetUnderlyingType(type) ?? type;
            return type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal) || type == typeof(DateTime) || type == typeof(TimeSpan) || type == typeof(Guid);
        }
    }
}
