/*
 * Exercises the cash register device end to end through the Harness: each test builds a device
 * over COM or TCP/IP settings, drives it through the host-facing task methods, and checks returned
 * totals, device state and the lines the printer journal records. Several tests sample the journal
 * before and after a call, so call order within a test matters: a pay-in must come before the
 * duplicate it reprints, and the journal length is read just before the call expected to print
 * nothing.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using Brarovo.Front.Api.Data.Device;
using Brarovo.Front.Api.Data.Device.Settings;
using Brarovo.Front.Api.Data.Device.Tasks;
using Brarovo.Front.Api.ElzabCashRegisterPlugin.lib;
using Brarovo.Front.Api.Exceptions;
using Brarovo.Front.Api.Host;
using Xunit;

namespace ElzabCashRegisterPlugin.Tests
{
    public class DeviceTests
    {
        /// <summary>
        /// xUnit constructs a new test class instance per test, so every test gets its own host,
        /// factory, orders and journal, and nothing carries over between tests.
        /// </summary>
        private readonly Harness _harness = new Harness();

        [Fact]
        public void ComDevice_StartsWorkingWithItsSettings_AndStops()
        {
            var device = _harness.CreateComDevice();

            var info = device.GetDeviceInfo();
            Assert.Equal(State.Working, info.State);
            // GetDeviceInfo reports back the settings the device was set up with, here with the
            // COM port number at 1.
            Assert.Equal(1m, info.Settings.Get<DeviceNumberSetting>("ComPortSetting").Value);

            device.Stop();
            // Stop drops the device back to NotConfigured, not to an error state.
            Assert.Equal(State.NotConfigured, device.GetDeviceInfo().State);
        }

        [Fact]
        public void TcpDevice_StartsWorking()
        {
            var device = _harness.Host.CreateCashRegister(_harness.Factory, settings =>
            {
                // Choosing TCP/IP makes the address and port below the connection settings the
                // device starts with.
                settings.Choose("DeviceConnectionChoiceSetting", "TCP/IP");
                settings.Get<DeviceStringSetting>("ElzabCashIPAddress").Value = "127.0.0.1";
                settings.Get<DeviceNumberSetting>("ElzabCashIPPort").Value = 6001;
            });

            Assert.Equal(State.Working, device.GetDeviceInfo().State);
        }

        [Theory]
        [InlineData("no baud rate")]
        [InlineData("empty COM port")]
        public void Start_WithoutBaudRateOrComPort_FailsAndLeavesThePortClosed(string missing)
        {
            var settings = _harness.Host.NewDeviceSettings(_harness.Factory);
            // Each case starts from a complete COM configuration and removes exactly one
            // requirement, so the failure can only come from that setting.
            Harness.ChooseCom(settings);
            if (missing == "no baud rate")
                settings.Choose("ElzabCashRegisteCOMBaudRate", "none");
            else
                settings.Get<DeviceNumberSetting>("ComPortSetting").Value = null;
            // Creating through the factory does not start the device; Setup below is the call
            // expected to fail.
            var device = _harness.Factory.Create(settings.DeviceId, settings);

            Assert.Throws<DeviceNotStartedException>(() => device.Setup(settings));
            // NotEqual rather than a specific state: the test only requires that a failed Setup
            // never leaves the device Working.
            Assert.NotEqual(State.Working, device.GetDeviceInfo().State);
            Assert.Equal(1, ElzabDR.ReceiptBegin()); // port is not open
        }

        [Fact]
        public void Operations_BeforeStart_AreRefused()
        {
            var settings = _harness.Host.NewDeviceSettings(_harness.Factory);
            var device = _harness.Factory.Create(settings.DeviceId, settings);

            // Setup is never called, so every operation refuses with DeviceNotStartedException
            // instead of reaching the driver.
            Assert.Throws<DeviceNotStartedException>(() => device.DoOpenSession(new OpenSessionTask(), null, _harness.View));
            Assert.Throws<DeviceNotStartedException>(() => device.DoPayIn(new PayInTask { Sum = 1 }, null, _harness.View));
            Assert.Throws<DeviceNotStartedException>(() => device.DoXReport(new XReportTask(), null, _harness.View));
            // DoZReport takes one extra leading argument, passed as null like the other optional
            // arguments.
            Assert.Throws<DeviceNotStartedException>(() => device.DoZReport(null, new ZReportTask(), null, _harness.View));
            Assert.Throws<DeviceNotStartedException>(() => device.OpenDrawer(null, _harness.View));
            Assert.Throws<DeviceNotStartedException>(() => device.DoCheque(new ChequeTask(), _harness.View, new OperationDataContext(), _harness.Host.Operations));
        }

        [Fact]
        public void FailedDriverCall_IsReportedAsPaymentActionFailed_AndCancelsTheOpenDocument()
        {
            var device = _harness.CreateComDevice();
            var order = _harness.AddOrder();

            // The driver refuses the sale with tax id "9" after the receipt has begun, so the
            // device cancels it; that is why the journal ends with the cancellation line and the
            // log carries the driver's error text.
            var unknownRate = Harness.Cheque(order, 5, 0, Harness.Sale("Tea", 5, 1, taxId: "9"));
            Assert.Throws<PaymentActionFailedException>(() => device.DoCheque(unknownRate, _harness.View, new OperationDataContext(), _harness.Host.Operations));
            Assert.Equal("*** ANULOWANY ***", _harness.Journal.Last());
            Assert.Contains(_harness.Host.Log.Lines, x => x.Contains("ErrorMessage Invalid argument"));

            Assert.Equal(0, ElzabDR.ReceiptBegin()); // a receipt is left open on the printer
            // While the driver still holds that receipt, a pay-in fails the same way instead of
            // starting a new document.
            Assert.Throws<PaymentActionFailedException>(() => device.DoPayIn(new PayInTask { Sum = 1 }, null, _harness.View));

            device.Stop();
            // After Stop the port is closed, so the call reaches the driver and fails as
            // PaymentActionFailedException, unlike the DeviceNotStartedException a never-started
            // device gives.
            Assert.Throws<PaymentActionFailedException>(() => device.DoBillCheque(new BillTask(), _harness.View));
            Assert.Contains(_harness.Host.Log.Lines, x => x.Contains("ErrorMessage Port is not open"));
        }

        [Fact]
        public void OpenSession_ReturnsThePrintersFigures()
        {
            var device = _harness.CreateComDevice();
            device.DoPayIn(new PayInTask { Sum = 3 }, null, _harness.View);

            var result = device.DoOpenSession(new OpenSessionTask(), null, _harness.View);

            Assert.Equal("ELZ-VIRTUAL-01", result.SerialNumber);
            // The bill cheque reads the same cash total without printing, confirming that
            // OpenSession returns the printer's current figures.
            Assert.Equal(result.CashSum, device.DoBillCheque(new BillTask(), _harness.View).CashSum);
            // The returned document number also appears in the journal as "Nr <number>", tying the
            // result to the printed session document.
            Assert.Contains($"Nr {result.DocumentNumber}", _harness.Journal);
        }

        [Fact]
        public void PayInAndPayOut_MoveTheDrawerCashBySum()
        {
            var device = _harness.CreateComDevice();
            var before = device.DoBillCheque(new BillTask(), _harness.View);

            var payIn = device.DoPayIn(new PayInTask { Sum = 25.50m }, null, _harness.View);
            var payOut = device.DoPayOut(new PayOutTask { Sum = 10m }, null, _harness.View);

            // Totals are cumulative: 25.50 in, then 10 out, leaves cash at before + 15.50, while
            // total income stays unchanged.
            Assert.Equal(before.CashSum + 25.50m, payIn.CashSum);
            Assert.Equal(before.CashSum + 15.50m, payOut.CashSum);
            Assert.Equal(before.TotalIncomeSum, payOut.TotalIncomeSum);
            // Each operation prints one document, so two operations raise the document number by
            // 2.
            Assert.Equal(int.Parse(before.DocumentNumber) + 2, int.Parse(payOut.DocumentNumber));
            // Each journal line pairs the printer's label with the operation name, then quantity 1
            // times the sum to two decimals.
            Assert.Contains("KAUCJA POBRANA Внесение средств 1 x 25.50 = 25.50", _harness.Journal);
            Assert.Contains("KAUCJA ZWROCONA Выплата средств 1 x 10.00 = 10.00", _harness.Journal);
        }

        [Fact]
        public void XReport_IsPrinted()
        {
            _harness.CreateComDevice().DoXReport(new XReportTask(), null, _harness.View);

            Assert.Equal("----- RAPORT X -----", _harness.Journal.First());
        }

        [Fact]
        public void ZReport_IsPrinted()
        {
            _harness.CreateComDevice().DoZReport(null, new ZReportTask(), null, _harness.View);

            // Called with the same null arguments as the X report; the two are told apart by the
            // header line.
            Assert.Equal("----- RAPORT DOBOWY FISKALNY -----", _harness.Journal.First());
        }

        [Fact]
        public void OpenDrawer_OpensDrawerOne()
        {
            _harness.CreateComDevice().OpenDrawer(null, _harness.View);

            // The journal holds only the drawer line, so opening the drawer prints nothing else.
            Assert.Equal(new[] { "[szuflada 1 otwarta]" }, _harness.Journal);
        }

        [Fact]
        public void PrintText_PrintsOneLinePerMarkupElement()
        {
            var task = new PrintTextTask();
            // Each line element becomes one printed line, in order, framed by the non-fiscal
            // header and footer.
            task.Document.Markup.Add(new XElement("line", "Table 5"), new XElement("line", "Thank you"));

            _harness.CreateComDevice().PrintText(task, null, _harness.View);

            Assert.Equal(new[] { "----- WYDRUK NIEFISKALNY -----", "Table 5", "Thank you", "----- KONIEC WYDRUKU -----" }, _harness.Journal);
        }

        [Fact]
        public void DirectIo_PrintsDuplicateAndDiagnostics_AndNothingForAnUnknownCommand()
        {
            var device = _harness.CreateComDevice();
            device.DoPayIn(new PayInTask { Sum = 2 }, null, _harness.View);
            // The assertion below relies on each Journal read returning the lines as they stood at
            // that moment.
            var receipt = _harness.Journal;

            device.DirectIo(new DirectIoTask { CommandCode = "PrintLastReceipt" }, null, _harness.View);
            // The duplicate repeats the whole last receipt after its marker line, so a receipt of
            // n lines leaves 2n + 1 lines.
            Assert.Equal(receipt.Concat(new[] { "----- DUPLIKAT -----" }).Concat(receipt), _harness.Journal);

            device.DirectIo(new DirectIoTask { CommandCode = "PrintDiagnosticInfo" }, null, _harness.View);
            Assert.Contains("----- DIAGNOSTYKA -----", _harness.Journal);

            var printed = _harness.Journal.Length;
            // An unknown command code prints nothing yet still returns a result with an "Ok" entry
            // instead of throwing.
            var result = device.DirectIo(new DirectIoTask { CommandCode = "PrintEverything" }, null, _harness.View);
            Assert.Equal(printed, _harness.Journal.Length);
            Assert.True(result.ResultData.ContainsKey("Ok"));
        }

        [Fact]
        public void QueryInfo_Parameters_Status_AndDeviceInfo()
        {
            var device = _harness.CreateComDevice();

            // Exactly three commands are advertised, in this order; PrintEverything is not among
            // them.
            Assert.Equal(new[] { "PrintLastReceipt", "PrintDiagnosticInfo", "PrintReportByDate" },
                device.GetQueryInfo().SupportedCommands.Select(x => x.Code));
            Assert.True(device.GetCashRegisterDriverParameters().IsBillTaskSupported);
            // ErrorCode 0 is the status a freshly started device reports.
            Assert.Equal(0, device.GetCashRegisterStatus(new GetCashRegisterStatusTask()).ErrorCode);
            Assert.Equal("Working", device.GetDeviceInfo().Comment);
        }

        [Fact]
        public void BillCheque_ReturnsTheTotals_AndPrintsNothing()
        {
            var device = _harness.CreateComDevice();
            var payIn = device.DoPayIn(new PayInTask { Sum = 4 }, null, _harness.View);
            var printed = _harness.Journal.Length;

            var bill = device.DoBillCheque(new BillTask(), _harness.View);

            // Comparing tuples checks all three figures at once: the bill cheque matches the last
            // pay-in, including its document number, so it reads state without issuing a document.
            Assert.Equal((payIn.CashSum, payIn.TotalIncomeSum, payIn.DocumentNumber), (bill.CashSum, bill.TotalIncomeSum, bill.DocumentNumber));
            Assert.Equal(printed, _harness.Journal.Length);
        }
    }
}
