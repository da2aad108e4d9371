/*
 * Holds calculation helpers for cheque tasks. They build the customer address line, convert
 * amounts sent as hundredths, make the invoice decision, and compute the percentage that turns a
 * cheque's sales total into its final sum.
 */
using Brarovo.Front.Api.Data.Device.Tasks;
using Brarovo.Front.Api.Data.Payments;
using System.Linq;
using Brarovo.Front.Api.ElzabCashRegisterPlugin.Enums;
using Brarovo.Front.Api.ElzabCashRegisterPlugin.Extensions;
using System;

namespace Brarovo.Front.Api.ElzabCashRegisterPlugin.Helpers
{
    static class SalesHelper
    {
        private static ILog _log = PluginContext.Log;
        internal static string GetCustomerAddress(OrganizationDetailsInfo customerDetails)
        {
            // Parts are taken in the order index, country, city, street, house, and empty ones are
            // skipped. Every part after the index gets a ", " prefix. With an empty index the text
            // therefore begins with ", ": country X and city Y alone give ", X, Y".
            return (string.Empty 
                + (string.IsNullOrEmpty(customerDetails.FullAddressIndex) ? "" : customerDetails.FullAddressIndex)
                + (string.IsNullOrEmpty(customerDetails.FullAddressCountry) ? "" : ", " + customerDetails.FullAddressCountry)
                + (string.IsNullOrEmpty(customerDetails.FullAddressCity) ? "" : ", " + customerDetails.FullAddressCity)
                + (string.IsNullOrEmpty(customerDetails.FullAddressStreet) ? "" : ", " + customerDetails.FullAddressStreet)
                + (string.IsNullOrEmpty(customerDetails.FullAddressHouse) ? "" : ", " + customerDetails.FullAddressHouse))
                .SubStrMaxLength();
        }

        internal static decimal StringToDecimal(string cashSum)
        {
            // The string holds hundredths, so "1250" gives 12.50. Null, empty or unparsable text
            // gives 0, and parsing follows the current culture.
            if (!string.IsNullOrEmpty(cashSum))
            {
                decimal result;
                if (decimal.TryParse(cashSum, out result))
                    return result / 100;
                return 0.00M;
            }
            return 0;
        }

        internal static bool IsInvoice(ChequeTask chequeTask, bool sendNipDocumentToKsef)
        {
            // && binds tighter than ||, so a Send-type document counts as an invoice only when
            // sending is switched off.
            return chequeTask.EInvoiceType == EInvoiceType.Print 
                || IsNipDocumentSendingDisabled(sendNipDocumentToKsef) && chequeTask.EInvoiceType == EInvoiceType.Send;
        }

        internal static bool IsRefund(ChequeTask chequeTask)
        {
            return chequeTask.IsRefund;
        }

        internal static int GetPercentage(this ChequeTask chequeTask, AdjustmentType subTotalType)
        {
            // Lines whose Price or Amount is null add 0 to the sales total.
            var price = chequeTask.Sales.Sum(x => x.Price * x.Amount ?? 0);


            var resultSum = chequeTask.ResultSum;

            var prepaymentSum = chequeTask.PrepaymentSum;
            // For a discount, the ratio is how far the net sum (ResultSum minus PrepaymentSum)
            // falls below the sales total; otherwise it is how far the net sum rises above it. For
            // example, a total of 200 and a result of 180 with no prepayment gives a discount
            // ratio of 0.1, then 10 percent. A zero sales total gives no valid ratio.
            var calc = subTotalType ==
                       AdjustmentType.Discount
                ? (price - (resultSum - prepaymentSum)) / price
                : (( resultSum - prepaymentSum)
                   - price) / price;
            var percent = Math.Round(calc * 100, 2); 
            return percent.ToInt();
        }

        internal static bool IsNipDocumentSendingDisabled(bool sendNipDocumentToKsef)
        {
            _log.StartMethod();

            var isNipDocumentSendingDisabled = !sendNipDocumentToKsef;

            _log.FinishMethod($"isNipDocumentSendingDisabled is {isNipDocumentSendingDisabled}");
            return isNipDocumentSendingDisabled;
        }
    }
}
