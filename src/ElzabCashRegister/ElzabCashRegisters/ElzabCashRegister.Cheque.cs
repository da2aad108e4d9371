/*
 * DoCheque sends one cheque task to one of several printing paths: an operation already done, a
 * container return (negative total), a refund, a fast-replacement cash move, a fiscal invoice or a
 * plain fiscal receipt. Before the invoice and receipt paths it can reject a second NIP source. It
 * also attaches a "Report" data item to the order whenever a NIP is known. The private methods
 * below are the steps the receipt and invoice paths call in a fixed order: sale lines, payments,
 * text lines, one subtotal adjustment and the closing command. Most device calls go through
 * FiscalCommand, which turns a non-zero return code into a PaymentActionFailedException.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Brarovo.Front.Api.Data.Device.Settings;
using Brarovo.Front.Api.Data.Device.Tasks;
using Brarovo.Front.Api.Data.Print;
using Brarovo.Front.Api.Exceptions;
using Brarovo.Front.Api.Data.Device.Results;
using Brarovo.Front.Api.Data.Device;
using Brarovo.Front.Api.Data.Orders;
using Brarovo.Front.Api.Data.Security;
using Brarovo.Front.Api.Extensions;
using Brarovo.Front.Api.Devices;
using Brarovo.Front.Api.UI;
using Brarovo.Front.Api.Data.Common;
using Brarovo.Front.Api.Data.Assortment;
using Brarovo.Front.Api.ElzabCashRegisterPlugin.lib;

namespace Brarovo.Front.Api.ElzabCashRegister.ElzabCashRegisters
{
    using Brarovo.Front.Api.ElzabCashRegisterPlugin.Extensions;
    using Brarovo.Front.Api.ElzabCashRegister.Helpers;
    using Brarovo.Front.Api.ElzabCashRegisterPlugin.Helpers;
    using Brarovo.Front.Api.ElzabCashRegisterPlugin.Models;
    using Brarovo.Front.Api.ElzabCashRegisterPlugin.Resourses;
    using Enums = Brarovo.Front.Api.ElzabCashRegisterPlugin.Enums;
    using ElzabCashRegisterTypes = Brarovo.Front.Api.ElzabCashRegisterPlugin.ElzabCashRegisterTypes;
    
    internal sealed partial class ElzabCashRegister
    {
        /// <summary>
        /// Prints check.
        /// </summary>
        /// <param name="chequeTask">
        /// Task containing information about cheque.
        /// </param>
        /// <param name="viewManager">
        /// Service for showing forms on client screen.
        /// </param>
        public CashRegisterResult DoCheque(ChequeTask chequeTask, IViewManager viewManager, IOperationDataContext context, IOperationService operationService)
        {
            PluginLog.StartMethod(_log);

            // Throws DeviceNotStartedException unless the state is Started, before the task is
            // looked at, so a stopped device prints nothing.
            CheckStarted();

            PluginHelpers.Debug(PluginContext.Log, chequeTask);

            // When IsChequeOperationSuccessful reports true for this task and context, nothing is
            // printed and only the register data is returned.
            if (IsChequeOperationSuccessful(chequeTask, context))
            {
                return GetCashRegisterData();
            }

            // The container check comes before the refund check, so a refund with a negative
            // ResultSum still goes to DoContainer, which then rejects it.
            if (IsContainer(chequeTask))
            {

                return DoContainer(chequeTask, viewManager);
            }

            // A refund paid by fast replacement skips this branch and is handled by Replacement
            // below.
            if (SalesHelper.IsRefund(chequeTask) && !chequeTask.IsPaymentTypeFastReplacement)
            {
                return Refund(chequeTask, viewManager);
            }

            // Fast replacement covers both sale and refund tasks; only a cash movement is printed,
            // with no sale lines.
            if (chequeTask.IsPaymentTypeFastReplacement)
            {
                return Replacement(chequeTask);
            }

            // The NIP check runs only when sending NIP documents is disabled, and it runs before
            // any device command.
            if (SalesHelper.IsNipDocumentSendingDisabled())
            {
                EnsureSingleNipSource(chequeTask.EInvoiceType);
            }
            // The Report data is written to the order before printing starts, so it stays on the
            // order even if a later device command throws.
            ProcessSaveOLAP(chequeTask, operationService);
            if (SalesHelper.IsInvoice(chequeTask))
            {
                return DoFiscalInvoice(chequeTask, viewManager, context);
            }

            return DoFiscalCheque(chequeTask, viewManager, context, operationService);
        }

        /// <summary>
        /// Builds a Report item from the NIP and the document label and attaches it to the order.
        /// When GetNipInvoice finds no NIP, nothing is attached.
        /// </summary>
        private void ProcessSaveOLAP(ChequeTask chequeTask, IOperationService operationService)
        {
            PluginLog.StartMethod(_log);
            string nip = GetNipInvoice(chequeTask);

            if (string.IsNullOrEmpty(nip))
            {
                PluginLog.FinishMethod(_log, "nip is empty.");
                return;
            }

            IOrder order = operationService.TryGetOrderById(chequeTask.OrderId);
            string typeDocument = GetTypeDocument(chequeTask);
            var report = new ExternalDataItem(OLAP.Create(nip, typeDocument).ToString(), true);
            PluginLog.DebugInfo(_log, $"AddOrderExternalData(Report, {report}, order, credentials");
            operationService.AddOrderExternalData("Report", report, order, operationService.GetDefaultCredentials());
            PluginLog.FinishMethod(_log);
        }

        /// <summary>
        /// Only EInvoiceType.Invoice maps to the invoice label. Every other type, Fiscal included,
        /// gets the receipt-with-NIP label.
        /// </summary>
        private string GetTypeDocument(ChequeTask chequeTask)
        {
            PluginLog.StartMethod(_log, $"chequeTask.EInvoiceType is {chequeTask.EInvoiceType}");
            if (chequeTask.EInvoiceType == EInvoiceType.Invoice)
            {

                PluginLog.FinishMethod(_log);
                return Resource.Invoice;
            }

            PluginLog.FinishMethod(_log);
            return Resource.ReceiptWithNIP;
        }

        /// <summary>
        /// Rejects the cheque when its type is Fiscal or Invoice and _nipManager already holds a
        /// NIP, so only one NIP source is used. Other types pass even when a NIP is held.
        /// </summary>
        private void EnsureSingleNipSource(EInvoiceType eInvoiceType)
        {
            PluginLog.StartMethod(_log, $"eInvoiceType is {eInvoiceType}");

            if ((eInvoiceType == EInvoiceType.Fiscal || eInvoiceType == EInvoiceType.Invoice)
                && _nipManager.HaveNip())
            {
                PluginLog.DebugError(_log, "Ensure single NIP source.");
                throw new PaymentActionFailedException(Resource.SelectOneNIP, false);
            }

            PluginLog.FinishMethod(_log);
        }

        /// <summary>
        /// With at least one cash payment, the whole ResultSum (not just the cash part) is paid in
        /// for a sale or paid out for a refund through PayInOut. PayInOut prints a receipt with a
        /// single package item. Without cash payments nothing is printed.
        /// </summary>
        private CashRegisterResult Replacement(ChequeTask chequeTask)
        {
            PluginLog.StartMethod(_log);

            if (!chequeTask.IsRefund)
            {
                if (chequeTask.CashPayments.Count > 0)
                {
                    PayInOut(sum: chequeTask.ResultSum, isPayIn: true);
                }

            }
            else
            {
                if (chequeTask.CashPayments.Count > 0)
                {
                    PayInOut(sum: chequeTask.ResultSum, isPayIn: false);
                }
            }

            PluginLog.FinishMethod(_log);
            return GetCashRegisterData();
        }

        /// <summary>
        /// Registers one receipt line per sale. Sales that fail ValidateSaleSum are skipped without
        /// an error. Products tagged as containers are sent as package "sell" items instead of
        /// normal lines.
        /// </summary>
        private void ProceedSales(ChequeTask chequeTask)
        {
            PluginLog.StartMethod(_log);

            foreach (var sale in chequeTask.Sales)
            {
                if (!SalesValidator.ValidateSaleSum(sale))
                {
                    continue;
                }
                if (IsContainerSale(sale.ProductId))
                {
                    ProcessContainer(sale, Enums.ContainerPackaging.Sell);
                    continue;
                }

                // Falls back to "pcs" when the product is not found or has no measuring unit.
                var measureUnit = PluginContext.Operations.TryGetProductById(sale.ProductId)?.MeasuringUnit?.Name ?? DEFAULT_MEASURE_UNIT;
                var price = sale.Price.ToInt();
                var tax = sale.TaxId.GetTax();

                PluginLog.DebugInfo(_log, $"ElzabDR.pReceiptItemEx({SELL}, {sale.Name}, {tax},{NO_DISCOUNT_PRINT}, {sale.Amount.ToInt()},{QUANTITY_DIGITS} , {measureUnit}, {price})");
                // (OperationKind:, ProductName, VATtype:, PrintingMode,
                //Quantity: нужно умножать на тысячу, NumberOfQuantityDigits,
                //NameOfUnit, Price: тоже умножать на 100)

                FiscalCommand(() => ElzabDR.pReceiptItemEx(SELL, sale.Name, tax, NO_DISCOUNT_PRINT, sale.Amount.AmountToInt(), QUANTITY_DIGITS, measureUnit, price));
            }

            PluginLog.FinishMethod(_log);
        }

        private void ProcessPayments(ChequeTask chequeTask, IViewManager viewManager)
        {
            PluginLog.StartMethod(_log);

            chequeTask.CashPayments.ForEach(x =>
            {
                PluginLog.DebugInfo(_log, $"ElzabDR.pFillPayment({SELL}, gotówka, {x.Sum.ToInt()},{WITHOUT_SURRENDER})");
                FiscalCommand(() => ElzabDR.pFillPayment(num: Drawer_Number, name: "gotówka", price: x.Sum.ToInt(), reserved: WITHOUT_SURRENDER)); // "gotówka" payment cash
                ElzabDR.pFillLines(line: SMD_CASH, text: $"{x.Sum}", reserved: out int _);
            });

            chequeTask.CardPayments.ForEach(x =>
            {
                PluginLog.DebugInfo(_log, $"ElzabDR.FillPaymentSTX({PAYMENT_METHOD}, {ElzabCashRegisterTypes.PaymentMode.Carta}, {x.Sum.ToInt()},{NO_DISCOUNT_PRINT}, {PAYMENT_METHOD})");
                FiscalCommand(() => ElzabDR.FillPaymentSTX(PAYMENT_METHOD, "Carta", x.Sum.ToInt(), NO_DISCOUNT_PRINT, PAYMENT_METHOD)); // "Carta" PAYMENT CARD pay Type
                ElzabDR.pFillLines(line: SMD_CART, text: $"{x.Sum}", reserved: out int _);
            });

            PluginLog.FinishMethod(_log);
        }

        /// <summary>
        /// Applies at most one percentage adjustment to the whole receipt. Prepayment receipts skip
        /// it. A discount is checked before an increase, so a task with both gets only the
        /// discount. Order prepayments are also sent as a discount. With none of these, no command
        /// is sent.
        /// </summary>
        private void SubTotal(ChequeTask chequeTask)
        {
            PluginLog.StartMethod(_log);

            if (PluginPrepaymentHelpers.IsTherePrepayment(chequeTask))
            {
                PluginLog.DebugInfo(_log, $"SubTotal() - skip prepayment : number: {chequeTask.OrderNumber}");
                return;
            }

            int IncreaseOrDiscountPercentage = DISCOUNT_PERCENTAGE;
            Enums.AdjustmentType subTotalType = Enums.AdjustmentType.Discount;

            if (SalesValidator.HasDiscount(chequeTask))
            {
                subTotalType = Enums.AdjustmentType.Discount;
                IncreaseOrDiscountPercentage = SalesHelper.GetPercentage(chequeTask, subTotalType);
            }
            else if (SalesValidator.HasIncrease(chequeTask))
            {
                subTotalType = Enums.AdjustmentType.Increase;
                IncreaseOrDiscountPercentage = SalesHelper.GetPercentage(chequeTask, subTotalType);
            }
            else if (PluginPrepaymentHelpers.IsOrderPrepayments(chequeTask))
            {
                subTotalType = Enums.AdjustmentType.Discount;
                IncreaseOrDiscountPercentage = SalesHelper.GetPercentage(chequeTask, subTotalType);
            }
            else
            {
                PluginLog.DebugInfo(_log, $"SubTotal() - skip order number: {chequeTask.OrderNumber}");
                return;
            }

            // The enum value, cast to int, tells the device whether to apply a discount or a
            // surcharge.
            FiscalCommand(() => ElzabDR.PercentDiscountOrSurcharge((int)subTotalType, IncreaseOrDiscountPercentage));

            PluginLog.FinishMethod(_log);
        }

        /// <summary>
        /// Closes whichever receipt or invoice is open with ReceiptEnd(0). The orderId argument is
        /// not used here.
        /// </summary>
        private void EndFiscalOperation(Guid orderId)
        {
            PluginLog.StartMethod(_log);

            FiscalCommand(() => ElzabDR.ReceiptEnd(SUCCESSFUL_RESULT));

            PluginLog.FinishMethod(_log);
        }

        private void AddTextInCheque(List<string> strings)
        {
            strings.ForEach(text =>
            {
                FiscalCommand(() => ElzabDR.pFillLines(line: 2, text, out int _));
            });
        }
    }
}
