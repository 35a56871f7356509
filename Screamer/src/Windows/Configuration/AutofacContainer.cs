/*
 * Owns the application's single Autofac container, built on first access to Instance. The build
 * registers Caliburn.Micro views, view models and the window manager, plus ScreamerModule. Code
 * that needs the finished container registers through OnContainerBuilt: callbacks queued before
 * the build run inside the lazy factory, and later ones run straight away. Activated views and
 * view models are added to the dispatcher's handler registry and removed again on release, except
 * while the container is being disposed.
 */
using System;
using System.Collections.Immutable;
using Autofac;
using Autofac.Core;
using Caliburn.Micro;
using Screamer.Windows.Views;

namespace Screamer.Windows.Configuration
{
    public static class AutofacContainer
    {
        /// <summary>
        /// Lazy in its default mode runs the factory once even under concurrent first access, so
        /// the build and the queued callbacks happen a single time.
        /// </summary>
        private static readonly Lazy<IContainer> lazyContainer =
            new Lazy<IContainer>(() => InvokeCallbacks(BuildContainer()));

        private static readonly object _lock = new object();

        /// <summary>
        /// Read and written only under _lock, together with the queue. A callback is therefore
        /// either queued before the build and run by InvokeCallbacks, or run directly afterwards,
        /// but not both.
        /// </summary>
        private static bool built;

        private static bool disposing;

        private static ImmutableList<Action<IContainer>> onBuiltCallbacks = ImmutableList<Action<IContainer>>.Empty;

        public static IContainer Instance => lazyContainer.Value;

        public static void Dispose()
        {
            // Set before disposal starts, because releasing components during disposal calls
            // UnbindDispatcher, which must not resolve from the container being torn down.
            disposing = true;
            Instance.Dispose();
        }

        public static void OnContainerBuilt(Action<IContainer> callback)
        {
            lock (_lock)
            {
                if (built)
                {
                    // Callbacks registered after the build run synchronously on the caller's
                    // thread while the lock is held.
                    callback(Instance);
                    return;
                }

                onBuiltCallbacks = onBuiltCallbacks.Add(callback);
            }
        }

        private static IContainer BuildContainer()
        {
            var builder = new ContainerBuilder();

            RegisterCaliburnMicro(builder);

            builder.RegisterModule<ScreamerModule>();

            return builder.Build();
        }

        private static IContainer InvokeCallbacks(IContainer container)
        {
            lock (_lock)
            {
                built = true;
                foreach (var callback in onBuiltCallbacks)
                {
                    callback(container);
                }
                // Clearing the queue after running it means no callback runs twice and none stays
                // referenced.
                onBuiltCallbacks = ImmutableList<Action<IContainer>>.Empty;
            }

            return container;
        }

        /// <summary>
        /// Registration is by convention. View models must sit in a namespace containing ".Views",
        /// end in "ViewModel", implement INotifyPropertyChanged and not implement ITabViewModel.
        /// Both interface checks match by interface name. Views are types ending in "View" in such
        /// namespaces. Both kinds get one instance per lifetime scope and are hooked into the
        /// handler registry.
        /// </summary>
        private static void RegisterCaliburnMicro(ContainerBuilder builder)
        {
            // Register all ViewModels in this assembly
            builder.RegisterAssemblyTypes(typeof(MainViewModel).Assembly)
                .Where(type => type.Namespace.Contains(".Views") && type.Name.EndsWith("ViewModel", StringComparison.Ordinal))
                .Where(type => type.GetInterface(typeof(System.ComponentModel.INotifyPropertyChanged).Name) != null)
                .Where(type => type.GetInterface(typeof(Views.Tabs.ITabViewModel).Name) == null)
                .PropertiesAutowired()
                .OnActivating(BindDispatcher)
                .OnRelease(UnbindDispatcher)
                .InstancePerLifetimeScope();

            // Register all Views in this assembly
            builder.RegisterAssemblyTypes(typeof(MainViewModel).Assembly)
                .Where(type => type.Namespace.Contains(".Views") && type.Name.EndsWith("View", StringComparison.Ordinal))
                .OnActivating(BindDispatcher)
                .OnRelease(UnbindDispatcher)
                .InstancePerLifetimeScope();

            // Register the WindowManager
            builder.Register<IWindowManager>(c => new WindowManager())
                .InstancePerLifetimeScope();
        }

        /// <summary>
        /// Each newly activated view or view model is registered with the handler registry,
        /// resolved from the activating context.
        /// </summary>
        private static void BindDispatcher(IActivatingEventArgs<object> context)
        {
            context.Context.Resolve<Screamer.Core.Services.Dispatcher.IHandlerRegistry>()
                .RegisterInstance(context.Instance);
        }

        private static void UnbindDispatcher(object instance)
        {
            if (disposing)
                return;

            // Unregistering resolves the registry from the root container, not from the scope that
            // is releasing the instance.
            Instance.Resolve<Screamer.Core.Services.Dispatcher.IHandlerRegistry>()
                .UnregisterInstance(instance);
        }
    }
}
