using System;
using System.IO;
using System.Linq;
using Brarovo.Front.Api.Data.Device.Settings;
using Brarovo.Front.Api.Data.Device.Tasks;
using Brarovo.Front.Api.Devices;
using Brarovo.Front.Api.ElzabCashRegisterPlugin.Service.CashRegisterFactories;
using Brarovo.Front.Api.Host;
using Xunit;

// The host's PluginContext and the virtual printer are one per process.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ElzabCashRegisterPlugin.Tests
{
    /// <summary>
    /// A host stand-in with the plug-in started the shared way (FrontHost.StartPlugin), the same payment
    /// types in every test (the plug-in reads them once), its own printer journal and dialog answers.
    /// </summary>
    internal sealed class Harness
    {
        public static readonly string[] PaymentTypeNames = { "Cash", "Card", "Transfer" };

        private readonly string _journal = Path.GetTempFileName();

        public Harness()
        {
            Environment.SetEnvironmentVariable("ELZABDR_JOURNAL", _journal);
            foreach (var name in PaymentTypeNames)
                Host.Operations.PaymentTypes.Add(new PaymentType { Name = name });
            Host.StartPlugin(typeof(CashRegisterFactory).Assembly);
        }

        public FrontHost Host { get; } = new FrontHost();

        public HostViewManager View { get; } = new HostViewManager();

        public ICashRegisterFactory Factory => Host.Operations.CashRegisterFactories.Single();

        /// <summary>Printed lines since the harness started.</summary>
        public string[] Journal => File.ReadAllLines(_journal);

        /// <summary>A device over COM port 1 at 9600 baud, with further choices of the user.</summary>
        public ICashRegister CreateComDevice(Action<CashRegisterSettings> choose = null)
            => Host.CreateCashRegister(Factory, settings =>
            {
                ChooseCom(settings);
                choose?.Invoke(settings);
            });

        /// <summary>The user edits the device's settings: the host hands it a new copy with the choices.</summary>
        public void Reconfigure(ICashRegister device, Action<CashRegisterSettings> choose)
        {
            var settings = Host.NewDeviceSettings(Factory);
            settings.DeviceId = device.DeviceId;
            ChooseCom(settings);
            choose(settings);
            device.Setup(settings);
        }

        public static void ChooseCom(DeviceSettings settings)
        {
            settings.Get<DeviceNumberSetting>("ComPortSetting").Value = 1;
            settings.Choose("ElzabCashRegisteCOMBaudRate", "9600");
        }

        public PaymentScreenButton NipButton => Host.Operations.PaymentScreenButtons.Single();

        public static void SendNipToKsef(DeviceSettings settings, bool on = true)
            => settings.Get<DeviceBooleanSetting>("SendNIPDocumentToKSeF").Value = on;

        /// <summary>The cashier opens the order, presses "N" and types the NIP.</summary>
        public void EnterNip(Order order, string nip)
        {
            Host.Notifications.ShowOrderEditScreen(order);
            View.KeyboardAnswers.Enqueue(nip);
            Host.Operations.Press(NipButton, order, View);
        }

        /// <summary>What the order edit screen shows: the "N" button pressed when a NIP is stored.</summary>
        public bool ShowsNip(Order order)
        {
            Host.Notifications.ShowOrderEditScreen(order);
            return NipButton.IsPressed;
        }

        public Order AddOrder()
        {
            var order = new Order { Number = 17, Cashier = new User { Code = "K7" } };
            Host.Operations.Orders.Add(order);
            return order;
        }

        public static ChequeTask Cheque(Order order, decimal cash, decimal card, params ChequeSale[] sales) => new ChequeTask
        {
            OrderId = order.Id,
            OrderNumber = order.Number,
            CashierName = "Anna",
            Sales = sales.ToList(),
            ResultSum = cash + card,
            CashPayments = cash == 0 ? new ChequePayment[0] : new[] { new ChequePayment { Name = "Cash", Sum = cash } },
            CardPayments = card == 0 ? new ChequePayment[0] : new[] { new ChequePayment { Name = "Card", Sum = card } },
        };

        public static ChequeSale Sale(string name, decimal price, decimal amount, string taxId = "1", Guid productId = default)
            => new ChequeSale { ProductId = productId, Name = name, Price = price, Amount = amount, Sum = price * amount, TaxId = taxId };
    }
}
