/*
 * Prints a plain fiscal receipt and finds the buyer NIP used on receipts and invoices.
 * DoFiscalCheque runs a fixed sequence: open, sale lines, payments, cashier and prepayment text,
 * purchaser NIP, subtotal, close. It then clears the NIP held by the manager. NIP lookup prefers
 * the manager's NIP, which is used only when SendNipDocumentToKsef is on, over the customer's
 * code.
 */
using Brarovo.Front.Api.Data.Common;
using Brarovo.Front.Api.Data.Device;
using Brarovo.Front.Api.Data.Device.Results;
using Brarovo.Front.Api.Data.Device.Settings;
using Brarovo.Front.Api.Data.Device.Tasks;
using Brarovo.Front.Api.Exceptions;
using Brarovo.Front.Api.Extensions;
using Brarovo.Front.Api.Devices;
using Brarovo.Front.Api.UI;
using Newtonsoft.Json;
using Brarovo.Front.Api.ElzabCashRegisterPlugin.lib;

namespace Brarovo.Front.Api.ElzabCashRegister.ElzabCashRegisters
{
    using Brarovo.Front.Api.ElzabCashRegisterPlugin.Extensions;
    using Brarovo.Front.Api.ElzabCashRegisterPlugin.Helpers;
    using Brarovo.Front.Api.ElzabCashRegisterPlugin.Resourses;

    internal sealed partial class ElzabCashRegister
    {
        public CashRegisterResult DoFiscalCheque(ChequeTask chequeTask, IViewManager viewManager, IOperationDataContext operationDataContext, IOperationService operationService)
        {
            
            PluginLog.StartMethod(_log, new string('=', 30));
            OpenFiscalReceipt();
            ProceedSales(chequeTask);
            ProcessPayments(chequeTask, viewManager);
            var header = PluginPrepaymentHelpers.GetPrintCashierAndPrePayments(chequeTask);
            AddTextInCheque(header);
            // The purchaser NIP is sent after the text lines and before the subtotal and closing
            // command.
            ProcessVATForCustomer(chequeTask, operationService);
            SubTotal(chequeTask);
            EndFiscalOperation(chequeTask.OrderId);
            PluginLog.FinishMethod(_log);
            // The NIP is cleared only after a successful close. If any step throws, it stays held
            // in the manager.
            _nipManager.CleanNip();
            return GetCashRegisterData();
        }

        /// <summary>
        /// When a NIP is found, it is printed as the purchaser NIP and then stored on the order as
        /// "NIP" external data. The order and credentials come from PluginContext.Operations, but
        /// the data is written through operationService.
        /// </summary>
        private void ProcessVATForCustomer(ChequeTask chequeTask, IOperationService operationService)
        {
            PluginLog.StartMethod(_log);
            string nip = GetNip(chequeTask);

            if (string.IsNullOrEmpty(nip))
            {
                PluginLog.FinishMethod(_log, "nip is empty.");
                return;
            }

            PluginLog.DebugInfo(_log, "ElzabDR.pReceiptPurchaserNIP(" + nip + ")");
            FiscalCommand(() => ElzabDR.pReceiptPurchaserNIP(nip));
            operationService.AddOrderExternalData("NIP", new ExternalDataItem(nip, false), PluginContext.Operations.TryGetOrderById(chequeTask.OrderId), PluginContext.Operations.GetDefaultCredentials());
            PluginLog.FinishMethod(_log);
        }

        /// <summary>
        /// Uses the manager's NIP first. Otherwise it uses the customer Code, but only for
        /// Fiscal-type tasks. If neither applies, it returns an empty string.
        /// </summary>
        private string GetNip(ChequeTask chequeTask)
        {
            PluginLog.StartMethod(_log);
            string nip = GetNipFromButton();

            if (!string.IsNullOrEmpty(nip))
            {
                PluginLog.FinishMethod(_log, "nip is " + nip);
                return nip;
            }

            if (chequeTask.EInvoiceType == EInvoiceType.Fiscal && chequeTask.CustomerDetailsInfo != null && !string.IsNullOrEmpty(chequeTask.CustomerDetailsInfo.Code))
            {
                nip = chequeTask.CustomerDetailsInfo.Code;
            }

            PluginLog.FinishMethod(_log, "nip is " + nip);
            return nip;
        }

        private void OpenFiscalReceipt()
        {
            PluginLog.StartMethod(_log);
            FiscalCommand(() => ElzabDR.ReceiptBegin());
            PluginLog.FinishMethod(_log);
        }

        /// <summary>
        /// With SendNipDocumentToKsef off, this always returns an empty string, even when the
        /// manager holds a NIP.
        /// </summary>
        private string GetNipFromButton()
        {
            string nip = string.Empty;
            if (_elzabCashRegisterSettings.SendNipDocumentToKsef.Value)
            {
                if (_nipManager.HaveNip())
                {
                    nip = _nipManager.GetNip();
                }
                PluginLog.FinishMethod(_log, "nip is " + nip);
                return nip;
            }
            return nip;
        }

        /// <summary>
        /// Unlike GetNip, this accepts the customer Code for any invoice type, not only Fiscal.
        /// </summary>
        private string GetNipInvoice(ChequeTask chequeTask)
        {
            PluginLog.StartMethod(_log);

            string nip = GetNipFromButton();

            if (!string.IsNullOrEmpty(nip))
            {
                PluginLog.FinishMethod(_log, "nip is " + nip);
                return nip;
            }

            if (chequeTask.CustomerDetailsInfo != null && !string.IsNullOrEmpty(chequeTask.CustomerDetailsInfo.Code))
            {
                nip = chequeTask.CustomerDetailsInfo.Code;
                PluginLog.FinishMethod(_log, "nip is " + nip);
                return nip;
            }

            PluginLog.FinishMethod(_log, "nip Empty");
            return string.Empty;
        }
    }
}
