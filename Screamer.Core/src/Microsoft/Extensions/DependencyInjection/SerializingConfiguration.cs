/*
 * Registers JsonDataSerializer as the single shared IJsonDataSerializer for the container and
 * returns the collection so calls can be chained.
 */
using Screamer.Core.Services.Serializing;

// ReSharper disable once CheckNamespace
namespace Microsoft.Extensions.DependencyInjection
{
    public static class SerializingConfiguration
    {
        public static IServiceCollection AddJsonData(this IServiceCollection services)
        {
            services.AddSingleton<IJsonDataSerializer, JsonDataSerializer>();

            return services;
        }
    }
}
