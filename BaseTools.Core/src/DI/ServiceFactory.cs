using System;
using Autofac;

namespace BaseTools.Core.DI
{
    /// <summary>
    /// The app's service locator over its Autofac container; the start sets Instance once the
    /// container is built.
    /// </summary>
    public class ServiceFactory
    {
        private readonly IContainer _container;

        public ServiceFactory(IContainer container)
        {
            _container = container ?? throw new ArgumentNullException(nameof(container));
        }

        public static ServiceFactory Instance { get; set; }

        public IContainer Container => _container;

        public T Resolve<T>()
        {
            return _container.Resolve<T>();
        }

        public object Resolve(Type type)
        {
            return _container.Resolve(type);
        }
    }
}
