// Plain in-memory stand-in of the host program (the real point-of-sale front cannot be had here). It
// fills PluginContext, keeps what the plug-in hands it, answers dialogs with what a test queued, and
// starts the plug-in the one way that runs under Mono: the plug-in's own
// DIContainer.RegisterServices and each hosted service's own Subscribe, leaving out the WPF dispatcher.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Subjects;
using System.Reflection;
using System.Runtime.Serialization;
using Brarovo.Front.Api.Data.Assortment;
using Brarovo.Front.Api.Data.Common;
using Brarovo.Front.Api.Data.Orders;
using Brarovo.Front.Api.Data.Organization;
using Brarovo.Front.Api.Data.Payments;
using Brarovo.Front.Api.Data.Screens;
using Brarovo.Front.Api.Data.Security;
using Brarovo.Front.Api.Data.View;
using Brarovo.Front.Api.Data.Device.Settings;
using Brarovo.Front.Api.Devices;
using Brarovo.Front.Api.UI;
using Microsoft.Extensions.DependencyInjection;

namespace Brarovo.Front.Api.Host
{
    public sealed class FrontHost
    {
        private const string PluginNamespace = "Brarovo.Front.Api.ElzabCashRegisterPlugin.";

        public HostLog Log { get; } = new HostLog();
        public HostOperationService Operations { get; } = new HostOperationService();
        public HostNotificationService Notifications { get; } = new HostNotificationService();
        public bool ShutdownRequested { get; private set; }

        /// <summary>Fills PluginContext with this host's services.</summary>
        public FrontHost()
        {
            PluginContext.Log = Log;
            PluginContext.Operations = Operations;
            PluginContext.Notifications = Notifications;
            PluginContext.Integration = new HostIntegrationService();
            PluginContext.ShutdownRequested = () => ShutdownRequested = true;
        }

        /// <summary>
        /// Starts the plug-in as its constructor does, without the WPF dispatcher that Subscription.Start
        /// creates first: the plug-in's own registrations, its hosted services subscribed, then its trial
        /// check, which refuses the start when it fails.
        /// </summary>
        public IServiceProvider StartPlugin(Assembly plugin)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;
            var containerType = plugin.GetType(PluginNamespace + "Service.Project.Infrastructure.DIContainer", true);
            var services = new ServiceCollection();
            containerType.GetMethod("RegisterServices", flags).Invoke(FormatterServices.GetUninitializedObject(containerType), new object[] { services });
            var provider = services.BuildServiceProvider();

            foreach (var hostedService in provider.GetServices(plugin.GetType(PluginNamespace + "Interfaces.IHostedService", true)))
                hostedService.GetType().GetMethod("Subscribe", flags).Invoke(hostedService, null);

            var trialExpired = (bool)plugin.GetType(PluginNamespace + "Service.Project.LicenseValidator", true)
                .GetMethod("IsTrialVersionExpired", flags).Invoke(null, null);
            if (trialExpired)
            {
                PluginContext.Shutdown();
                throw new InvalidOperationException("The plug-in's trial version has expired.");
            }

            return provider;
        }

        /// <summary>The host's own copy of the factory's default settings, for a new device.</summary>
        public CashRegisterSettings NewDeviceSettings(ICashRegisterFactory factory)
        {
            var defaults = (CashRegisterSettings)factory.DefaultDeviceSettings;
            var copy = Clone(defaults);
            copy.DeviceId = Guid.NewGuid();
            copy.Settings = defaults.Settings.Select(setting =>
            {
                var settingCopy = Clone(setting);
                if (settingCopy is DeviceCustomEnumSetting choice)
                    choice.Values = choice.Values.Select(Clone).ToList();
                return settingCopy;
            }).ToList();
            return copy;
        }

        /// <summary>Makes a device as a host does: new settings with the user's choices, Create, then Setup.</summary>
        public ICashRegister CreateCashRegister(ICashRegisterFactory factory, Action<CashRegisterSettings> choose)
        {
            var settings = NewDeviceSettings(factory);
            choose(settings);
            var cashRegister = factory.Create(settings.DeviceId, settings);
            cashRegister.Setup(settings);
            return cashRegister;
        }

