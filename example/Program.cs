// Example of the host's part (the real point-of-sale front cannot be had here): starts the plug-in the
// shared way on the in-memory host stand-in, makes a device over COM on the virtual printer, and runs
// one cashier session. Exit code 0 when every call succeeded.
using System;
using System.IO;
using Brarovo.Front.Api.Data.Assortment;
using Brarovo.Front.Api.Data.Device.Results;
using Brarovo.Front.Api.Data.Device.Settings;
using Brarovo.Front.Api.Data.Device.Tasks;
using Brarovo.Front.Api.ElzabCashRegisterPlugin;
using Brarovo.Front.Api.Host;

internal static class Program
{
    private static int Main()
    {
        // The path comes from ELZABDR_JOURNAL or falls back to ElzabDR-journal.txt, and
        // GetFullPath resolves a relative value against the current working directory.
        var journal = Path.GetFullPath(Environment.GetEnvironmentVariable("ELZABDR_JOURNAL") ?? "ElzabDR-journal.txt");
        // The absolute path is written back so that any later read of the variable in this process
        // gets the same file that the finally block prints.
        Environment.SetEnvironmentVariable("ELZABDR_JOURNAL", journal);

        var host = new FrontHost();
        // These names match the Name of the cash and card payments in the cheque below.
        host.Operations.PaymentTypes.Add(new PaymentType { Name = "Cash" });
        host.Operations.PaymentTypes.Add(new PaymentType { Name = "Card" });
        var beer = new Product { Type = ProductType.Good, MeasuringUnit = new MeasuringUnit { Name = "szt" } };
        var soup = new Product { Type = ProductType.Dish, MeasuringUnit = new MeasuringUnit { Name = "porc" } };
        // The Ids of these products are the ProductId values of the two sales lines.
        host.Operations.Products.AddRange(new[] { beer, soup });
        var cashier = new User { Code = "K1" };
        var order = new Order { Number = 1, Cashier = cashier };
        // The cheque passes this order's Id and Number, so the order is added to the host before
        // the cheque runs.
        host.Operations.Orders.Add(order);
        var view = new HostViewManager();

        try
        {
            // Index 0 needs the plug-in to have registered at least one factory while starting.
            // With none, the lookup throws, and the run ends in the catch with exit code 1.
            host.StartPlugin(typeof(ElzabCashRegisterDriverPlugin).Assembly);
            var factory = host.Operations.CashRegisterFactories[0];
            Console.WriteLine($"Factory registered: {factory.FactoryCode}");
            // The callback changes the settings before the device is made: COM port 1 and the
            // baud-rate choice "9600". The plug-in's Init later parses the chosen baud rate's
            // Label as a number.
            var device = host.CreateCashRegister(factory, settings =>
            {
                settings.Get<DeviceNumberSetting>("ComPortSetting").Value = 1;
                settings.Choose("ElzabCashRegisteCOMBaudRate", "9600");
            });
            Console.WriteLine($"Device {device.DeviceId}: {device.GetDeviceInfo().State}");

            // Session, sale, pay-in, X report and Z report run in this order, and any exception
            // skips the remaining steps.
            Show("Open session", device.DoOpenSession(new OpenSessionTask(), cashier, view));
            // The receipt balances: 2 × 8.50 + 1 × 12.00 = 29.00, the ResultSum, paid as 20.00 in
            // cash plus 9.00 by card.
            Show("Sale receipt", device.DoCheque(new ChequeTask
            {
                OrderId = order.Id,
                OrderNumber = order.Number,
                CashierName = "Anna",
                Sales =
                {
                    new ChequeSale { ProductId = beer.Id, Name = "Beer", Price = 8.50m, Amount = 2, Sum = 17.00m, TaxId = "1" },
                    new ChequeSale { ProductId = soup.Id, Name = "Soup", Price = 12.00m, Amount = 1, Sum = 12.00m, TaxId = "2" },
                },
                ResultSum = 29.00m,
                CashPayments = new[] { new ChequePayment { Name = "Cash", Sum = 20.00m } },
                CardPayments = new[] { new ChequePayment { Name = "Card", Sum = 9.00m } },
            }, view, new OperationDataContext(), host.Operations));
            Show("Pay-in", device.DoPayIn(new PayInTask { Sum = 100m }, cashier, view));
            Show("X report", device.DoXReport(new XReportTask(), cashier, view));
            // No cafe session is given; null is passed through to the plug-in.
            Show("Z report", device.DoZReport(null, new ZReportTask(), cashier, view));
            // Stop ends communication with the device before the success code is returned.
            device.Stop();
            return 0;
        }
        catch (Exception e)
        {
            Console.WriteLine($"Failed: {e.GetType().Name}: {e.Message}");
            return 1;
        }
        finally
        {
            // The finally block runs on both paths, so messages the host collected are shown even
            // after a failure.
            host.Operations.NotificationMessages.ForEach(x => Console.WriteLine($"Message: {x}"));
            host.Operations.ErrorMessages.ForEach(x => Console.WriteLine($"Error: {x}"));
            Console.WriteLine($"Printer journal: {journal}");
        }
    }

    /// <summary>
    /// Only four fields of the result are printed.
    /// </summary>
    private static void Show(string operation, CashRegisterResult result)
        => Console.WriteLine($"{operation}: cash {result.CashSum}, total {result.TotalIncomeSum}, serial {result.SerialNumber}, document {result.DocumentNumber}");
}
