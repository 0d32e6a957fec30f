/*
 * Sets marked properties on an object from the container held by ServiceFactory.Instance, which
 * must already be assigned.
 */
using System.Linq;
using System.Reflection;
using BaseTools.Core.Attributes;

namespace BaseTools.Core.DI
{
    public static class AutofacResolver
    {
        /// <summary>
        /// Fills every settable property marked with AutofacResolveAttribute from the container.
        /// </summary>
        public static void InjectProperties(object target)
        {
            // Reads public and non-public instance properties of the runtime type. Private
            // properties declared on base types are not returned by this reflection call.
            var properties = target.GetType()
                .GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .Where(p => p.CanWrite && p.GetCustomAttribute<AutofacResolveAttribute>() != null);

            foreach (var property in properties)
            {
                // Each call resolves again and overwrites any current value. An unregistered type
                // makes Autofac throw.
                property.SetValue(target, ServiceFactory.Instance.Resolve(property.PropertyType));
            }
        }
    }
}
