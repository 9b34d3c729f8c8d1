// Stand-in for the maker's common tools (Jalmenex.Common.Tools.Extensions): reading a text of a
// resource class by the name of its key.
using System;
using System.Reflection;
using System.Resources;

namespace Jalmenex.Common.Tools.Extensions
{
    public static class ResourceExtension
    {
        /// <summary>
        /// The text of the key: the static string property of that name, else what the class's
        /// ResourceManager holds for it; null when the key is not found.
        /// </summary>
        public static string GetResourceString(Type resourceType, string name)
        {
            if (resourceType == null)
                throw new ArgumentNullException(nameof(resourceType));
            if (string.IsNullOrEmpty(name))
                return null;

            const BindingFlags flags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static;
            var property = resourceType.GetProperty(name, flags);
            if (property != null && property.PropertyType == typeof(string))
                return (string)property.GetValue(null);

            var manager = resourceType.GetProperty("ResourceManager", flags)?.GetValue(null) as ResourceManager;
            return manager?.GetString(name);
        }
    }
}
