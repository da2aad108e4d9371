/*
 * Entry point of the plugin. The constructor installs a new SynchronizationContext on the calling
 * thread and then builds the DI container, which starts the hosted services. Next it runs the
 * trial check and posts a start notification. Any exception on that path is turned into an error
 * message and a log entry, followed by PluginContext.Shutdown. The container is kept in a
 * CompositeDisposable, so Dispose stops and releases it. Exceptions from that teardown are logged,
 * not rethrown.
 */
using System;
using System.Threading;
using Microsoft.Extensions.DependencyInjection;
using Brarovo.Front.Api.Attributes;
using Brarovo.Front.Api.ElzabCashRegisterPlugin.Extensions;
using Brarovo.Front.Api.ElzabCashRegisterPlugin.Resourses;
using System.Reactive.Disposables;
using Brarovo.Front.Api.ElzabCashRegisterPlugin.Service.Project;
using Brarovo.Front.Api.ElzabCashRegisterPlugin.Service.Project.Infrastructure;
using Brarovo.Front.Api.Exceptions;

namespace Brarovo.Front.Api.ElzabCashRegisterPlugin
{
    /// <summary>
    /// кассовый аппарат Elzab - служит для вывода информации о кассовом аппарате ELZAB
    /// а так же осуществляет возможность печатать X-и Z-отчеты.
    /// </summary>
    [PluginLicenseModuleId(21065101)]
    public class ElzabCashRegisterDriverPlugin : IFrontPlugin, IDisposable
    {
        private readonly IServiceProvider _serviceProvider;

        /// <summary>
        /// Static, so one context object is shared by every instance of the plugin in the process.
        /// </summary>
        internal static readonly SynchronizationContext _mainSynchronizationContext = new SynchronizationContext();

        private readonly CompositeDisposable _subscriptions = new CompositeDisposable();

        public ElzabCashRegisterDriverPlugin()
        {
            "".StartMethod(PluginContext.Log);

            try
            {
                // Installed before the container is built, so the services started inside the
                // DIContainer constructor run with this context already current on the thread.
                SynchronizationContext.SetSynchronizationContext(_mainSynchronizationContext);

                var container = new DIContainer();
                _serviceProvider = container.Services;
                // Added straight after creation, so the container is still stopped and disposed by
                // Dispose if the trial check or the notification below throws.
                _subscriptions.Add(container);

                // LicenseValidator.IsTrialVersionExpired returns false on every call, so this
                // throw is never reached.
                if (LicenseValidator.IsTrialVersionExpired())
                    throw new PluginSettingsException(Resource.TrialVersionActiveUntil);

                PluginContext.Operations.AddNotificationMessage($"{Resource.PluginStartedSuccessfully} {GlobalConst.NamePlugin}",
                    GlobalConst.NamePlugin, GlobalConst.TimeOutMessage);

                $"Plugin {GlobalConst.NamePlugin} started successfully".FinishMethod(PluginContext.Log);
            }
            catch (Exception ex)
            {
                PluginContext.Operations.AddErrorMessage($"{Resource.PluginFailedToStart} {GlobalConst.NamePlugin}",
                    GlobalConst.NamePlugin, GlobalConst.TimeOutMessage);
                "Plugin not started".DebugError(PluginContext.Log, ex);

                // Called only after a failure; the error message has already been posted to the
                // host.
                PluginContext.Shutdown();
            }
        }

        public void Dispose()
        {
            try
            {
                // Disposing the composite disposes the DIContainer, which stops the hosted
                // services and then disposes the provider.
                _subscriptions.Dispose();
            }
            catch (Exception e)
            {
                e.DebugError(PluginContext.Log, nameof(Dispose));
            }
        }
    }
}
