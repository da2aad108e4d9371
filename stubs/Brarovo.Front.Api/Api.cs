// Stand-in of the host program's plug-in API (the real host cannot be had here): only the types and
// members that the plug-in calls, in the namespaces its usings name. Data types are in Data.cs, the
// plain in-memory host that fills PluginContext is in Host.cs.
using System;
using System.Collections.Generic;
using System.Globalization;
using Brarovo.Front.Api.Data.Common;
using Brarovo.Front.Api.Data.Device;
using Brarovo.Front.Api.Data.Device.Results;
using Brarovo.Front.Api.Data.Device.Settings;
using Brarovo.Front.Api.Data.Device.Tasks;
using Brarovo.Front.Api.Data.Assortment;
using Brarovo.Front.Api.Data.Orders;
using Brarovo.Front.Api.Data.Organization;
using Brarovo.Front.Api.Data.Payments;
using Brarovo.Front.Api.Data.Screens;
using Brarovo.Front.Api.Data.Security;
using Brarovo.Front.Api.Data.View;
using Brarovo.Front.Api.Devices;
using Brarovo.Front.Api.UI;

namespace Brarovo.Front.Api
{
    /// <summary>The services the host hands to a plug-in; the host fills them before loading it.</summary>
    public static class PluginContext
    {
        public static ILog Log { get; internal set; }
        public static IOperationService Operations { get; internal set; }
        public static INotificationService Notifications { get; internal set; }
        public static IPluginIntegrationService Integration { get; internal set; }

        internal static Action ShutdownRequested;

        /// <summary>Asks the host to unload the plug-in.</summary>
        public static void Shutdown() => ShutdownRequested?.Invoke();
    }

    public interface IFrontPlugin : IDisposable
    {
    }

    public interface ILog
    {
        void Info(string message);
        void InfoFormat(string format, params object[] args);
        void Warn(string message);
        void Error(string message);
        void Error(string message, Exception exception);
    }

    public interface IPluginIntegrationService
    {
    }

    public interface INotificationService
    {
        /// <summary>New culture and UI culture; both null means "take the terminal's settings".</summary>
        IObservable<(CultureInfo culture, CultureInfo uiCulture)> CurrentCultureChanged { get; }
        IObservable<IScreen> ScreenChanged { get; }
    }

    public interface IOperationService
    {
        void AddNotificationMessage(string message, string source, TimeSpan timeout);
        void AddErrorMessage(string message, string source, TimeSpan timeout);
        IDisposable RegisterCashRegisterFactory(ICashRegisterFactory factory);
        HostTerminalSettings GetHostTerminalSettings();
        IEnumerable<IPaymentType> GetPaymentTypes();
        IOrder GetOrderById(Guid orderId);
        IOrder TryGetOrderById(Guid orderId);
        IProduct TryGetProductById(Guid productId);
        ICredentials GetDefaultCredentials();
        void AddOrderExternalData(string key, ExternalDataItem item, IOrder order, ICredentials credentials);

        /// <summary>Adds a button to the payment screen; disposing the handle removes it.</summary>
        (Guid id, IDisposable handle) AddButtonToPaymentScreen(string caption, bool isChecked, bool isEnabled,
            Action<(IOrder order, IOperationService os, IViewManager vm, Guid buttonId)> callback, string iconGeometry);

        /// <summary>A null argument leaves that part of the button's state as it is.</summary>
        void UpdatePaymentScreenButtonState(Guid buttonId, bool? isEnabled = null, bool? isPressed = null);
    }
}

namespace Brarovo.Front.Api.Attributes
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class PluginLicenseModuleIdAttribute : Attribute
    {
        public PluginLicenseModuleIdAttribute(int moduleId) { }
    }
}

namespace Brarovo.Front.Api.Exceptions
{
    public class DeviceException : Exception
    {
        public DeviceException(string message) : base(message) { }
        public DeviceException(string message, Exception innerException) : base(message, innerException) { }
    }

    public class DeviceNotStartedException : DeviceException
    {
        public DeviceNotStartedException(string message) : base(message) { }
    }

    public class PaymentActionFailedException : DeviceException
    {
        public PaymentActionFailedException(string message, bool canRetry) : base(message) { }
    }

    public class PluginSettingsException : Exception
    {
        public PluginSettingsException(string message) : base(message) { }
    }
}

namespace Brarovo.Front.Api.Devices
{
    public interface ICashRegisterFactory
    {
        string FactoryCode { get; }
        string Description { get; }
        DeviceSettings DefaultDeviceSettings { get; }
        ICashRegister Create(Guid deviceId, CashRegisterSettings settings);
    }

    /// <summary>Data the host keeps for one operation across its retries.</summary>
    public interface IOperationDataContext
    {
        string GetCustomData();
        void SetCustomData(string data);
    }

    public interface ICashRegister : IDisposable
    {
        Guid DeviceId { get; }
        string DeviceName { get; }
        void Setup(DeviceSettings newSettings);
        void Start();
        void Stop();
        void RemoveDevice();
        DeviceInfo GetDeviceInfo();
        QueryInfoResult GetQueryInfo();
        CashRegisterDriverParameters GetCashRegisterDriverParameters();
        CashRegisterStatus GetCashRegisterStatus(GetCashRegisterStatusTask task);
        CashRegisterResult DoOpenSession(OpenSessionTask task, IUser cashier, IViewManager viewManager);
        CashRegisterResult DoCheque(ChequeTask chequeTask, IViewManager viewManager, IOperationDataContext context, IOperationService operationService);
        CashRegisterResult DoBillCheque(BillTask billTask, IViewManager viewManager);
        CashRegisterResult DoPayIn(PayInTask task, IUser cashier, IViewManager viewManager);
        CashRegisterResult DoPayOut(PayOutTask task, IUser cashier, IViewManager viewManager);
        CashRegisterResult DoXReport(XReportTask task, IUser cashier, IViewManager viewManager);
        CashRegisterResult DoZReport(ICafeSession cafeSession, ZReportTask task, IUser cashier, IViewManager viewManager);
        CashRegisterResult PrintText(PrintTextTask task, IUser cashier, IViewManager viewManager);
        DirectIoResult DirectIo(DirectIoTask task, IUser cashier, IViewManager viewManager);
        void OpenDrawer(IUser cashier, IViewManager viewManager);
        bool IsDrawerOpened();
        void CustomerDisplayText(CustomerDisplayTextTask task);
        void CustomerDisplayIdle(TimeSpan timeToIdle);
    }
}

namespace Brarovo.Front.Api.UI
{
    public interface IViewManager
    {
        /// <summary>Returns null when the cashier cancels the dialog.</summary>
        InputDialogResult ShowExtendedKeyboardDialog(string title, string initialText, bool enableCancel, int maxLength,
            bool isMultiline, bool isPassword, bool isNumeric, bool showKeyboard);

        void ShowErrorPopup(string message);

        bool ShowOkCancelPopup(string title, string message, string okButtonText, string cancelButtonText);
    }
}

namespace Brarovo.Front.Api.Extensions
{
    public static class EnumerableExtensions
    {
        public static void ForEach<T>(this IEnumerable<T> items, Action<T> action)
        {
            foreach (var item in items)
                action(item);
        }
    }
}
