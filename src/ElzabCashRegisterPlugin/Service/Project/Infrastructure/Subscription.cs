/*
 * Hosted service that connects the plugin to the host. Start makes sure a WPF Application with a
 * running dispatcher exists, creating one on its own STA thread if there is none. It then
 * registers the cash register factory, follows culture changes, and listens to
 * SendNipDocumentToKsefChanged. While that setting is on, a payment-screen button is registered
 * and every order edit screen's order is passed to IOrderEditScreenChanged. Stop undoes all of
 * this in reverse and shuts down the dispatcher only if this class created it.
 */
using System;
using System.Globalization;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading;
using System.Windows;
using Brarovo.Front.Api.ElzabCashRegisterPlugin.Extensions;
using Brarovo.Front.Api.ElzabCashRegisterPlugin.Helpers;
using Brarovo.Front.Api.ElzabCashRegisterPlugin.Interfaces;
using Brarovo.Front.Api.Devices;
using Brarovo.Front.Api.Data.Screens;
using Brarovo.Front.Api.Data.Orders;
using Brarovo.Front.Api.Data.Organization;

namespace Brarovo.Front.Api.ElzabCashRegisterPlugin.Service.Project.Infrastructure
{
    internal sealed class Subscription : IHostedService
    {
        private readonly ICashRegisterFactory _cashRegisterFactory;
        private readonly IButtonToPaymentScreen _buttonToPaymentScreen;
        private readonly IOrderEditScreenChanged _orderEditScreenChanged;
        private readonly CompositeDisposable _subscriptions;
        /// <summary>
        /// Not readonly, because a fresh composite replaces it each time the setting turns on.
        /// </summary>
        private CompositeDisposable _buttonDisposables;
        private readonly IPluginContextWrapper _pluginContext;
        private readonly IPluginCashRegisterSettings _pluginCashRegisterSettings;
        /// <summary>
        /// Static, so it records for the whole process whether the running Application was created
        /// here.
        /// </summary>
        private static bool _ownsUiDispatcher;
        public Subscription(IPluginContextWrapper pluginContext,
            ICashRegisterFactory cashRegisterFactory,
            IButtonToPaymentScreen buttonToPaymentScreen,
            IOrderEditScreenChanged orderEditScreenChanged,
            IPluginCashRegisterSettings pluginCashRegisterSettings)
        {
            _cashRegisterFactory = cashRegisterFactory;
            _buttonToPaymentScreen = buttonToPaymentScreen;
            _orderEditScreenChanged = orderEditScreenChanged;
            _subscriptions = new CompositeDisposable();
            _buttonDisposables = new CompositeDisposable();
            _pluginContext = pluginContext;
            _pluginCashRegisterSettings = pluginCashRegisterSettings;
        }

        public void Start()
        {
            InitializeUiDispatcher();
            Subscribe();
        }

        public void Stop()
        {
            Unsubscribe();
        }

        #region private methods

        private void Subscribe()
        {
            // Only a change event adds the button; the current value of the setting is not read
            // here.
            _pluginCashRegisterSettings.SendNipDocumentToKsefChanged += SubscribeToButton;

            _subscriptions.Add(_pluginContext.Operation.RegisterCashRegisterFactory(_cashRegisterFactory));

            // Item1 is applied as the culture and Item2 as the UI culture.
            _subscriptions.Add(_pluginContext.Notification.CurrentCultureChanged.Subscribe(x =>
            {
                InitLocalization(x.Item1, x.Item2);
            }));
        }

        private void SubscribeToButton(object sender, bool newValue)
        {
            if (newValue)
            {
                // A new composite is needed because a disposed CompositeDisposable immediately
                // disposes anything added to it later.
                _buttonDisposables = new CompositeDisposable();

                _buttonDisposables.Add(_buttonToPaymentScreen.RegisterNipButton());

                // Each time the host shows an order edit screen, that screen's order goes to
                // OrderEditScreenChanged.Subscribe, which enables or disables the button.
                _buttonDisposables.Add(_pluginContext.Notification.ScreenChanged
                    .OfType<IOrderEditScreen>()
                    .Select(x => x.Order)
                    .Subscribe(_orderEditScreenChanged.Subscribe));
            }
            else
            {
                DisposeButton();
            }
        }

        private void DisposeButton()
        {
            // Exceptions are logged and swallowed, so Unsubscribe still goes on to release the
            // remaining subscriptions.
            try
            {
                _buttonDisposables?.Dispose();
                _buttonDisposables?.Clear();
            }
            catch (System.Exception e)
            {
                e.DebugError(_pluginContext.Log, nameof(DisposeButton));
            }
        }

        private void Unsubscribe()
        {
            // Detached first, so no change event arriving later can recreate the button after its
            // disposal.
            _pluginCashRegisterSettings.SendNipDocumentToKsefChanged -= SubscribeToButton;
            DisposeButton();
            _subscriptions.Dispose();
            ShutdownUiDispatcher();
        }

        private void InitLocalization(CultureInfo culture = null, CultureInfo uiCulture = null)
        {
            // The host terminal settings are used only when both arguments are null; if just one
            // is null, it is passed through unchanged.
            if (culture == null && uiCulture == null)
            {
                var settings = _pluginContext.Operation.GetHostTerminalSettings();
                culture = settings.Culture;
                uiCulture = settings.UICulture;
            }

            // These set the defaults for threads started later as well as the culture of the
            // calling thread.
            CultureInfo.DefaultThreadCurrentUICulture = uiCulture;
            CultureInfo.DefaultThreadCurrentCulture = culture;
            Thread.CurrentThread.CurrentUICulture = uiCulture;
            Thread.CurrentThread.CurrentCulture = culture;
        }

        private static void InitializeUiDispatcher()
        {
            // If the host already has an Application, it is reused and _ownsUiDispatcher stays
            // false.
            if (Application.Current != null)
                return;

            using (var uiThreadStartedSignal = new ManualResetEvent(false))
            {
                var thread = new Thread(() =>
                {
                    // OnExplicitShutdown keeps Run pumping after all windows close, until
                    // InvokeShutdown ends it.
                    var app = new Application { ShutdownMode = ShutdownMode.OnExplicitShutdown };
                    StartupEventHandler startupHandler = null;
                    // The handler signals the waiting thread once Run starts, and removes itself
                    // so it fires only once.
                    startupHandler = (s, e) =>
                    {
                        uiThreadStartedSignal.Set();
                        app.Startup -= startupHandler;
                    };
                    app.Startup += startupHandler;
                    app.Run();
                });

                // WPF requires its UI thread to be STA.
                thread.SetApartmentState(ApartmentState.STA);
                thread.Start();
                // Blocks until Startup fires, so Application.Current and its dispatcher exist
                // before Start goes on to Subscribe.
                uiThreadStartedSignal.WaitOne();
                _ownsUiDispatcher = true;
            }
        }

        private static void ShutdownUiDispatcher()
        {
            // A dispatcher of the host's own Application is left running.
            if (!_ownsUiDispatcher)
                return;

            // InvokeShutdown ends the Run loop on the UI thread, and Join waits for that thread to
            // exit.
            Application.Current.Dispatcher.InvokeShutdown();
            Application.Current.Dispatcher.Thread.Join();
        }

        #endregion
    }
}
