/*
 * Builds the plugin's service provider. It registers the singleton services, Subscription as a
 * hosted service, and a memory cache, then calls StartHost as soon as the provider is built.
 * Dispose calls StopHost first and then disposes the provider. Each step has its own try block, so
 * a failure while stopping still lets the disposal run.
 */
using System;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.DependencyInjection;
using Brarovo.Front.Api.ElzabCashRegisterPlugin.Extensions;
using Brarovo.Front.Api.ElzabCashRegisterPlugin.Helpers;
using Brarovo.Front.Api.ElzabCashRegisterPlugin.Interfaces;
using Brarovo.Front.Api.ElzabCashRegisterPlugin.Service.CashRegisterFactories;
using Brarovo.Front.Api.Devices;

namespace Brarovo.Front.Api.ElzabCashRegisterPlugin.Service.Project.Infrastructure
{
    internal class DIContainer : IDisposable
    {
        internal readonly ServiceProvider Services;
        private readonly ILog _log = PluginContext.Log;

        internal DIContainer()
        {
            var serviceCollection = new ServiceCollection();
            RegisterServices(serviceCollection);
            Services = serviceCollection.BuildServiceProvider();
            // StartHost runs inside the constructor, so the plugin is wired into the host as soon
            // as a DIContainer exists.
            Services.StartHost();
        }

        private void RegisterServices(IServiceCollection services)
        {
            services.AddSingleton<IPluginCashRegisterSettings, PluginCashRegisterSettings>();
            services.AddSingleton<IOrderEditScreenChanged, OrderEditScreenChanged>();
            services.AddSingleton<IButtonToPaymentScreen, ButtonToPaymentScreen>();
            services.AddSingleton<IPluginContextWrapper, PluginContextWrapper>();
            services.AddSingleton<ICashRegisterFactory, CashRegisterFactory>();
            services.AddSingleton<INipManager, NipManager>();
            services.AddHostedService<Subscription>();
            
            services.AddMemoryCache(options =>
            {
                // When the cache compacts, it removes 75% of its entries; expired entries are
                // looked for at most every five minutes.
                options.CompactionPercentage = 0.75;
                options.ExpirationScanFrequency = TimeSpan.FromMinutes(5);
            });
        }

        public void Dispose()
        {
            try
            {
                // Stopping first lets the hosted services unsubscribe while the singletons they
                // use are still alive.
                Services.StopHost();
            }
            catch (Exception e)
            {
                e.DebugError(_log, nameof(Dispose));
            }

            try
            {
                // Disposing the provider disposes the disposable singletons it created.
                Services.Dispose();
            }
            catch (Exception e)
            {
                e.DebugError(_log, nameof(Dispose));
            }
        }
    }
}
