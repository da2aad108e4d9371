/*
 * Connects the point-of-sale cash register interface to an Elzab fiscal printer through the static
 * ElzabDR calls, over COM or TCP/IP. It opens the connection, prints receipts, invoices, container
 * returns, pay-ins, pay-outs and reports, and returns register totals after each operation. Most
 * device calls go through FiscalCommand and ExecuteCommand, which treat a nonzero return as
 * failure, cancel the open receipt and throw. Start must reach the Working state before
 * CheckStarted lets sales, reports or cash moves run. DoCheque first checks whether a retried sale
 * was already recorded, then routes the task to the container, refund, replacement, invoice or
 * receipt flow. The last error code and message live in static fields shared by all instances.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;

using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using Brarovo.Front.Api.Data.Assortment;
using Brarovo.Front.Api.Data.Device;
using Brarovo.Front.Api.Data.Device.Results;
using Brarovo.Front.Api.Data.Device.Settings;
using Brarovo.Front.Api.Data.Device.Tasks;
using Brarovo.Front.Api.Data.Print;
using Brarovo.Front.Api.Data.Security;
using Brarovo.Front.Api.Devices;
using Brarovo.Front.Api.Exceptions;
using Brarovo.Front.Api.Extensions;
using Brarovo.Front.Api.ElzabCashRegisterPlugin.Enums;
using Brarovo.Front.Api.ElzabCashRegisterPlugin.Extensions;
using Brarovo.Front.Api.ElzabCashRegisterPlugin.Helpers;
using Brarovo.Front.Api.ElzabCashRegisterPlugin.lib;
using Brarovo.Front.Api.ElzabCashRegisterPlugin.Models;
using Brarovo.Front.Api.ElzabCashRegisterPlugin.Resourses;
using Brarovo.Front.Api.UI;
using Brarovo.Front.Api.ElzabCashRegisterPlugin.Service.Project;
using Brarovo.Front.Api.ElzabCashRegisterPlugin.Interfaces;
using Brarovo.Front.Api.Data.Common;

namespace Brarovo.Front.Api.ElzabCashRegisterPlugin.ElzabCashRegisterPlugin
{
    /// <summary>
    /// Built only through Create. Each public operation that changes the register ends by calling
    /// GetCashRegisterData, so the caller always gets fresh cash and income totals or an exception.
    /// </summary>
    internal sealed class ElzabCashRegister : ICashRegister
    {
        /// <summary>
        /// Init sets this and the connection fields below from the current settings, and OpenDevice
        /// reads them; they are stale until Setup or Start runs Init again.
        /// </summary>
        private bool _isCom;

        private string _ipAddress;

        private int _ipPort;

        private string _comPort;

        private string _baudRate;

        /// <summary>
        /// Static, so every instance and static helper writes the same code. ExecuteCommand,
        /// OpenDevice and Start all read it after a device call to decide success.
        /// </summary>
        private static Int32 _errorCode = 0;
        /// <summary>
        /// Buffer that pErrMessage fills with the text for _errorCode. Being static, a message from
        /// one failed call stays here until the next failure overwrites it.
        /// </summary>
        private static StringBuilder _errorMessage = new StringBuilder(255);

        private readonly INipManager _nipManager;
        private readonly IPluginContextWrapper _pluginContextWrapper;

        private readonly IPluginCashRegisterSettings _elzabCashRegisterSettings;

        private const Int32 _defaultAmount = 1;
        /// <summary>
        /// Passed to NonFiscalPrintoutBegin when a refund printout or a text printout is opened.
        /// </summary>
        private const int USE_STX_PROTOCOL = 99;
        private const string TextLeft = "";

        private const string DEFAULT_MEASURE_UNIT = "pcs";
        private const int NO_DISCOUNT_PRINT = 0;
        private const int DISCOUNT_PRINT = 1;
        private const int QUANTITY_DIGITS = 3;
        private const int SUCCESSFUL_RESULT = 0;
        private const int SELL = 1;
        private const int PAYMENT_METHOD = 2;
        private const int WITHOUT_SURRENDER = 0;
        private const int ZERO = 0;
        private const int MAX_UNIT_NAME = 45;
        private const int DEFAULT_TIMEOUT = 5;
        private const int Drawer_Number = 1;
        private const int DISCOUNT_PERCENTAGE = 0;

        private const int SMD_CART = 15;
        private const int NO_NECESSARY = 0;
        private const int SMD_CASH = 10;
        private const int IN_CASH = 0;
        private const int OUT_CASH = 1;
        private const int PRINT_ALWAYS = 1;

        /// <summary>
        /// Customer display output is not supported. The call is logged and then always throws
        /// NotSupportedException.
        /// </summary>
        public void CustomerDisplayIdle(TimeSpan timeToIdle)
        {
            PluginContext.Log.InfoFormat($@"{MethodBase.GetCurrentMethod().Name} :: Device: {{0}} ({{1}}).", DeviceName, DeviceId);
            throw new NotSupportedException();
        }

        public void CustomerDisplayText(CustomerDisplayTextTask task)
        {
            PluginContext.Log.InfoFormat($@"{MethodBase.GetCurrentMethod().Name} :: Device: {{0}} ({{1}}).", DeviceName, DeviceId);
            throw new NotSupportedException();
        }

        /// <summary>
        /// Runs one of the extra printer commands listed by GetQueryInfo. The result starts with an
        /// "Ok" entry and is returned unchanged when the command completes or is unknown.
        /// </summary>
        public DirectIoResult DirectIo(DirectIoTask task, IUser cashier, IViewManager viewManager)
        {
            var result = new DirectIoResult(new Document(), new Dictionary<string, string> { { "Ok", "" } });
            PluginContext.Log.Info($@"{MethodBase.GetCurrentMethod().Name} :: '{DeviceName} ({DeviceId})' started.");
            try
            {
                // An unknown command code does nothing.
                if (!Enum.TryParse(task.CommandCode, out DirectIoCommands commandName))
                    return result;

                switch (commandName)
                {
                    case DirectIoCommands.PrintLastReceipt:
                        PluginContext.Log.Info($@"{MethodBase.GetCurrentMethod().Name} (PrintLastReceipt) :: '{DeviceName} ({DeviceId})' started.");

                        PluginDirectIoHelpers.PrintDuplicateReceipt();
                        break;

                    case DirectIoCommands.PrintDiagnosticInfo:
                        PluginDirectIoHelpers.PrintDiagnosticInformation();
                        break;

                    case DirectIoCommands.PrintReportByDate:
                        PluginDirectIoHelpers.PrintPeriodReport();
                        break;
                }
            }
            catch (Exception error)
            {
                // The localized failure text is combined with the exception message. The exception
                // is then logged and rethrown to the caller.
                string CommandUnSuccessfulString = Resource.ResourceManager.GetString("CommandUnSuccessfulString", CultureInfo.CurrentCulture) + Environment.NewLine + error.Message;
                result.ResultData = new Dictionary<string, string> { { "Error", CommandUnSuccessfulString } };

                PluginContext.Log.Error($@"{MethodBase.GetCurrentMethod().Name} ::  {DeviceName} ({DeviceId})", error);
                throw;
            }

            return result;
        }

        /// <summary>
        /// Prints nothing on the device and only returns the current register data. It does not
        /// require the device to be started.
        /// </summary>
        public CashRegisterResult DoBillCheque(BillTask billTask, IViewManager viewManager)
        {
            PluginContext.Log.InfoFormat($@"{MethodBase.GetCurrentMethod().Name} :: Device: {{0}} ({{1}}).", DeviceName, DeviceId);
            return GetCashRegisterData();
        }

        /// <summary>
        /// The printer gets no command when a session opens. The call only confirms that Start
        /// succeeded and reports totals.
        /// </summary>
        public CashRegisterResult DoOpenSession(OpenSessionTask task, IUser cashier, IViewManager viewManager)
        {
            PluginHelpers.Debug(PluginContext.Log, $"{MethodBase.GetCurrentMethod().Name} :: started.");
            CheckStarted();

            PluginContext.Log.InfoFormat("Device: {0} ({1}). Session opened.", DeviceName, DeviceId);
            PluginHelpers.Debug(PluginContext.Log, $"{MethodBase.GetCurrentMethod().Name} :: finished.");
            return GetCashRegisterData();
        }

        public CashRegisterResult DoPayIn(PayInTask task, IUser cashier, IViewManager viewManager)
        {
            PluginHelpers.Debug(PluginContext.Log, $"{MethodBase.GetCurrentMethod().Name} {task.Sum} :: started.");
            CheckStarted();

            PayInOut(task.Sum, true);

            PluginContext.Log.InfoFormat("Device: '{0} ({1})'. PayIn.", DeviceName, DeviceId);
            PluginHelpers.Debug(PluginContext.Log, $"{MethodBase.GetCurrentMethod().Name} {task.Sum} :: finished.");
            return GetCashRegisterData();
        }

        /// <summary>
        /// Prints a small receipt holding one package line for the moved cash. For a pay-in, inOut
        /// is IN_CASH (0) and the line is named CashDeposit; for a pay-out it is OUT_CASH (1) with
        /// CashWithdrawal. The quantity is always 1 and the sum goes through ToInt. A failure at
        /// any of the three steps cancels the receipt and throws.
        /// </summary>
        private static void PayInOut(decimal sum, bool isPayIn)
        {
            int inOut = !isPayIn ? OUT_CASH : IN_CASH;
            FiscalCommand(() => ElzabDR.ReceiptBegin());
            FiscalCommand(() => ElzabDR.PackageItemWithName(inOut, !isPayIn ? Resource.CashWithdrawal ?? "" : Resource.CashDeposit ?? "", _defaultAmount, sum.ToInt()));
            FiscalCommand(() => ElzabDR.ReceiptEnd(ZERO));
        }

        public CashRegisterResult DoPayOut(PayOutTask task, IUser cashier, IViewManager viewManager)
        {
            PluginHelpers.Debug(PluginContext.Log, $"{MethodBase.GetCurrentMethod().Name} {task.Sum} :: started.");
            CheckStarted();
            PluginContext.Log.InfoFormat("Device: '{0} ({1})'. PayOut.", DeviceName, DeviceId);

            PayInOut(task.Sum, false);

            PluginHelpers.Debug(PluginContext.Log, $"{MethodBase.GetCurrentMethod().Name} {task.Sum} :: finished");
            return GetCashRegisterData();
        }

        public CashRegisterResult DoXReport(XReportTask task, IUser cashier, IViewManager viewManager)
        {
            PluginHelpers.Debug(PluginContext.Log, $"{MethodBase.GetCurrentMethod().Name} :: started.");
            CheckStarted();
            var resultCommand = new StringBuilder(255);
            // Sent verbatim to the printer as one STX command string. The reply buffer is filled
            // but not read here.
            var command = "RRP\u001DI5\u001DJ1";
            FiscalCommand(() =>
            {
                return ElzabDR.ElzabSTXCommand(command, resultCommand);
            });

            PluginContext.Log.InfoFormat("Device: '{0} ({1})'. X-Report printed.", DeviceName, DeviceId);
            PluginHelpers.Debug(PluginContext.Log, $"{MethodBase.GetCurrentMethod().Name} :: finished.");

            return GetCashRegisterData();
        }

        public CashRegisterResult DoZReport(ICafeSession cafeSession, ZReportTask task, IUser cashier, IViewManager viewManager)
        {
            PluginHelpers.Debug(PluginContext.Log, $"{MethodBase.GetCurrentMethod().Name} :: started.");

            CheckStarted();
            FiscalCommand(() =>
            {
                // Drawer_Number (1) is the only argument the daily report command receives here.
                return ElzabDR.DailyReport(Drawer_Number);
            });
            PluginContext.Log.InfoFormat("Device: {0} ({1}). Z-Report printed.", DeviceName, DeviceId);
            PluginHelpers.Debug(PluginContext.Log, $"{MethodBase.GetCurrentMethod().Name} :: finished.");
            return GetCashRegisterData();
        }

        public Guid DeviceId { get; }

        public string DeviceName => GlobalConst.NamePlugin;

        private State _state = State.NotConfigured;

        /// <summary>
        /// The initializer supplies a logger for field setup only; the constructor replaces it with
        /// the wrapper's log.
        /// </summary>
        private readonly ILog _log = PluginContext.Log;

        /// <summary>
        /// Only read by GetCashRegisterStatus. Nothing in this class assigns it after the
        /// initializer, so it stays false.
        /// </summary>
        private bool? _shiftOpenOldState = false;

        #region Constructor

        /// <summary>
        /// GetRequiredService throws if any of the three services is not registered, so a missing
        /// registration fails at creation rather than at first use.
        /// </summary>
        private ElzabCashRegister(Guid deviceId, IServiceProvider serviceProvider)
        {
            _elzabCashRegisterSettings = serviceProvider.GetRequiredService<IPluginCashRegisterSettings>();
            _pluginContextWrapper = serviceProvider.GetRequiredService<IPluginContextWrapper>();
            _nipManager = serviceProvider.GetRequiredService<INipManager>();
            _log = _pluginContextWrapper.Log;

            DeviceId = deviceId;
        }

        internal static ICashRegister Create(Guid deviceId, IServiceProvider serviceProvider)
        {
            return new ElzabCashRegister(deviceId, serviceProvider);
        }

        #endregion Constructor

        /// <summary>
        /// Wraps every fiscal step. ExecuteCommand turns a nonzero return into an exception. A
        /// DeviceException escaping it is handled here by cancelling the receipt, logging the
        /// stored message and rethrowing as PaymentActionFailedException. A step inside a receipt
        /// therefore never leaves the receipt open on failure.
        /// </summary>
        internal static void FiscalCommand(Func<Int32> func)
        {
            try
            {
                ExecuteCommand(func);
            }
            catch (DeviceException ex)
            {
                // The logged message is that of the failed command's code, not of ReceiptCancel.
                ElzabDR.ReceiptCancel();
                ElzabDR.pErrMessage(_errorCode, ElzabCashRegister._errorMessage);
                PluginContext.Log.Error($"{MethodBase.GetCurrentMethod().Name} ::_errorMessage {_errorMessage}", ex);
                throw new PaymentActionFailedException(Resource.ResourceManager.GetString("CommandNotExecutedString"), false);
            }
        }

        #region IDevice

        public void Dispose()
        {
            Stop();
        }

        /// <summary>
        /// Guards device operations. Any state other than Working, including Configuring during
        /// Start and ConnectionFailed, makes the call fail before the printer is touched.
        /// </summary>
        private void CheckStarted()
        {
            if (_state != State.Working)
                throw new DeviceNotStartedException(Resource.ResourceManager.GetString("DeviceNotStartedString", CultureInfo.CurrentCulture));
        }

        /// <summary>
        /// Runs one device call and stores its return in the static _errorCode. A failure while
        /// reading the error text is only logged as a warning, so the original failure still
        /// throws. On any nonzero code the receipt is cancelled and PaymentActionFailedException is
        /// thrown. The message includes whatever text is in _errorMessage.
        /// </summary>
        private static void ExecuteCommand(Func<Int32> action)
        {
            var actionName = PluginHelpers.GetMethodName(action.GetMethodInfo().Name);
            PluginHelpers.Debug(PluginContext.Log, $"{MethodBase.GetCurrentMethod().Name}.{actionName} :: started");
            _errorCode = action();
            if (_errorCode != 0)
            {
                try
                {
                    ElzabDR.pErrMessage(_errorCode, ElzabCashRegister._errorMessage);
                }
                catch (Exception e)
                {
                    PluginContext.Log.Warn(e.Message);
                }

                PluginContext.Log.Error($"{MethodBase.GetCurrentMethod().Name}.{actionName} :: Command not executed.");
                PluginContext.Log.Error($"{MethodBase.GetCurrentMethod().Name}.{actionName} :: Error code - {_errorCode} : ErrorMessage {_errorMessage} ");
                ElzabDR.ReceiptCancel();
                throw new PaymentActionFailedException($"LastError: {_errorMessage} {Resource.ResourceManager.GetString("CommandNotExecutedString", CultureInfo.CurrentCulture)} ", false);
            }

            PluginHelpers.Debug(PluginContext.Log, $"{MethodBase.GetCurrentMethod().Name}.{actionName} :: finished");
        }

        /// <summary>
        /// Routes a sale in a fixed order, and the order matters. The success check comes first so
        /// a retry of an already printed sale prints nothing. A negative ResultSum goes to
        /// container returns before refunds are tested. Fast replacement is tested after refunds
        /// but wins over them through the refund condition. Only ordinary sales reach the NIP
        /// check, the report data and the invoice or receipt choice.
        /// </summary>
        public CashRegisterResult DoCheque(ChequeTask chequeTask, IViewManager viewManager, IOperationDataContext context, IOperationService operationService)
        {
            _log.StartMethod();
            CheckStarted();
            PluginHelpers.Debug(PluginContext.Log, chequeTask);

            if (IsChequeOperationSuccessful(chequeTask, context))
            {
                return GetCashRegisterData();
            }

            if (IsContainer(chequeTask))
            {
                return DoContainer(chequeTask, viewManager);
            }

            if (SalesHelper.IsRefund(chequeTask) && !chequeTask.IsPaymentTypeFastReplacement)
            {
                return Refund(chequeTask, viewManager);
            }

            if (chequeTask.IsPaymentTypeFastReplacement)
            {
                return Replacement(chequeTask);
            }

            // This only runs when NIP documents are sent. Then a NIP may come from the NIP
            // manager or from the customer, and supplying both stops the sale.
            if (!SalesHelper.IsNipDocumentSendingDisabled(_elzabCashRegisterSettings.SendNipDocumentToKsef.Value))
            {
                EnsureSingleNipSource(chequeTask.EInvoiceType, chequeTask.OrderId);
            }

            // Runs before any fiscal printing starts, so the report entry is attached even if the
            // receipt or invoice later fails.
            ProcessSaveOLAP(chequeTask, operationService);


            if (SalesHelper.IsInvoice(chequeTask, _elzabCashRegisterSettings.SendNipDocumentToKsef.Value))
            {
                return DoFiscalInvoice(chequeTask, viewManager, context);
            }

            return DoFiscalCheque(chequeTask, viewManager, context, operationService);
        }

        /// <summary>
        /// Attaches a "Report" external data item to the order when a NIP is found by
        /// GetNipInvoice. The item pairs the NIP with the document type from GetTypeDocument. An
        /// empty NIP adds nothing.
        /// </summary>
        private void ProcessSaveOLAP(ChequeTask chequeTask, IOperationService operationService)
        {
            _log.StartMethod();
            string nipInvoice = GetNipInvoice(chequeTask);

            if (string.IsNullOrEmpty(nipInvoice))
            {
                _log.FinishMethod("nip is empty.");
                return;
            }

            var order = operationService.TryGetOrderById(chequeTask.OrderId);
            string typeDocument = GetTypeDocument(chequeTask);
            var olapModel = new ExternalDataItem(Models.OLAP.Create(nipInvoice, typeDocument).ToString(), true);

            _log.DebugInfo($"AddOrderExternalData(Report, {olapModel}, order, credentials");
            operationService.AddOrderExternalData("Report", olapModel, order, operationService.GetDefaultCredentials());

            _log.FinishMethod();
        }

        /// <summary>
        /// Any EInvoiceType other than Invoice is labelled as a receipt with NIP.
        /// </summary>
        private string GetTypeDocument(ChequeTask chequeTask)
        {
            _log.StartMethod($"chequeTask.EInvoiceType is {chequeTask.EInvoiceType}");
            if (chequeTask.EInvoiceType == EInvoiceType.Invoice)
            {
                _log.FinishMethod();
                return Resource.Invoice;
            }
            _log.FinishMethod();
            return Resource.ReceiptWithNIP;
        }

        /// <summary>
        /// Throws only for Customer1 and Invoice types when the NIP manager already holds a NIP for
        /// the order. Other types pass even with a stored NIP.
        /// </summary>
        private void EnsureSingleNipSource(EInvoiceType eInvoiceType, Guid orderId)
        {
            _log.StartMethod($"eInvoiceType is {eInvoiceType}");
            if ((eInvoiceType == EInvoiceType.Customer1 || eInvoiceType == EInvoiceType.Invoice) && _nipManager.HaveNip(orderId))
            {
                _log.DebugError("Ensure single NIP source.");
                throw new PaymentActionFailedException(Resource.SelectOneNIP, false);
            }
            _log.FinishMethod();
        }

        /// <summary>
        /// Moves cash instead of printing a sale. A sale with cash payments prints a pay-in of
        /// ResultSum, and a refund with cash payments prints a pay-out. With no cash payments
        /// nothing is printed, but totals are still returned.
        /// </summary>
        private CashRegisterResult Replacement(ChequeTask chequeTask)
        {
            _log.StartMethod();
            if (!chequeTask.IsRefund)
            {
                if (chequeTask.CashPayments.Count > 0)
                    PayInOut(chequeTask.ResultSum, true);
            }
            else if (chequeTask.CashPayments.Count > 0)
                PayInOut(chequeTask.ResultSum, false);

            _log.FinishMethod();
            return GetCashRegisterData();
        }

        /// <summary>
        /// Sales failing ValidateSaleSum are skipped silently. Container goods are printed as
        /// package items. Every other sale becomes a receipt line whose unit comes from the
        /// product, or "pcs" when the product or its unit is missing. The quantity is sent with
        /// QUANTITY_DIGITS (3) decimal places.
        /// </summary>
        private void ProceedSales(ChequeTask chequeTask)
        {
            _log.StartMethod();
            foreach (Data.Device.Tasks.ChequeSale sale in chequeTask.Sales)
            {
                if (!sale.ValidateSaleSum())
                    continue;

                if (IsContainerSale(sale.ProductId))
                {
                    ProcessContainer(sale, ContainerPackaging.Sell);
                    continue;
                }

                var measureUnit = PluginContext.Operations.TryGetProductById(sale.ProductId)?.MeasuringUnit?.Name ?? DEFAULT_MEASURE_UNIT;
                var price = sale.Price.ToInt();
                var tax = sale.TaxId.GetTax();

                _log.DebugInfo($"ElzabDR.pReceiptItemEx({SELL}, {sale.Name}, {tax},{NO_DISCOUNT_PRINT}, {sale.Amount.ToInt()},{QUANTITY_DIGITS} , {measureUnit}, {price})");
                FiscalCommand(() => ElzabDR.pReceiptItemEx(SELL, sale.Name, tax, NO_DISCOUNT_PRINT, sale.Amount.AmountToInt(), QUANTITY_DIGITS, measureUnit, price));
            }

            _log.FinishMethod();
        }

        /// <summary>
        /// Cash payments are registered as payment type 1, each followed by a line of type
        /// SMD_CASH. Card payments use FillPaymentSTX with PAYMENT_METHOD (2) and a line of type
        /// SMD_CART. All cash entries are sent before any card entry.
        /// </summary>
        private void ProcessPayments(ChequeTask chequeTask, IViewManager viewManager)
        {
            _log.StartMethod();

            chequeTask.CashPayments.ForEach(x =>
            {
                _log.DebugInfo($"ElzabDR.pFillPayment(1, gotówka, {x.Sum.ToInt()},{WITHOUT_SURRENDER})");
                FiscalCommand(() => ElzabDR.pFillPayment(1, "gotówka", x.Sum.ToInt(), WITHOUT_SURRENDER));
                FiscalCommand(() => ElzabDR.pFillLines(SMD_CASH, string.Format("{0}", x.Sum), out _));
            });

            chequeTask.CardPayments.ForEach(x =>
            {
                _log.DebugInfo($"ElzabDR.FillPaymentSTX({PAYMENT_METHOD}, {PaymentMode.Carta}, {x.Sum.ToInt()},{WITHOUT_SURRENDER}, {PAYMENT_METHOD})");
                FiscalCommand(() => ElzabDR.FillPaymentSTX(PAYMENT_METHOD, "Carta", x.Sum.ToInt(), WITHOUT_SURRENDER, PAYMENT_METHOD));
                FiscalCommand(() => ElzabDR.pFillLines(SMD_CART, string.Format("{0}", x.Sum), out _));
            });

            _log.FinishMethod();
        }

        /// <summary>
        /// Sends at most one percentage adjustment for the whole receipt. A prepayment skips it
        /// entirely. Otherwise the first match wins: a discount, then an increase, then order
        /// prepayments, which are also sent as a discount. With none of these, no command is sent.
        /// </summary>
        private void SubTotal(ChequeTask chequeTask)
        {
            _log.StartMethod();

            if (chequeTask.IsTherePrepayment())
            {
                _log.DebugInfo($"SubTotal() - skip prepayment : number: {chequeTask.OrderNumber}");
                return;
            }

            int IncreaseOrDiscountPercentage = 0;
            var subTotalType = AdjustmentType.Discount;

            if (chequeTask.HasDiscount())
            {
                subTotalType = AdjustmentType.Discount;
                IncreaseOrDiscountPercentage = chequeTask.GetPercentage(subTotalType);
            }
            else if (chequeTask.HasIncrease())
            {
                subTotalType = AdjustmentType.Increase;
                IncreaseOrDiscountPercentage = chequeTask.GetPercentage(subTotalType);
            }
            else if (chequeTask.IsOrderPrepayments())
            {
                subTotalType = AdjustmentType.Discount;
                IncreaseOrDiscountPercentage = chequeTask.GetPercentage(subTotalType);
            }
            else
            {
                _log.DebugInfo($"SubTotal() - skip order number: {chequeTask.OrderNumber}");
                return;
            }

            FiscalCommand(() => ElzabDR.PercentDiscountOrSurcharge((int)subTotalType, IncreaseOrDiscountPercentage));
            _log.FinishMethod();
        }

        /// <summary>
        /// Closes the open receipt or invoice with argument ZERO. The orderId is only taken as a
        /// parameter and not used.
        /// </summary>
        private void EndFiscalOperation(Guid orderId)
        {
            _log.StartMethod();

            FiscalCommand(() => ElzabDR.ReceiptEnd(ZERO));

            _log.FinishMethod();
        }


        /// <summary>
        /// Each string becomes its own line of type 2 in the open document. An empty string is
        /// still sent as a line.
        /// </summary>
        private void AddTextInCheque(List<string> strings)
        {
            strings.ForEach(text =>
            {
                FiscalCommand(() => ElzabDR.pFillLines(2, text, out _));
            });
        }

        /// <summary>
        /// A missing settings object or setting counts as false, so no confirmation popup is shown.
        /// </summary>
        private bool NeedShowConfirmMessage =>
            (_elzabCashRegisterSettings?.ShowContainerMessage?.Value).GetValueOrDefault();

        /// <summary>
        /// Container returns only. A refund task is rejected because returned containers cannot be
        /// taken back here. When the setting asks for it, the cashier must confirm before the
        /// receipt is opened. Each sale is printed as a returned package, and the order's stored
        /// NIP is cleared afterwards.
        /// </summary>
        public CashRegisterResult DoContainer(ChequeTask chequeTask, IViewManager viewManager)
        {
            _log.StartMethod();
            if (chequeTask.IsRefund)
            {
                _log.DebugError("Container returns are not supported.");
                throw new PaymentActionFailedException(Resource.ContainerReturnsNotSupported, false);
            }

            if (NeedShowConfirmMessage)
            {
                ProcessConfirmMessage(viewManager);
            }

            OpenFiscalReceipt();
            ProcessContainerReturn(chequeTask);
            EndFiscalOperation(chequeTask.OrderId);

            _log.FinishMethod();

            _nipManager.CleanNip(chequeTask.OrderId);

            return GetCashRegisterData();
        }

        /// <summary>
        /// Cancelling the popup throws, so nothing is printed and the order's NIP is kept.
        /// </summary>
        private void ProcessConfirmMessage(IViewManager viewManager)
        {
            _log.StartMethod();
            var confirmResult = viewManager.ShowOkCancelPopup(
              Resource.Container,
              Resource.ConfirmContainerOperation,
              null,
              null);

            _log.DebugInfo("confirmResult is", confirmResult);

            if (!confirmResult)
            {
                _log.DebugWarn("CanceledByUser");
                throw new PaymentActionFailedException(Resource.CanceledByUser, false);
            }
            _log.FinishMethod();
        }


        /// <summary>
        /// A negative total marks the whole task as a container return. DoCheque checks this before
        /// refunds, so such a task never reaches the refund flow.
        /// </summary>
        private bool IsContainer(ChequeTask chequeTask)
        {
            return chequeTask.ResultSum < 0;
        }

        private void ProcessContainerReturn(ChequeTask chequeTask)
        {
            _log.StartMethod();
            foreach (Data.Device.Tasks.ChequeSale sale in chequeTask.Sales)
            {
                ProcessContainer(sale, ContainerPackaging.Returns);
            }
            _log.FinishMethod();
        }

        private void ProcessContainer(Data.Device.Tasks.ChequeSale sale, ContainerPackaging container)
        {
            _log.StartMethod();

            // A missing amount prints as 1 (_defaultAmount). Fractional amounts are
            // rounded by Convert.ToInt32.
            int amount = sale.Amount.HasValue ? Convert.ToInt32(sale.Amount.Value) : _defaultAmount;

            _log.DebugInfo($"ElzabDR.PackageItemWithName({(int)container}, {sale.Name}, {amount}, {Math.Abs(sale.Price.ToInt())}");
            // The price goes through Math.Abs because container return totals are negative. For
            // example, a price of -0.50 is sent as the positive ToInt value of 0.50.
            FiscalCommand(() =>
                    ElzabDR.PackageItemWithName((int)container, sale.Name, amount, Math.Abs(sale.Price.ToInt())));
            _log.FinishMethod();
        }

        /// <summary>
        /// True only for a product of type Good with a tag whose group name and value are both
        /// "container". An unknown product id gives false.
        /// </summary>
        private bool IsContainerSale(Guid productId)
        {
            _log.StartMethod($"productId is {productId}");

            var product = PluginContext.Operations.TryGetProductById(productId);

            var isContainerSale = product?.Type == ProductType.Good && product.ProductTags.Any(x => x.Group.Name == "container" && x.Value == "container");

            _log.FinishMethod("isContainerSale", isContainerSale);
            return isContainerSale;
        }
        #endregion

        /// <summary>
        /// The receipt is built in a fixed order: open, sale lines, payments, cashier and
        /// prepayment text, purchaser NIP, percentage adjustment, close. Any failing step cancels
        /// the receipt through FiscalCommand, so the order's NIP is cleared only after a complete
        /// print.
        /// </summary>
        public CashRegisterResult DoFiscalCheque(ChequeTask chequeTask, IViewManager viewManager, IOperationDataContext operationDataContext, IOperationService operationService)
        {
            _log.StartMethod(new string('=', 30));
            OpenFiscalReceipt();

            ProceedSales(chequeTask);
            ProcessPayments(chequeTask, viewManager);
            var strings = chequeTask.GetPrintCashierAndPrePayments();
            AddTextInCheque(strings);

            ProcessVATForCustomer(chequeTask, operationService);
            SubTotal(chequeTask);
            EndFiscalOperation(chequeTask.OrderId);

            _log.FinishMethod();

            _nipManager.CleanNip(chequeTask.OrderId);

            return GetCashRegisterData();
        }

        /// <summary>
        /// Prints the purchaser NIP on the open receipt and records it on the order as external
        /// data named "NIP". An empty NIP skips both.
        /// </summary>
        private void ProcessVATForCustomer(ChequeTask chequeTask, IOperationService operationService)
        {
            _log.StartMethod();
            string nip = GetNip(chequeTask);
            if (string.IsNullOrEmpty(nip))
            {
                _log.FinishMethod("nip is empty.");
                return;
            }

            _log.DebugInfo("ElzabDR.pReceiptPurchaserNIP(" + nip + ")");
            FiscalCommand(() => ElzabDR.pReceiptPurchaserNIP(nip));
            operationService.AddOrderExternalData("NIP", new ExternalDataItem(nip, false), PluginContext.Operations.TryGetOrderById(chequeTask.OrderId), PluginContext.Operations.GetDefaultCredentials());
            _log.StartMethod();
        }

        /// <summary>
        /// The NIP from the NIP manager has priority. The customer's code is used only for
        /// Customer1 e-invoice types. Otherwise the result is empty.
        /// </summary>
        private string GetNip(ChequeTask chequeTask)
        {
            _log.StartMethod();
            string nip = GetNipFromButton(chequeTask.OrderId);
            if (!string.IsNullOrEmpty(nip))
            {
                _log.FinishMethod("nip is " + nip);
                return nip;
            }

            if (chequeTask.EInvoiceType == EInvoiceType.Customer1)
            {
                if (chequeTask.CustomerDetailsInfo is not null && !string.IsNullOrEmpty(chequeTask.CustomerDetailsInfo.Code))
                    nip = chequeTask.CustomerDetailsInfo.Code;
            }

            _log.FinishMethod("nip is " + nip);
            return nip;
        }

        private void OpenFiscalReceipt()
        {
            _log.StartMethod();
            FiscalCommand(() => ElzabDR.ReceiptBegin());
            _log.FinishMethod();
        }

        /// <summary>
        /// Reads the NIP stored for the order only when sending NIP documents is enabled.
        /// Otherwise, or when none is stored, the result is empty.
        /// </summary>
        private string GetNipFromButton(Guid orderId)
        {
            var nip = string.Empty;

            if (_elzabCashRegisterSettings.SendNipDocumentToKsef.Value)
            {
                if (_nipManager.HaveNip(orderId))
                {
                    nip = _nipManager.GetNip(orderId);
                }

                _log.FinishMethod($"nip is " + nip);
                return nip;
            }
            return nip;
        }

        /// <summary>
        /// Same priority as GetNip, but the customer's code is taken for any e-invoice type, not
        /// only Customer1.
        /// </summary>
        private string GetNipInvoice(ChequeTask chequeTask)
        {
            _log.StartMethod();
            string nip = GetNipFromButton(chequeTask.OrderId);
            if (!string.IsNullOrEmpty(nip))
            {
                _log.FinishMethod($"nip is " + nip);
                return nip;
            }
            if (chequeTask.CustomerDetailsInfo is not null && !string.IsNullOrEmpty(chequeTask.CustomerDetailsInfo.Code))
            {
                nip = chequeTask.CustomerDetailsInfo.Code;
                _log.FinishMethod($"nip is " + nip);
                return nip;
            }

            _log.FinishMethod($"nip Empty");
            return string.Empty;
        }
        /// <summary>
        /// Checks run before anything is printed. The customer must validate, and an invoice number
        /// is required when the office setting is on. When InvoiceModeEnabled is false the invoice
        /// becomes a cash pay-in or pay-out through Replacement. A missing setting counts as
        /// enabled. The full path then mirrors DoFiscalCheque with an invoice header, an added
        /// due-date line, and no purchaser NIP line.
        /// </summary>
        public CashRegisterResult DoFiscalInvoice(ChequeTask chequeTask, IViewManager viewManager, IOperationDataContext operationDataContext)
        {
            _log.StartMethod(new string('=', 30));

            if (!chequeTask.CustomerDetailsInfo.ValidateCustomer())
            {
                _log.DebugWarn("This Customer had emptied");
                throw new PaymentActionFailedException(Resource.UnknownInformationAboutClient, false);
            }

            if (chequeTask.EInvoiceNumber == null && _elzabCashRegisterSettings.IsInvoiceOfficeSetting.Value)
            {
                throw new PaymentActionFailedException(Resource.InvoiceNumberIsNotSpecified, false);
            }

            if (!(_elzabCashRegisterSettings.InvoiceModeEnabled?.Value ?? true))
            {
                Replacement(chequeTask);
                _nipManager.CleanNip(chequeTask.OrderId);
                _log.FinishMethod("InvoiceModeEnabled false");
                // GetCashRegisterData(chequeTask) is used so the result carries the invoice or
                // order number.
                return GetCashRegisterData(chequeTask);
            }

            OpenFiscalInvoice(chequeTask);
            ProceedSales(chequeTask);
            ProcessPayments(chequeTask, viewManager);
            var list = chequeTask.GetPrintCashierAndPrePayments();
            var strPayDue = SetInvoicePaymentDueDate(chequeTask);
            list.Add(strPayDue);

            AddTextInCheque(list);
            SubTotal(chequeTask);
            EndFiscalOperation(chequeTask.OrderId);

            _log.FinishMethod();
            _nipManager.CleanNip(chequeTask.OrderId);

            return GetCashRegisterData(chequeTask);
        }

        /// <summary>
        /// Builds the header from the task and settings. A missing PrintCashierName setting means
        /// the name is printed, and a missing copy count becomes 0. The issuer fields after Issuer1
        /// are passed as null.
        /// </summary>
        private void OpenFiscalInvoice(ChequeTask chequeTask)
        {
            PluginHelpers.Debug(PluginContext.Log, $"{MethodBase.GetCurrentMethod().Name} :: started");


            var invoice = PluginInvoiceHelpers.GetInvoiceHeader(
                chequeTask,
                _elzabCashRegisterSettings.IsInvoiceOfficeSetting.Value,
                _elzabCashRegisterSettings.PrintCashierName?.Value ?? true,
                _elzabCashRegisterSettings.InvoiceCopiesCounts.Value.GetValueOrDefault());

            FiscalCommand(() =>
                ElzabDR.pInvoiceBeginEx(
                    invoice.InvoiceNumber,
                    invoice.Description,
                    invoice.Copies,
                    invoice.Signature,
                    invoice.Issuer1,
                    null, null, null, null, null,
                    invoice.IssuerAuthorizedPerson,
                    invoice.Recipient1,
                    invoice.Recipient2,
                    invoice.Recipient3,
                    invoice.Recipient4,
                    invoice.Recipient5,
                    invoice.Recipient6,
                    invoice.RecipientAuthorizedPerson,
                    invoice.PaymentDeadline,
                    invoice.PaymentForm));
            PluginHelpers.Debug(PluginContext.Log, $"{MethodBase.GetCurrentMethod().Name} :: finished");
        }

        /// <summary>
        /// A due date is produced only when the first card payment's name matches, ignoring case, a
        /// default-flagged option of PaymentTypeWithDueDateSetting. The date is the current local
        /// time plus InvoicePaymentDueDate days, formatted "yyyy-MM-dd:HH:mm" after the PayBy
        /// label. Otherwise the result is empty.
        /// </summary>
        private string SetInvoicePaymentDueDate(ChequeTask chequeTask)
        {
            var result = string.Empty;
            var isCashless = _elzabCashRegisterSettings.PaymentTypeWithDueDateSetting.Values.Where(x => x.IsDefault).Any(x => x.Name?.ToLower() == chequeTask.CardPayments?.FirstOrDefault()?.Name?.ToLower());
            if (isCashless)
            {
                var date = DateTime.Now;
                var strDate = date.AddDays(Convert.ToInt32(_elzabCashRegisterSettings.InvoicePaymentDueDate.Value)).ToString("yyyy-MM-dd:HH:mm");
                result = $"{Resource.PayBy}: {strDate}";
            }
            return result;
        }

        /// <summary>
        /// Refunds are not fiscal documents here. A non-fiscal printout lists the returned items
        /// and sums. Non-refund tasks and tasks failing the cash check are rejected before printing
        /// starts.
        /// </summary>
        public CashRegisterResult Refund(ChequeTask chequeTask, IViewManager viewManager)
        {
            _log.StartMethod();
            if (!chequeTask.IsRefund)
            {
                throw new DeviceException(Resource.ErrorFunctionality);
            }

            if (!SalesValidator.IsEnoughCash(chequeTask))
            {
                throw new PaymentActionFailedException(Resource.NotEnoughCash, false);
            }

            OpenFiscalRefund(chequeTask, viewManager);
            PrintNonFiscalText(chequeTask);
            ClosedNonFiscalPrint();

            _log.FinishMethod();

            _nipManager.CleanNip(chequeTask.OrderId);

            return GetCashRegisterData();
        }

        private void ClosedNonFiscalPrint()
        {
            FiscalCommand(() =>
            {
                return ElzabDR.NonFiscalPrintoutEnd();
            });
        }

        private void OpenFiscalRefund(ChequeTask chequeTask, IViewManager viewManager)
        {
            FiscalCommand(() =>
            {
                return ElzabDR.NonFiscalPrintoutBegin(USE_STX_PROTOCOL);
            });
        }

        /// <summary>
        /// Prints a title line, one line per sale as "amount  * price = total", then the ResultSum
        /// and the same sum with a leading minus. A DeviceException is rethrown with the
        /// ErrorFunctionality text and the original as inner exception.
        /// </summary>
        private void PrintNonFiscalText(ChequeTask chequeTask)
        {
            _log.StartMethod();
            try
            {
                FiscalCommand(() => ElzabDR.addNonFiscalPrintoutLineSTX(Resource.RefundCheque ?? "", "", ZERO, ZERO, ZERO, ZERO));

                foreach (Data.Device.Tasks.ChequeSale sale in chequeTask.Sales)
                {
                    FiscalCommand(() => ElzabDR.addNonFiscalPrintoutLineSTX(sale.Name, string.Format("{0}  * {1} = {2}", sale.Amount, sale.Price, sale.Price * sale.Amount), ZERO, _defaultAmount, ZERO, ZERO));
                }

                FiscalCommand(() => ElzabDR.addNonFiscalPrintoutLineSTX(Resource.SUMAPLU ?? "", $"{chequeTask.ResultSum}", ZERO, ZERO, ZERO, ZERO));
                FiscalCommand(() => ElzabDR.addNonFiscalPrintoutLineSTX(Resource.Funds ?? "", $"-{chequeTask.ResultSum}", ZERO, ZERO, ZERO, ZERO));
            }
            catch (DeviceException ex)
            {
                _log.DebugError("PrintNonFiscalText :: Error : " + ex.Message);
                throw new DeviceException(Resource.ErrorFunctionality ?? "", ex);
            }

            _log.FinishMethod();
        }

        /// <summary>
        /// Asks the printer for the cash sum, the total income, the unique number and the current
        /// receipt number. The result is stamped with the local time. The first two reads go
        /// through FiscalCommand and can throw; the last two do not check their return codes.
        /// </summary>
        public CashRegisterResult GetCashRegisterData()
        {
            PluginHelpers.Debug(PluginContext.Log, $"{MethodBase.GetCurrentMethod().Name} :: started.");

            var cashSum = GetCashSum();
            var totalIncomeSum = GetTotalIncomeSum();
            var taxIdName = new StringBuilder();
            ElzabDR.pReadUniqueNumber(taxIdName);
            ElzabDR.ReceiptNumber(out Int32 checkNum);

            var res = new CashRegisterResult(cashSum, totalIncomeSum, null, taxIdName.ToString(),
                checkNum.ToString(), null, null, DateTime.Now.ToString());
            PluginHelpers.Debug(PluginContext.Log, JsonConvert.SerializeObject(res));
            PluginHelpers.Debug(PluginContext.Log, $"{MethodBase.GetCurrentMethod().Name} :: finished.");
            return res;
        }

        /// <summary>
        /// The invoice number is used when the office setting is on, otherwise the order number. An
        /// order number of 0 gives "0", which leaves DocumentNumber unset.
        /// </summary>
        public CashRegisterResult GetCashRegisterData(ChequeTask chequeTask)
        {
            var result = GetCashRegisterData();
            var docNumber = _elzabCashRegisterSettings.IsInvoiceOfficeSetting.Value ? chequeTask.EInvoiceNumber : chequeTask.OrderNumber.ToString();
            if (docNumber != "0")
            {
                result.DocumentNumber = docNumber;
            }
            return result;
        }

        /// <summary>
        /// The reply is extracted from the STX answer, commas are turned into dots and it is parsed
        /// invariantly. For example, "123,45" gives 123.45. A reply that does not parse gives 0.00.
        /// </summary>
        internal static Decimal GetCashSum()
        {

            var command = "LCR\u001DT3";
            var resultCommand = new StringBuilder(225);

            FiscalCommand(() =>
           {
               return ElzabDR.ElzabSTXCommand(command, resultCommand);
           });

            bool result = decimal.TryParse(PluginDefaultHelpers.GetResultSTXCommand(resultCommand).Replace(',', '.'), NumberStyles.Any, CultureInfo.InvariantCulture, out var cashTotal);
            if (!result) return 0.00M;

            return cashTotal;
        }

        /// <summary>
        /// This value is what the retry check in IsChequeOperationSuccessful compares before and
        /// after a sale.
        /// </summary>
        private static decimal GetTotalIncomeSum()
        {
            var total = new StringBuilder(225);

            FiscalCommand(() =>
            {
                return ElzabDR.pReadTotal(total);
            });

            return SalesHelper.StringToDecimal(Convert.ToString(total));
        }


        /// <summary>
        /// Fixed capabilities reported to the host. They do not depend on settings or device state.
        /// </summary>
        public CashRegisterDriverParameters GetCashRegisterDriverParameters()
        {
            return new CashRegisterDriverParameters()
            {
                CanPrintText = true,
                CanPrintBarcode = true,
                CanPrintLogo = true,
                CanPrintQRCode = true,
                CanUseFontSizes = false,
                Font0Width = 44,
                Font1Width = 42,
                Font2Width = 22,
                IsCancellationSupported = false,
                ZeroCashOnClose = false,
                IsBillTaskSupported = true,
                IsRegisterStatusSupported = false,
                SupportsPayInAfterSessionClose = false,
                PrintNonFiscalPrepayCheque = false,
                PrintDetailedChequeWithPrepay = true,
                IsCustomDuplicateCheckSupported = true,
                IsBuyChequeSupported = true
            };
        }

        /// <summary>
        /// Reports no error and a session status taken from _shiftOpenOldState converted to 0 or 1.
        /// The printer is not queried.
        /// </summary>
        public CashRegisterStatus GetCashRegisterStatus(GetCashRegisterStatusTask task)
        {
            PluginHelpers.Debug(PluginContext.Log, $"{MethodBase.GetCurrentMethod().Name} :: started.");

            CashRegisterStatus res = new CashRegisterStatus();
            res.ErrorCode = 0;
            res.SessionStatus = Convert.ToInt32(_shiftOpenOldState);
            res.StatusBarInfo = "status";

            PluginHelpers.Debug(PluginContext.Log, $"{MethodBase.GetCurrentMethod().Name} :: finished.");
            return res;
        }

        public DeviceInfo GetDeviceInfo()
        {
            PluginContext.Log.Info($"{MethodBase.GetCurrentMethod().Name}: {DeviceName} ({DeviceId})");

            return new DeviceInfo
            {
                State = _state,
                Comment = _state.ToString(),
                Settings = _elzabCashRegisterSettings.DeviceSettings
            };
        }

        /// <summary>
        /// The command names are the DirectIoCommands enum names, the same values DirectIo parses
        /// and switches on.
        /// </summary>
        public QueryInfoResult GetQueryInfo()
        {
            PluginContext.Log.InfoFormat("Device: '{0} ({1})'. Get query info.", DeviceName, DeviceId);
            return new QueryInfoResult
            {
                SupportedCommands = new List<SupportedCommand>
                {
                    new SupportedCommand(DirectIoCommands.PrintLastReceipt.ToString(), Resource.PrintDuplicateReceipt),
                    new SupportedCommand(DirectIoCommands.PrintDiagnosticInfo.ToString(),Resource.PrintDiagnosticInformation),
                    new SupportedCommand(DirectIoCommands.PrintReportByDate.ToString(),Resource.PrintReportByDate)
                },
                CapQueryElectronicJournalByLastSession = false
            };
        }


        /// <summary>
        /// Drawer state is not read from the device; the drawer is always reported closed.
        /// </summary>
        public Boolean IsDrawerOpened()
        {
            return false;
        }

        public void OpenDrawer(IUser cashier, IViewManager viewManager)
        {
            PluginHelpers.Debug(PluginContext.Log, $"{MethodBase.GetCurrentMethod().Name}:: started.");
            CheckStarted();
            FiscalCommand(() =>
            {
                return ElzabDR.OpenDrawer(Drawer_Number);
            });

            PluginContext.Log.InfoFormat($"{MethodBase.GetCurrentMethod().Name} :: {{0}} ({{1}}). Drawer is open.", DeviceName, DeviceId);
            PluginHelpers.Debug(PluginContext.Log, $"{MethodBase.GetCurrentMethod().Name} :: finished.");
        }

        #region check success

        /// <summary>
        /// Keeps a retried sale from printing twice. On the first attempt the operation's custom
        /// data is empty, so the current income total is stored and false is returned. On a retry
        /// the stored total is compared with the current one, and a match means the earlier attempt
        /// already printed.
        /// </summary>
        private bool IsChequeOperationSuccessful(ChequeTask chequeTask, IOperationDataContext operationDataContext)
        {
            var stateBefore = GetStateBefore(operationDataContext);
            var currentState = GetCurrentState();

            if (stateBefore != null)
            {
                if (IsChequeOperationSuccessful(chequeTask, stateBefore, currentState))
                {
                    PluginContext.Log.InfoFormat($"Checking success for operation {chequeTask.Id}, previous operation attempt successful.");
                    return true;
                }

                PluginContext.Log.InfoFormat($"Checking success for operation {chequeTask.Id}, previous operation attempt unsuccessful, continuing.");
            }
            else
            {
                PluginContext.Log.InfoFormat($"stateBefore == null, setting customData for operation {chequeTask.Id}");
                operationDataContext.SetCustomData(VerifierState.SerializeState(currentState));
            }

            return false;
        }

        /// <summary>
        /// The expected income change is cash plus all card sums, negated for refunds. For example,
        /// cash 20 and cards 30 expect +50, or -50 for a refund.
        /// </summary>
        private bool IsChequeOperationSuccessful(ChequeTask chequeTask, VerifierState stateBefore, VerifierState currentState)
        {
            var expectedCashSumDiff = chequeTask.CashPayment;
            var expectedTotalIncomeSumDiff = chequeTask.CashPayment + chequeTask.CardPayments.Sum(item => item.Sum);

            if (chequeTask.IsRefund)
            {
                expectedCashSumDiff = -expectedCashSumDiff;
                expectedTotalIncomeSumDiff = -expectedTotalIncomeSumDiff;
            }

            return IsChequeOperationSuccessful(stateBefore, currentState, expectedCashSumDiff, expectedTotalIncomeSumDiff);
        }

        /// <summary>
        /// Returns true when either total is missing, since then nothing can be compared, or when
        /// the difference equals the expectation. For example, a stored 1000 and current 1050 with
        /// an expected 50 gives true. The cash difference is not compared.
        /// </summary>
        private bool IsChequeOperationSuccessful(VerifierState stateBefore, VerifierState currentState, decimal expectedCashSumDiff, decimal expectedTotalIncomeSumDiff)
        {
            if (!currentState.TotalIncomeSum.HasValue || !stateBefore.TotalIncomeSum.HasValue || currentState.TotalIncomeSum - stateBefore.TotalIncomeSum.Value == expectedTotalIncomeSumDiff)
            {
                if (currentState.TotalIncomeSum.HasValue && stateBefore.TotalIncomeSum.HasValue)
                {
                    PluginContext.Log.InfoFormat($"Total income sum deviation: expected diff: {expectedTotalIncomeSumDiff}, but actual diff is: {currentState.TotalIncomeSum.Value - stateBefore.TotalIncomeSum.Value}");
                }

                return true;
            }

            return false;
        }


        private VerifierState GetCurrentState()
        {
            var totalIncomeSum = GetTotalIncomeSum();

            return new VerifierState
            {
                TotalIncomeSum = totalIncomeSum
            };
        }

        /// <summary>
        /// Empty or null custom data means no earlier attempt was recorded.
        /// </summary>
        private static VerifierState GetStateBefore(IOperationDataContext operationDataContext)
        {
            return string.IsNullOrEmpty(operationDataContext.GetCustomData())
                ? null
                : VerifierState.DeserializeState(operationDataContext.GetCustomData());
        }


        #endregion check success


        /// <summary>
        /// Opens a non-fiscal printout and sends each markup element's value as one line. It does
        /// not call CheckStarted before sending.
        /// </summary>
        public CashRegisterResult PrintText(PrintTextTask task, IUser cashier, IViewManager viewManager)
        {
            FiscalCommand(() =>
            {
                return ElzabDR.NonFiscalPrintoutBegin(USE_STX_PROTOCOL);
            });
            var lines = task.Document.Markup.Elements();
            foreach (var line in lines)
            {
                FiscalCommand(() => ElzabDR.addNonFiscalPrintoutLineSTX(line.Value, "", ZERO, _defaultAmount, ZERO, ZERO));
            }
            FiscalCommand(() =>
            {
                return ElzabDR.NonFiscalPrintoutEnd();
            });

            return GetCashRegisterData();
        }

        public void RemoveDevice()
        {
            PluginContext.Log.InfoFormat($@"{MethodBase.GetCurrentMethod().Name} :: Device: {{0}} ({{1}}) was removed.", DeviceName, DeviceId);
            Stop();
        }

        /// <summary>
        /// New settings take effect only through the restart. Stop closes the old connection and
        /// Start runs Init with the updated values. A failing Start throws out of Setup.
        /// </summary>
        public void Setup(DeviceSettings newSettings)
        {
            _log.StartMethod();
            _elzabCashRegisterSettings.Update(newSettings);

            Stop();
            Start();
            _log.FinishMethod();
        }

        /// <summary>
        /// The state is Configuring while connecting and becomes Working only after OpenDevice
        /// returns with a zero error code. Every failure path calls Stop and throws
        /// DeviceNotStartedException, so callers see one exception type. Parse errors in the port,
        /// baud rate or IP address end up in the general catch.
        /// </summary>
        public void Start()
        {
            PluginHelpers.Debug(PluginContext.Log, $"{MethodBase.GetCurrentMethod().Name} :: started.");

            _state = State.Configuring;

            try
            {
                Init();

                OpenDevice();

                if (_errorCode != 0)
                {
                    ElzabDR.pErrMessage(_errorCode, ElzabCashRegister._errorMessage);

                    PluginContext.Log.InfoFormat("{0} :: Device: {1} ({2}) wasn't started.",
                        MethodBase.GetCurrentMethod().Name, DeviceName, DeviceId);
                    PluginContext.Log.Error($"{MethodBase.GetCurrentMethod().Name} ::Connection failed.: Error code - {_errorMessage}");
                    _state = State.NotConfigured;
                    Stop();
                    throw new DeviceNotStartedException(Resource.ResourceManager.GetString("ConnectionFailedString", CultureInfo.CurrentCulture));
                }

                _state = State.Working;
                PluginContext.Log.Info($"{MethodBase.GetCurrentMethod().Name} :: Device: {DeviceName} ({DeviceId}) was started");
            }
            catch (DeviceException exc)
            {
                PluginContext.Log.Error($"{MethodBase.GetCurrentMethod().Name}: {DeviceName} ({DeviceId}) was stopped, because printer couldn't be open.");
                ElzabDR.pErrMessage(_errorCode, ElzabCashRegister._errorMessage);

                PluginContext.Log.InfoFormat($"{MethodBase.GetCurrentMethod().Name} :: Device: {DeviceName} ({DeviceId}) wasn't started.",
                    MethodBase.GetCurrentMethod().Name, DeviceName, DeviceId);
                PluginContext.Log.Error($"{MethodBase.GetCurrentMethod().Name} ::Connection failed.: Error code - {_errorMessage}");
                _state = State.ConnectionFailed;
                Stop();
                throw new DeviceNotStartedException(Resource.ResourceManager.GetString("ConnectionFailedString", CultureInfo.CurrentCulture) + ", error : " + exc.Message);
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error($"{MethodBase.GetCurrentMethod().Name}: {DeviceName} ({DeviceId}) internal error.");
                PluginContext.Log.Error($"{ex.Message ?? ""}");
                _state = State.ConnectionFailed;
                Stop();
                throw new DeviceNotStartedException(Resource.ResourceManager.GetString("ConnectionFailedString", CultureInfo.CurrentCulture) + ", error : " + ex.Message);
            }
        }

        /// <summary>
        /// Only the option flagged IsDefault is used for the baud rate and the connection type.
        /// Without a default connection option, _isCom is false and TCP/IP is used. A missing port
        /// value becomes 0.
        /// </summary>
        private void Init()
        {
            _baudRate = _elzabCashRegisterSettings.ElzabCashRegisteCOMBaudRate.Values?.Where(x => x.IsDefault).FirstOrDefault()?.Label;
            _isCom = _elzabCashRegisterSettings.DeviceConnectionChoiceSetting.Values?.Where(x => x.IsDefault).FirstOrDefault()?.Name == "COM";
            _comPort = _elzabCashRegisterSettings.ComPortSetting.Value.ToString();
            _ipAddress = _elzabCashRegisterSettings.ElzabCashIPAddress.Value;
            _ipPort = (int)(_elzabCashRegisterSettings.ElzabCashIPPort.Value ?? 0);
        }

        /// <summary>
        /// COM uses the port number and baud label parsed as integers, for example "9600". A null
        /// or non-numeric label throws before any device call. Either path stores the connection
        /// result in _errorCode, and a nonzero code stops the connection and throws.
        /// </summary>
        void OpenDevice()
        {
            PluginContext.Log.InfoFormat($"{MethodBase.GetCurrentMethod().Name} :: started");
            if (_isCom)
            {
                PluginContext.Log.Info($"{MethodBase.GetCurrentMethod().Name} :: Connecting by COM to " + _comPort + ", baud is " + _baudRate);
                int port = int.Parse(_comPort);
                int baudRate = int.Parse(_baudRate);
                int timeout = DEFAULT_TIMEOUT;

                FiscalCommand(() =>
                {
                    return ElzabDR.CommunicationInit(port, baudRate, timeout);
                });

            }
            else
            {
                PluginContext.Log.Info($"{MethodBase.GetCurrentMethod().Name} :: Connecting by TCP/IP to {_ipAddress}:{_ipPort}");
                // On TCP/IP the address (dotted, or one plain integer) is passed as one integer, its
                // first octet highest: 127.0.0.1 is 2130706433. An address that cannot be parsed
                // throws and the start fails.
                _errorCode = ElzabDR.CommunicationInit(IPAddress.NetworkToHostOrder(BitConverter.ToInt32(IPAddress.Parse(_ipAddress).GetAddressBytes(), 0)), _ipPort, DEFAULT_TIMEOUT);
            }

            if (_errorCode != 0)
            {
                ElzabDR.pErrMessage(_errorCode, _errorMessage);
                PluginContext.Log.Error($"{MethodBase.GetCurrentMethod().Name} ::Connection failed.: Error code - {_errorMessage}");
                Stop();
                throw new DeviceNotStartedException(Resource.ResourceManager.GetString("ConnectionFailedString", CultureInfo.CurrentCulture));
            }

            PluginContext.Log.InfoFormat($"{MethodBase.GetCurrentMethod().Name} :: Device: {{0}} ({{1}}) was opened", DeviceName, DeviceId);
            PluginContext.Log.Info($"{MethodBase.GetCurrentMethod().Name} :: finished.");
        }

        /// <summary>
        /// Closes the connection and returns the state to NotConfigured. Exceptions from the close
        /// are logged, the state becomes ConnectionFailed, and nothing is rethrown, so Dispose,
        /// RemoveDevice and Setup continue after a failed close.
        /// </summary>
        public void Stop()
        {
            PluginHelpers.Debug(PluginContext.Log, $"{MethodBase.GetCurrentMethod().Name} :: started.");

            try
            {
                ElzabDR.CommunicationEnd();
                PluginContext.Log.Info($"{MethodBase.GetCurrentMethod().Name} :: Device: {DeviceName} ({DeviceId}) was stopped");
                _state = State.NotConfigured;
            }
            catch (DeviceException exc)
            {
                PluginContext.Log.Error($"{MethodBase.GetCurrentMethod().Name}: {DeviceName} ({DeviceId}) was stopped, because printer couldn't be open.");
                // The message logged here is looked up from the last stored _errorCode, which may
                // belong to an earlier command.
                ElzabDR.pErrMessage(_errorCode, ElzabCashRegister._errorMessage);
                PluginContext.Log.Error($"{MethodBase.GetCurrentMethod().Name} :: Error code - {_errorMessage}");
                PluginContext.Log.Error($"{exc.Message ?? ""}");
                _state = State.ConnectionFailed;
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error($"{MethodBase.GetCurrentMethod().Name}: {DeviceName} ({DeviceId}) internal error.");
                ElzabDR.pErrMessage(_errorCode, ElzabCashRegister._errorMessage);
                PluginContext.Log.Error($"{MethodBase.GetCurrentMethod().Name} :: Error code - {_errorMessage}");
                PluginContext.Log.Error($"{ex.Message ?? ""}");
                _state = State.ConnectionFailed;
            }

            PluginHelpers.Debug(PluginContext.Log, $"{MethodBase.GetCurrentMethod().Name} :: finished.");
        }
    }
}
