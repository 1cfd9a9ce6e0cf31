// Stand-in for Prism 8's Prism.Ioc (not served here): ContainerLocator and the registrations the program makes, handed on to Unity.Container.
using System;
using Unity;
using Unity.Lifetime;

namespace Prism.Ioc
{
    /// <summary>
    /// Registers and resolves the program's types; open to registrations after start-up too.
    /// </summary>
    public interface IContainerExtension
    {
        /// <summary>
        /// A new TTo on each resolve (of that name, if given).
        /// </summary>
        void Register<TFrom, TTo>(string? name = null) where TTo : TFrom;

        /// <summary>
        /// One TTo (for that name, if given), made on the first resolve.
        /// </summary>
        void RegisterSingleton<TFrom, TTo>(string? name = null) where TTo : TFrom;

        /// <summary>
        /// One T, made on the first resolve, served as T and as each of the service types.
        /// </summary>
        void RegisterManySingleton<T>(params Type[] serviceTypes);

        void RegisterInstance<T>(T instance);

        T Resolve<T>(string? name = null);
    }

    /// <summary>
    /// Holds the program's container.
    /// </summary>
    public static class ContainerLocator
    {
        public static IContainerExtension Current { get; } = new UnityContainerExtension();
    }

    /// <summary>
    /// IContainerExtension over a Unity container, which builds the types and injects their constructors.
    /// </summary>
    internal sealed class UnityContainerExtension : IContainerExtension
    {
        private readonly IUnityContainer _container = new UnityContainer();

        public UnityContainerExtension()
        {
            _container.RegisterInstance<IContainerExtension>(this);
        }

        public void Register<TFrom, TTo>(string? name = null) where TTo : TFrom
            => _container.RegisterType<TFrom, TTo>(name);

        public void RegisterSingleton<TFrom, TTo>(string? name = null) where TTo : TFrom
            => _container.RegisterSingleton<TFrom, TTo>(name);

        public void RegisterManySingleton<T>(params Type[] serviceTypes)
        {
            _container.RegisterSingleton<T>();
            foreach (var serviceType in serviceTypes)
            {
                _container.RegisterFactory(serviceType, c => c.Resolve<T>());
            }
        }

        public void RegisterInstance<T>(T instance) => _container.RegisterInstance(instance);

        public T Resolve<T>(string? name = null) => _container.Resolve<T>(name);
    }
}
