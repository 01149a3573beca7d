using System;
using Microsoft.Extensions.DependencyInjection;

namespace NortaTro.ViewModels.Base
{
    /// <summary>
    /// The app's container: App registers the services and view models in Services, and every
    /// view and service gets its dependencies through Resolve.
    /// </summary>
    public static class ViewModelLocator
    {
        private static IServiceProvider _container;

        public static IServiceCollection Services { get; private set; } = new ServiceCollection();

        /// <summary>
        /// Builds the container from the registrations made so far.
        /// </summary>
        public static void BuildContainer()
        {
            _container = Services.BuildServiceProvider();
        }

        public static T Resolve<T>()
        {
            if (_container == null)
                BuildContainer();

            return _container.GetRequiredService<T>();
        }

        /// <summary>
        /// Creates a T with the given arguments; its other constructor parameters come from the container.
        /// </summary>
        public static T Resolve<T>(params object[] args)
        {
            if (_container == null)
                BuildContainer();

            return ActivatorUtilities.CreateInstance<T>(_container, args);
        }
    }
}