        private static readonly MethodInfo MemberwiseCloneMethod = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);

        private static T Clone<T>(T item) => (T)MemberwiseCloneMethod.Invoke(item, null);
    }

    /// <summary>The user's choices on a device settings form.</summary>
    public static class DeviceSettingsForm
    {
        public static T Get<T>(this DeviceSettings settings, string name) where T : DeviceSetting
            => (T)settings.Settings.Single(x => x.Name == name);

        /// <summary>Marks the value with this name or label as the one chosen, and no other.</summary>
        public static void Choose(this DeviceSettings settings, string name, string value)
        {
            foreach (var item in settings.Get<DeviceCustomEnumSetting>(name).Values)
                item.IsDefault = item.Name == value || item.Label == value;
        }
    }

    /// <summary>Keeps every line; Echo, when set, also writes them out.</summary>
    public sealed class HostLog : ILog
    {
        private readonly List<string> _lines = new List<string>();

        public Action<string> Echo { get; set; }

        public IReadOnlyList<string> Lines
        {
            get { lock (_lines) return _lines.ToList(); }
        }

        private void Add(string level, string message)
        {
            lock (_lines) _lines.Add(level + " " + message);
            Echo?.Invoke(level + " " + message);
        }

        public void Info(string message) => Add("INFO", message);
        public void InfoFormat(string format, params object[] args) => Add("INFO", string.Format(format, args));
        public void Warn(string message) => Add("WARN", message);
        public void Error(string message) => Add("ERROR", message);
        public void Error(string message, Exception exception) => Add("ERROR", message + " " + exception);
    }

    public sealed class HostIntegrationService : IPluginIntegrationService
    {
    }

    public sealed class HostNotificationService : INotificationService
    {
        private readonly Subject<(CultureInfo culture, CultureInfo uiCulture)> _cultureChanged = new Subject<(CultureInfo, CultureInfo)>();
        private readonly Subject<IScreen> _screenChanged = new Subject<IScreen>();

        public IObservable<(CultureInfo culture, CultureInfo uiCulture)> CurrentCultureChanged => _cultureChanged;
        public IObservable<IScreen> ScreenChanged => _screenChanged;

        public void ChangeCulture(CultureInfo culture, CultureInfo uiCulture) => _cultureChanged.OnNext((culture, uiCulture));

        public void ShowOrderEditScreen(IOrder order) => _screenChanged.OnNext(new OrderEditScreen { Order = order });
    }

    public sealed class OrderEditScreen : IOrderEditScreen
    {
        public IOrder Order { get; set; }
    }

    public sealed class PaymentScreenButton
    {
        public Guid Id { get; } = Guid.NewGuid();
        public string Caption { get; set; }
        public bool IsPressed { get; set; }
        public bool IsEnabled { get; set; }
        public Action<(IOrder order, IOperationService os, IViewManager vm, Guid buttonId)> Callback { get; set; }
    }

    public sealed class HostOperationService : IOperationService
    {
        public List<PaymentType> PaymentTypes { get; } = new List<PaymentType>();
        public List<Product> Products { get; } = new List<Product>();
        public List<Order> Orders { get; } = new List<Order>();
        public List<ICashRegisterFactory> CashRegisterFactories { get; } = new List<ICashRegisterFactory>();
        public List<(IOrder Order, string Key, ExternalDataItem Item)> ExternalData { get; } = new List<(IOrder, string, ExternalDataItem)>();
        public List<string> NotificationMessages { get; } = new List<string>();
        public List<string> ErrorMessages { get; } = new List<string>();
        public List<PaymentScreenButton> PaymentScreenButtons { get; } = new List<PaymentScreenButton>();
        public HostTerminalSettings TerminalSettings { get; } = new HostTerminalSettings
        {
            Culture = CultureInfo.InvariantCulture,
            UICulture = CultureInfo.InvariantCulture
        };

        public void AddNotificationMessage(string message, string source, TimeSpan timeout) => NotificationMessages.Add(message);

        public void AddErrorMessage(string message, string source, TimeSpan timeout) => ErrorMessages.Add(message);

        public IDisposable RegisterCashRegisterFactory(ICashRegisterFactory factory)
        {
            CashRegisterFactories.Add(factory);
            return Disposable.Create(() => CashRegisterFactories.Remove(factory));
        }

        public HostTerminalSettings GetHostTerminalSettings() => TerminalSettings;

        public IEnumerable<IPaymentType> GetPaymentTypes() => PaymentTypes;

        public IOrder GetOrderById(Guid orderId) => TryGetOrderById(orderId) ?? throw new KeyNotFoundException($"Order {orderId} not found.");

        public IOrder TryGetOrderById(Guid orderId) => Orders.FirstOrDefault(x => x.Id == orderId);

        public IProduct TryGetProductById(Guid productId) => Products.FirstOrDefault(x => x.Id == productId);

        public ICredentials GetDefaultCredentials() => new Credentials();

        public void AddOrderExternalData(string key, ExternalDataItem item, IOrder order, ICredentials credentials)
            => ExternalData.Add((order, key, item));

        public (Guid id, IDisposable handle) AddButtonToPaymentScreen(string caption, bool isChecked, bool isEnabled,
            Action<(IOrder order, IOperationService os, IViewManager vm, Guid buttonId)> callback, string iconGeometry)
        {
            var button = new PaymentScreenButton { Caption = caption, IsPressed = isChecked, IsEnabled = isEnabled, Callback = callback };
            PaymentScreenButtons.Add(button);
            return (button.Id, Disposable.Create(() => PaymentScreenButtons.Remove(button)));
        }

        public void UpdatePaymentScreenButtonState(Guid buttonId, bool? isEnabled = null, bool? isPressed = null)
        {
            var button = PaymentScreenButtons.Single(x => x.Id == buttonId);
            button.IsEnabled = isEnabled ?? button.IsEnabled;
            button.IsPressed = isPressed ?? button.IsPressed;
        }

        /// <summary>The cashier presses the button on the payment screen of this order.</summary>
        public void Press(PaymentScreenButton button, IOrder order, IViewManager viewManager)
            => button.Callback((order, this, viewManager, button.Id));
    }

    /// <summary>Answers dialogs with what the test queued (a null text cancels) and keeps error pop-ups.</summary>
    public sealed class HostViewManager : IViewManager
    {
        public Queue<string> KeyboardAnswers { get; } = new Queue<string>();
        public Queue<bool> OkCancelAnswers { get; } = new Queue<bool>();
        public List<string> ErrorPopups { get; } = new List<string>();

        public InputDialogResult ShowExtendedKeyboardDialog(string title, string initialText, bool enableCancel, int maxLength,
            bool isMultiline, bool isPassword, bool isNumeric, bool showKeyboard)
        {
            var text = KeyboardAnswers.Dequeue();
            return text == null ? null : new StringInputDialogResult(text);
        }

        public void ShowErrorPopup(string message) => ErrorPopups.Add(message);

        public bool ShowOkCancelPopup(string title, string message, string okButtonText, string cancelButtonText) => OkCancelAnswers.Dequeue();
    }

    public sealed class OperationDataContext : IOperationDataContext
    {
        private string _customData;

        public string GetCustomData() => _customData;

        public void SetCustomData(string data) => _customData = data;
    }

    public sealed class Credentials : ICredentials
    {
    }

    public sealed class User : IUser
    {
        public string Code { get; set; }
    }

    public sealed class PaymentType : IPaymentType
    {
        public string Name { get; set; }
    }

    public sealed class Payment : IPayment
    {
        public IPaymentType Type { get; set; }
        public decimal Sum { get; set; }
        public bool IsPrepay { get; set; }
    }

    public sealed class Order : IOrder
    {
        public Guid Id { get; set; } = Guid.NewGuid();
        public int Number { get; set; }
        public IUser Cashier { get; set; }
        public List<Payment> Payments { get; } = new List<Payment>();
        IEnumerable<IPayment> IOrder.Payments => Payments;
    }

    public sealed class MeasuringUnit : IMeasuringUnit
    {
        public string Name { get; set; }
    }

    public sealed class ProductTagGroup : IProductTagGroup
    {
        public string Name { get; set; }
    }

    public sealed class ProductTag : IProductTag
    {
        public IProductTagGroup Group { get; set; }
        public string Value { get; set; }
    }

    public sealed class Product : IProduct
    {
        public Guid Id { get; set; } = Guid.NewGuid();
        public ProductType Type { get; set; }
        public IMeasuringUnit MeasuringUnit { get; set; }
        public List<ProductTag> ProductTags { get; } = new List<ProductTag>();
        IEnumerable<IProductTag> IProduct.ProductTags => ProductTags;
    }
}
