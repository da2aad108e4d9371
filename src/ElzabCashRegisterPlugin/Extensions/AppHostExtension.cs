/*
 * Registers implementations of the plugin's own IHostedService interface in a dependency-injection
 * container, then starts or stops all of them through the built service provider. AddHostedService
 * must run before the provider is built. StartHost and StopHost then resolve the registered
 * singletons, so the same instances are started and later stopped.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Brarovo.Front.Api.ElzabCashRegisterPlugin.Interfaces;
using System;
using System.Linq;

namespace Brarovo.Front.Api.ElzabCashRegisterPlugin.Extensions
{
    static class AppHostExtension
    {
        public static IServiceCollection AddHostedService<THostedService>(this IServiceCollection services)
            where THostedService : class, IHostedService
        {
            if (services == null)
                throw new ArgumentNullException();

            // TryAddEnumerable skips the registration when this implementation type is already
            // registered for IHostedService, so registering one type twice still yields one
            // instance.
            services.TryAddEnumerable(ServiceDescriptor.Singleton<IHostedService, THostedService>());

            return services;
        }

        /// <summary>
        /// Началиа работу всех реализаций интерфейса IHostedService
        /// </summary>
        public static void StartHost(this IServiceProvider services)
        {
            foreach (var service in services.GetServices<IHostedService>())
            {
                service.Start();
            }
        }

        /// <summary>
        /// Закончилась работа всех реализаций интерфейса IHostedService
        /// </summary>
        public static void StopHost(this IServiceProvider services)
        {
            // Stopping walks the services in reverse registration order, so a service started
            // later is stopped first.
            foreach (var service in services.GetServices<IHostedService>().Reverse())
            {
                service.Stop();
            }
        }
    }
}
