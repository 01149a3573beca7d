using System;
using System.Linq;
using Microsoft.Extensions.DependencyInjection;
using NortaTro.ViewModels;

namespace NortaTro.ViewModels.Base
{
    /// <summary>
    /// The app's container: App registers the services and view models in Services, and every
    /// view and service gets its dependencies through Resolve.
    /// </summary>
    public static class ViewModelLocator
    {
        private static IServiceProvider _container;

        private static IServiceCollection Services = new ServiceCollection();

        /// <summary>
        /// Registers the app's services as single instances, each also under the app's
        /// interfaces it implements, and the view models as new instances on every resolve.
        /// </summary>
        public static void RegisterDependencies()
        {
            Services = new ServiceCollection();
            var types = typeof(ViewModelLocator).Assembly.GetTypes()
                .Where(t => t.IsClass && !t.IsAbstract && t.IsPublic && t.GetConstructors().Any());

            foreach (var type in types.Where(t => t.Namespace?.StartsWith("NortaTro.Services") == true))
            {
                Services.AddSingleton(type);
                foreach (var contract in type.GetInterfaces().Where(i => i.Namespace?.StartsWith("NortaTro") == true))
                    Services.AddSingleton(contract, provider => provider.GetService(type));
            }

            foreach (var type in types.Where(t => t.IsSubclassOf(typeof(ViewModelBase))))
                Services.AddTransient(type);
            // one instance each: the open-positions view works on its page's view model, and the
            // HTML checklist view's view model is the one the edit pages initialize
            Services.AddSingleton<EditProofOfPerformanceViewModel>();
            Services.AddSingleton<ChecklistWebViewViewModel>();

            BuildContainer();
        }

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
