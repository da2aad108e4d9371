/*
 * Prints a fiscal invoice. First it requires a customer, and also an invoice number when the
 * office setting is on. When invoice mode is off, it falls back to Replacement, which moves cash
 * only. Otherwise it opens the invoice with a header built from the task and settings, then runs
 * the same sale, payment, text, subtotal and close steps as a receipt. A payment-due line is added
 * to the text.
 */
using Brarovo.Front.Api.Data.Device;
using Brarovo.Front.Api.Data.Device.Results;
using Brarovo.Front.Api.Data.Device.Settings;
using Brarovo.Front.Api.Data.Device.Tasks;
using Brarovo.Front.Api.Exceptions;
using Brarovo.Front.Api.Extensions;
using Brarovo.Front.Api.Devices;
using Brarovo.Front.Api.UI;
using System.Linq;
using System.Reflection;
using System;
using Newtonsoft.Json;
using Brarovo.Front.Api.ElzabCashRegisterPlugin.lib;

namespace Brarovo.Front.Api.ElzabCashRegister.ElzabCashRegisters
{
    using Brarovo.Front.Api.ElzabCashRegisterPlugin.Extensions;
    using Brarovo.Front.Api.ElzabCashRegister.Helpers;
    using Brarovo.Front.Api.ElzabCashRegisterPlugin.Helpers;
    using Brarovo.Front.Api.ElzabCashRegisterPlugin.Resourses;

    internal sealed partial class ElzabCashRegister
    {
        public CashRegisterResult DoFiscalInvoice(ChequeTask chequeTask, IViewManager viewManager, IOperationDataContext operationDataContext)
        {
            PluginLog.StartMethod(_log, new string('=', 30));

            // A task without valid customer details throws before anything is printed.
            if (!SalesValidator.ValidateCustomer(chequeTask.CustomerDetailsInfo))
            {
                PluginLog.DebugWarn(_log, "This Customer had emptied");
                throw new PaymentActionFailedException(Resource.UnknownInformationAboutClient, isResultValid: false);
            }

            // When the invoice-office setting is on, the task must carry an EInvoiceNumber.
            if (chequeTask.EInvoiceNumber == null && _elzabCashRegisterSettings.IsInvoiceOfficeSetting.Value)
            {
                throw new PaymentActionFailedException(Resource.InvoiceNumberIsNotSpecified, isResultValid: false);
            }

            // A missing setting counts as enabled. Only an explicit false skips the invoice, and
            // then Replacement prints a cash movement only if there are cash payments.
            if (!(_elzabCashRegisterSettings.InvoiceModeEnabled?.Value ?? true))
            {
                Replacement(chequeTask);
                _nipManager.CleanNip();
                PluginLog.FinishMethod(_log, "InvoiceModeEnabled false");
                return GetCashRegisterData(chequeTask);
            }

            OpenFiscalInvoice(chequeTask);
            ProceedSales(chequeTask);
            ProcessPayments(chequeTask, viewManager);
            var header = PluginPrepaymentHelpers.GetPrintCashierAndPrePayments(chequeTask);
            var date = SetInvoicePaymentDueDate(chequeTask);
            header.Add(date);
            AddTextInCheque(header);
            SubTotal(chequeTask);
            EndFiscalOperation(chequeTask.OrderId);

            PluginLog.FinishMethod(_log);
            _nipManager.CleanNip();
            return GetCashRegisterData(chequeTask);
        }


        private void OpenFiscalInvoice(ChequeTask chequeTask)
        {
            PluginHelpers.Debug(PluginContext.Log, MethodBase.GetCurrentMethod().Name + " :: started");

            // The cashier name is printed unless the PrintCashierName setting is explicitly false.
            var invoice = PluginInvoiceHelpers.GetInvoiceHeader(chequeTask, _elzabCashRegisterSettings.IsInvoiceOfficeSetting.Value, _elzabCashRegisterSettings?.PrintCashierName?.Value ?? true);

            FiscalCommand(() => ElzabDR.pInvoiceBeginEx(invoice.InvoiceNumber, invoice.Description, invoice.Copies, invoice.Signature, invoice.Issuer1,
                                                        null, null, null, null, null, invoice.IssuerAuthorizedPerson,
                                                        invoice.Recipient1, invoice.Recipient2, invoice.Recipient3, invoice.Recipient4, invoice.Recipient5,
                                                        invoice.Recipient6, invoice.RecipientAuthorizedPerson,
                                                        invoice.PaymentDeadline, invoice.PaymentForm));
            PluginHelpers.Debug(PluginContext.Log, MethodBase.GetCurrentMethod().Name + " :: finished");
        }

        /// <summary>
        /// Adds a "pay by" line only when the first card payment's name matches, ignoring case, a
        /// default entry in the payment-type setting. With no card payments the compared name is
        /// null, so only a default entry with a null name would match. With a setting of 14, the
        /// text shows the current time plus 14 days in yyyy-MM-dd:HH:mm form.
        /// </summary>
        private string SetInvoicePaymentDueDate(ChequeTask chequeTask)
        {
            var stringDate = string.Empty;
            if (_elzabCashRegisterSettings.PaymentTypeWithDueDateSetting.Values
                .Where(x => x.IsDefault)
                .Any(x => x.Name?.ToLower() == chequeTask.CardPayments?.FirstOrDefault()?.Name?.ToLower()))
            {
                var currentDate = DateTime.Now;
                var settingFormat = currentDate.AddDays(Convert.ToInt32(_elzabCashRegisterSettings.InvoicePaymentDueDate.Value)).ToString("yyyy-MM-dd:HH:mm");
                stringDate = $"{Resource.PayBy}: {settingFormat}";
            }
            return stringDate;
        }
    }
}
