/*
 * Connects Caliburn.Micro's service-location hooks to the shared Autofac container. Requests for
 * views, view models and services from the framework are resolved from the one lazily built
 * container, and each lookup is timed inside a trace logger scope.
 */
using System;
using System.Collections.Generic;
using Autofac;
using Autofac.Core;
using Caliburn.Micro;
using Screamer.Core.Services.System;

namespace Screamer.Windows.Configuration
{
    public abstract class AutofacBootstrapper : BootstrapperBase
    {
        private static IContainer Container => AutofacContainer.Instance;

        protected AutofacBootstrapper() : base(true)
        {
        }

        protected override object GetInstance(Type service, string key)
        {
            using (new TraceLogger(nameof(AutofacBootstrapper), $"{nameof(GetInstance)}({service})"))
            {
                // An empty or whitespace key means an unkeyed lookup. An unregistered service
                // falls through to the exception below instead of leaving Resolve to throw its own
                // error.
                if (string.IsNullOrWhiteSpace(key))
                {
                    if (Container.IsRegistered(service))
                        return Container.Resolve(service);
                }
                else
                {
                    object result;
                    // A keyed lookup checks registration first, and a keyed registration that
                    // still fails to resolve also ends in the same exception.
                    if (Container.IsRegisteredWithKey(key, service)
                        && Container.TryResolveKeyed(key, service, out result))
                    {
                        return result;
                    }
                }

                // The message names the key when one was given, and otherwise the service type
                // name.
                throw new DependencyResolutionException(
                    $"Could not locate any instances of contract {key ?? service.Name}.");
            }
        }

        protected override IEnumerable<object> GetAllInstances(Type service)
        {
            using (new TraceLogger(nameof(AutofacBootstrapper), $"{nameof(GetAllInstances)}({service})"))
            {
                // Asks Autofac for IEnumerable of the service, which yields every registration of
                // it, or an empty sequence when there are none.
                return Container.Resolve(typeof(IEnumerable<>).MakeGenericType(service)) as IEnumerable<object>;
            }
        }

        protected override void BuildUp(object instance)
        {
            Container.InjectProperties(instance);
        }
    }
}
