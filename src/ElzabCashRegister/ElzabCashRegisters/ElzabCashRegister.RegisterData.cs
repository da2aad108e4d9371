/*
 * Reads figures from the register and tells the host what the driver supports. GetCashRegisterData
 * sends reads for the cash in the till, the income total, the unique number and the receipt
 * number, and packs them into a CashRegisterResult. PrintText and the cheque overload return that
 * result after their own commands. For retried cheques, the register's income total is kept in the
 * host's IOperationDataContext as a serialized VerifierState: the first attempt stores it and a
 * retry compares against it. The status, device info, query info and driver parameters are
 * answered from fields and fixed values without sending a device command.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Newtonsoft.Json;
using Brarovo.Front.Api.Data.Device;
using Brarovo.Front.Api.Data.Device.Results;
using Brarovo.Front.Api.Data.Device.Settings;
using Brarovo.Front.Api.Data.Device.Tasks;
using Brarovo.Front.Api.Data.Security;
using Brarovo.Front.Api.Devices;
using Brarovo.Front.Api.Exceptions;
using Brarovo.Front.Api.UI;
using Brarovo.Front.Api.ElzabCashRegister.Helpers;
using Brarovo.Front.Api.ElzabCashRegisterPlugin.Helpers;
using Brarovo.Front.Api.ElzabCashRegisterPlugin.Resourses;
using Brarovo.Front.Api.ElzabCashRegisterPlugin.lib;
using Enums = Brarovo.Front.Api.ElzabCashRegisterPlugin.Enums;

namespace Brarovo.Front.Api.ElzabCashRegister.ElzabCashRegisters
{
    using Brarovo.Front.Api.ElzabCashRegisterPlugin.Extensions;
    using Brarovo.Front.Api.ElzabCashRegisterPlugin.Models;

    internal sealed partial class ElzabCashRegister
    {
        /// <summary>
        /// Sends four reads in order: cash sum, income total, unique number and receipt number.
        /// PrintText and the cheque overload call it after their own commands.
        /// </summary>
        public CashRegisterResult GetCashRegisterData()
        {

            PluginHelpers.Debug(PluginContext.Log, MethodBase.GetCurrentMethod().Name + " :: started.");

            // Each of these reads sends a command to the device. A failure throws and cancels any
            // open receipt, so the result is built only after the document has been closed.
            var totalCashSum = GetCashSum();
            // The income total comes from pReadTotal as text and is converted by
            // SalesHelper.StringToDecimal.
            var totalIncomeSum = GetTotalIncomeSum();
            var uniqueNumber = new System.Text.StringBuilder();
            // The unique number is written into the builder, and the receipt number comes back
            // through the out parameter. Neither call goes through FiscalCommand.
            ElzabDR.pReadUniqueNumber(uniqueNumber);
            ElzabDR.ReceiptNumber(out int receiptNumber);
            // The time is the local machine's clock formatted in the current culture, not the time
            // kept by the register.
            CashRegisterResult result = new CashRegisterResult(totalCashSum, totalIncomeSum, null, uniqueNumber.ToString(), receiptNumber.ToString(), null, null, DateTime.Now.ToString(), null, null, null);

            PluginHelpers.Debug(PluginContext.Log, JsonConvert.SerializeObject(result));
            PluginHelpers.Debug(PluginContext.Log, MethodBase.GetCurrentMethod().Name + " :: finished.");
            return result;
        }

        internal static decimal GetCashSum()
        {
            var command = "LCR\x1dT3";
            System.Text.StringBuilder resultCommand = new System.Text.StringBuilder(225);
            FiscalCommand(() => ElzabDR.ElzabSTXCommand(command, resultCommand));//Total cash sum in the till
            // The decimal comma is changed to a dot before parsing with the invariant culture, so
            // "123,45" becomes 123.45. Unparseable text gives 0, not an error.
            if (!Decimal.TryParse((resultCommand.GetResultSTXCommand()).Replace(',', '.'), System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out decimal totalCashSum))
            {
                // NumberStyles.Any also accepts a dot as a group separator, but after the comma
                // swap a text such as "1,234.50" turns into "1.234.50", which fails to parse and
                // gives 0.
                return 0.00M;
            }
            return totalCashSum;
        }

        private static decimal GetTotalIncomeSum()
        {
            var total = new System.Text.StringBuilder(225);
            FiscalCommand(() => ElzabDR.pReadTotal(total));//Total sales

            return SalesHelper.StringToDecimal(total.ToString());
        }

        public CashRegisterResult GetCashRegisterData(ChequeTask chequeTask)
        {
            // All device reads finish before the document number is chosen, so a failing read
            // throws before the number is replaced.
            var result = GetCashRegisterData();
            // In office mode the number is the e-invoice number; otherwise it is the order number.
            // A value of "0" keeps the device's number, and a null e-invoice number replaces it
            // with null.
            string docNumber = _elzabCashRegisterSettings.IsInvoiceOfficeSetting.Value ? chequeTask.EInvoiceNumber : chequeTask.OrderNumber.ToString();
            if (docNumber != ZERO.ToString())
            {
                // For example, with office mode off and order number 1, DocumentNumber becomes "1"
                // in place of the device's receipt number.
                result.DocumentNumber = docNumber;
            }

            return result;
        }

        public CashRegisterDriverParameters GetCashRegisterDriverParameters()
        {
            // A new object is built from constants on every call, so the answer is the same for
            // every device and setting, and no command is sent.
            var driverParameters = new CashRegisterDriverParameters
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
                PrintDetailedChequeWithPrepay = true,          //AlwaysPrintsPrintableInformationForEveryDish
                IsCustomDuplicateCheckSupported = true,
                IsBuyChequeSupported = true
            };
            return driverParameters;
        }

        public CashRegisterStatus GetCashRegisterStatus(GetCashRegisterStatusTask task)
        {
            PluginHelpers.Debug(PluginContext.Log, MethodBase.GetCurrentMethod().Name + " :: started.");

            var status = new CashRegisterStatus();

            status.ErrorCode = 0;
            // Convert.ToInt32 turns the cached _shiftOpenOldState into a number (1 or 0 for a
            // bool). The device is not asked, and ErrorCode is always 0.
            status.SessionStatus = Convert.ToInt32(_shiftOpenOldState);
            status.StatusBarInfo = "status";

            PluginHelpers.Debug(PluginContext.Log, MethodBase.GetCurrentMethod().Name + " :: finished.");
            return status;
        }

        /// <summary>
        /// Returns cash register device information.
        /// </summary>
        /// <returns>
        /// Device information for cash register device.
        /// </returns>
        public DeviceInfo GetDeviceInfo()
        {
            PluginContext.Log.Info(string.Format(
                    $"{MethodBase.GetCurrentMethod().Name}: {DeviceName} ({DeviceId})")
                );

            // Reports the _state left by Start, Stop or Setup, with its name as the comment, and
            // the settings stored last.
            return new DeviceInfo
            {
                State = _state,
                Comment = _state.ToString(),
                Settings = _cashRegisterSettings
            };

        }

        public QueryInfoResult GetQueryInfo()
        {
            PluginContext.Log.InfoFormat("Device: '{0} ({1})'. Get query info.",
            DeviceName, _deviceId);

            // Commands are listed by their enum names together with resource captions. DirectIo is
            // expected to recognise the same names.
            return new QueryInfoResult
            {
                SupportedCommands = new List<SupportedCommand>
                {
                    new SupportedCommand(Enums.DirectIoCommands.PrintLastReceipt.ToString(), Resource.PrintDuplicateReceipt),
                    new SupportedCommand(Enums.DirectIoCommands.PrintDiagnosticInfo.ToString(), Resource.PrintDiagnosticInformation),
                    new SupportedCommand(Enums.DirectIoCommands.PrintReportByDate.ToString(), Resource.PrintReportByDate)
                },
                CapQueryElectronicJournalByLastSession = false,
            };
        }

        public bool IsDrawerOpened()
        {
            // Always false. The device is never asked about the drawer.
            return false;
        }

        public void OpenDrawer(IUser cashier, IViewManager viewManager)
        {
            PluginHelpers.Debug(PluginContext.Log, MethodBase.GetCurrentMethod().Name + ":: started.");
            CheckStarted();
            // The command is sent only after CheckStarted.
            FiscalCommand(() => ElzabDR.OpenDrawer(Drawer_Number));
            PluginContext.Log.InfoFormat(string.Format("{0} :: {1} ({2}). Drawer is open.", MethodBase.GetCurrentMethod().Name, 0, 1), DeviceName, _deviceId);
            PluginHelpers.Debug(PluginContext.Log, MethodBase.GetCurrentMethod().Name + " :: finished.");
        }

        /// <summary>
        /// Supports retried cheques. The first attempt stores the register's income total. A retry
        /// compares the current total with it and counts the earlier attempt as printed if the
        /// total grew by exactly the cheque amount.
        /// </summary>
        private bool IsChequeOperationSuccessful(ChequeTask chequeTask, IOperationDataContext operationDataContext)
        {
            // The stored state is read first. GetCurrentState then sends a pReadTotal command on
            // every call, including the first attempt.
            var stateBefore = GetStateBefore(operationDataContext);
            var currentState = GetCurrentState();

            if (stateBefore != null)
            {
                // A stored state exists only when an earlier attempt of this operation wrote it,
                // so this branch runs only on retries.
                if (IsChequeOperationSuccessful(chequeTask, stateBefore, currentState))
                {
                    PluginContext.Log.InfoFormat(string.Format("Checking success for operation {0}, previous operation attempt successful.", chequeTask.Id));
                    return true;
                }
                else
                {
                    PluginContext.Log.InfoFormat(string.Format("Checking success for operation {0}, previous operation attempt unsuccessful, continuing.", chequeTask.Id));
                }
            }
            else
            {
                PluginContext.Log.InfoFormat(string.Format("stateBefore == null, setting customData for operation {0}", chequeTask.Id));
                // First attempt: the current total is stored and false is returned, so the cheque
                // goes on to print. A later retry finds this stored value.
                operationDataContext.SetCustomData(VerifierState.SerializeState(currentState));
            }

            return false;
        }

        private bool IsChequeOperationSuccessful(ChequeTask chequeTask, VerifierState stateBefore, VerifierState currentState)
        {
            decimal expectedCashSumDiff = chequeTask.CashPayment;
            // Expected growth of the total is cash plus all card payments. For example, 20 in cash
            // and 30 by card should raise the total by 50, or lower it by 50 for a refund.
            decimal expectedTotalIncomeSumDiff = chequeTask.CashPayment + chequeTask.CardPayments.Sum(item => item.Sum);

            if (chequeTask.IsRefund)
            {
                expectedCashSumDiff = -expectedCashSumDiff;
                expectedTotalIncomeSumDiff = -expectedTotalIncomeSumDiff;
            }

            return IsChequeOperationSuccessful(stateBefore, currentState, expectedCashSumDiff, expectedTotalIncomeSumDiff);
        }

        private bool IsChequeOperationSuccessful(VerifierState stateBefore, VerifierState currentState, decimal expectedCashSumDiff, decimal expectedTotalIncomeSumDiff)
        {
            // If either income total is missing, the previous attempt counts as successful.
            var hasTotalIncomeSums = currentState.TotalIncomeSum != null && stateBefore.TotalIncomeSum != null;

            // The deviation log line below runs only when the totals match, so it records matching
            // values and not a deviation.
            if (!hasTotalIncomeSums || currentState.TotalIncomeSum - stateBefore.TotalIncomeSum.Value == expectedTotalIncomeSumDiff)
            {
                if (currentState.TotalIncomeSum != null && stateBefore.TotalIncomeSum != null)
                {
                    PluginContext.Log.InfoFormat(string.Format("Total income sum deviation: expected diff: {0}, but actual diff is: {1}", expectedTotalIncomeSumDiff, currentState.TotalIncomeSum.Value - stateBefore.TotalIncomeSum.Value));
                }

                // For example, with a stored total of 1000.00, a current total of 1029.00 and an
                // expected difference of 29.00, the difference matches and the earlier attempt
                // counts as printed. A current total of 1000.00 returns false, and the cheque is
                // printed again.
                return true;
            }

            return false;
        }

        private VerifierState GetCurrentState()
        {
            // This is a live device read. If pReadTotal fails inside FiscalCommand, the retry
            // check fails with it.
            decimal totalIncomeSum = GetTotalIncomeSum();
            // Only the income total is recorded, even though VerifierState is compared as a whole
            // object elsewhere.
            var state = new VerifierState
            {
                TotalIncomeSum = totalIncomeSum
            };

            return state;
        }

        private static VerifierState GetStateBefore(IOperationDataContext operationDataContext)
        {
            // Null or empty custom data means no earlier attempt stored anything.
            if (string.IsNullOrEmpty(operationDataContext.GetCustomData()))
                return null;

            return VerifierState.DeserializeState(operationDataContext.GetCustomData());
        }

        public CashRegisterResult PrintText(PrintTextTask task, IUser cashier, IViewManager viewManager)
        {
            // Every printout is bracketed by NonFiscalPrintoutBegin and NonFiscalPrintoutEnd, and
            // the end call is made even when the markup has no elements.
            FiscalCommand(() => ElzabDR.NonFiscalPrintoutBegin(USE_STX_PROTOCOL));
            // Only the direct children of Markup become lines. XElement.Value joins all nested
            // text, so <line>a<b>c</b></line> prints as "ac".
            foreach (XElement line in task.Document.Markup.Elements())
            {
                ElzabDR.addNonFiscalPrintoutLineSTX(line.Value, TextLeft, NO_NECESSARY, DISCOUNT_PRINT, SUCCESSFUL_RESULT, DISCOUNT_PERCENTAGE);
            }

            FiscalCommand(() => ElzabDR.NonFiscalPrintoutEnd());
            // After printing, the result still sends the four reads of GetCashRegisterData.
            return GetCashRegisterData();
        }

        public void RemoveDevice()
        {
            PluginContext.Log.InfoFormat(string.Format("{0} :: Device: {1} ({2}) was removed.", MethodBase.GetCurrentMethod().Name, 0, 1), DeviceName, _deviceId);
            // Removing the device only ends communication through Stop; the fields and stored
            // settings stay as they were.
            Stop();
        }
    }
}
