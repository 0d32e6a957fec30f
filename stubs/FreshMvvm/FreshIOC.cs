// Stand-in for the unserved package FreshMvvm: resolves page models from the app's Autofac container
// (BaseTools ServiceFactory) and keeps the navigation services by name.
using System;
using System.Collections.Generic;
using BaseTools.Core.DI;

namespace FreshMvvm
{
    public static class FreshIOC
    {
        private static readonly Dictionary<string, IFreshNavigationService> NavigationServices = new Dictionary<string, IFreshNavigationService>();

        public static T Resolve<T>()
        {
            return ServiceFactory.Instance.Resolve<T>();
        }

        public static object Resolve(Type type)
        {
            return ServiceFactory.Instance.Resolve(type);
        }

        internal static void RegisterNavigationService(IFreshNavigationService service)
        {
            lock (NavigationServices)
                NavigationServices[service.NavigationServiceName] = service;
        }

        internal static IFreshNavigationService ResolveNavigationService(string name)
        {
            lock (NavigationServices)
                return name != null && NavigationServices.TryGetValue(name, out var service) ? service : null;
        }
    }
}
