/*
 * Stand-in for the extensions library (Sellerix.Extensions): cached attribute-bearing properties of a
 * type, and an enum's jqGrid select options.
 */
using System.Collections.Concurrent;
using System.Reflection;

namespace Sellerix.Extensions
{
    public record CachedProperty<TAttribute>(PropertyInfo PropertyInfo, TAttribute AttributeT) where TAttribute : Attribute;

    public static class TypeExtensions
    {
        private static readonly ConcurrentDictionary<(Type, Type), object> Cache = new();

        /// <summary>
        /// The public instance properties carrying TAttribute, put through the ordering; built once a type.
        /// </summary>
        public static CachedProperty<TAttribute>[] GetCachedProperties<TAttribute>(this Type type,
            Func<List<CachedProperty<TAttribute>>, List<CachedProperty<TAttribute>>> ordering) where TAttribute : Attribute
        {
            return (CachedProperty<TAttribute>[])Cache.GetOrAdd((type, typeof(TAttribute)), _ => ordering(type
                .GetProperties(BindingFlags.Instance | BindingFlags.Public)
                .Where(x => x.GetCustomAttribute<TAttribute>(true) != null)
                .Select(x => new CachedProperty<TAttribute>(x, x.GetCustomAttribute<TAttribute>(true)!))
                .ToList()).ToArray());
        }
    }
}

namespace Sellerix.Extensions.Extensions
{
    public static class EnumExtensions
    {
        /// <summary>An enum's options as "value:label;value:label", value being the number.</summary>
        public static string GetSelectOptions(this Type enumType)
        {
            return string.Join(";", Enum.GetValues(enumType).Cast<object>()
                .Select(x => $"{Convert.ToInt64(x)}:{Enum.GetName(enumType, x)}"));
        }
    }
}
