/*
 * Assembles the header of a fiscal invoice from a cheque task and plugin settings. The header
 * holds the document number, copy count, payment-form text, customer name split into fixed-width
 * recipient lines, cashier text, customer address and tax id. GetInvoiceHeader calls the private
 * helpers in turn and passes their results to the Invoice constructor. TryGetInvoiceDocumentNumber
 * separately turns a document number string into an integer.
 */
using Brarovo.Front.Api.Data.Device.Tasks;
using Brarovo.Front.Api.Data.Payments;
using Brarovo.Front.Api.Exceptions;
using Brarovo.Front.Api.ElzabCashRegisterPlugin.Extensions;
using Brarovo.Front.Api.ElzabCashRegisterPlugin.Models;
using Brarovo.Front.Api.ElzabCashRegisterPlugin.Resourses;
using Brarovo.Front.Api.UI;
using Brarovo.Front.Api.Data.Orders;
using System;
using System.Text.RegularExpressions;
using System.Reflection;

namespace Brarovo.Front.Api.ElzabCashRegisterPlugin.Helpers
{
    internal sealed class PluginInvoiceHelpers
    {
        const int NO_NEED_COPIES = 0;

        const string CASH_BANK_STRING = "gotówka / Bank Card";

        const string CASH_STRING = "gotówka";

        const string CARD_STRING = "Bank Card";

        const int PRINT_SIGNATURE = 1;

        const string INVOICE_STRING = "Invoice";

        /// <summary>
        /// The recipient name is cut into at most RecipientCount lines of RecipientMaxLength
        /// characters each, so anything past 76 characters is dropped.
        /// </summary>
        const int RecipientCount = 4;
        const int RecipientMaxLength = 19;

        internal static Invoice GetInvoiceHeader(ChequeTask chequeTask, bool isInvoiceOfficeSetting, bool printCashierName, decimal invoiceCopiesCounts)
        {
            string documentNumber = GetInvoiceNumber(chequeTask, isInvoiceOfficeSetting);
            string documentType = INVOICE_STRING;
            int copies = GetCopies(invoiceCopiesCounts);
            string paymentForm = GetPaymentForm(chequeTask);
            // A 45-character name gives lines of 19, 19 and 7 characters, and the fourth entry
            // stays null and reaches the Invoice as null.
            string[] recipientInfo = SplitBySize(chequeTask.CustomerDetailsInfo.Name, RecipientMaxLength, RecipientCount);
            string cashierInfo = GetCashierInfo(chequeTask.OrderId, chequeTask.CashierName, chequeTask.CashierId, printCashierName) ?? "";

            // CustomerDetailsInfo, its Name and its Code must be non-null here, because the name
            // split and Code.Trim() dereference them. The date is DateTime.Now formatted with the
            // current culture.
            return new Invoice(documentNumber, documentType, copies, PRINT_SIGNATURE, cashierInfo, null, null, null, null, null, cashierInfo, recipientInfo[0], recipientInfo[1], recipientInfo[2], recipientInfo[3],
                SalesHelper.GetCustomerAddress(chequeTask.CustomerDetailsInfo), 
                "NIP : " + chequeTask.CustomerDetailsInfo.Code.Trim(), 
                recipientInfo[0], DateTime.Now.ToString(), paymentForm);
        }

        private static string[] SplitBySize(string str, int chunkSize, int maxResultCount)
        {
            string[] result = new string[maxResultCount];

            int arrayIndex = 0;

            // When the last chunk is shorter, chunkSize shrinks to what remains. Then i reaches
            // the end of the string and the loop exits.
            for (int i = 0; i < str.Length; i += chunkSize)
            {
                if (arrayIndex >= maxResultCount)
                    break;

                if (chunkSize + i > str.Length)
                    chunkSize = str.Length - i;

                result[arrayIndex] = str.Substring(i, chunkSize);

                arrayIndex++;
            }

            return result;
        }

        public static int TryGetInvoiceDocumentNumber(string invoiceDocumentNumber = null)
        {
            int result = 0;

            // Only the leading digits count: "123/FV" gives 123. With no leading digit, or more
            // digits than an int holds, the result stays 0 and a warning is logged.
            Match m = Regex.Match(invoiceDocumentNumber ?? string.Empty, @"^\d+");

            if (m.Success)
            {
                if (!int.TryParse(m.Value, out result))
                {
                    PluginContext.Log.Warn(MethodBase.GetCurrentMethod().Name + ": perhaps the documentNumber is null");
                }
            }
            else
            {
                PluginContext.Log.Warn(MethodBase.GetCurrentMethod().Name + ": perhaps the documentNumber is null, match.Value is " + m.Value);
            }

            return result;
        }

        public static string GetInvoiceNumber(ChequeTask chequeTask, bool isInvoiceOfficeSetting)
        {
            string documentNumber;

            // With the office setting, the electronic invoice number is required, and a missing
            // one aborts with an exception. Otherwise the order number is used as text.
            if (isInvoiceOfficeSetting)
            {
                if (chequeTask.EInvoiceNumber == null)
                    throw new PaymentActionFailedException(Resource.InvoiceNumberIsNotSpecified, false);

                documentNumber = chequeTask.EInvoiceNumber;
            }
            else
            {
                documentNumber = chequeTask.OrderNumber.ToString();
            }

            return documentNumber;
        }

        private static int GetCopies(decimal invoiceCopiesCounts)
        {
            int copies = NO_NEED_COPIES;

            // A zero or negative count means no copies. Convert.ToInt32 rounds a fractional count
            // to the nearest even integer on ties, so 2.5 gives 2 and 3.5 gives 4.
            if (invoiceCopiesCounts > 0)
                copies = Convert.ToInt32(invoiceCopiesCounts);

            return copies;
        }

        private static string GetPaymentForm(ChequeTask chequeTask)
        {
            string paymentForm;

            // Cash with card gives the combined text, and cash alone gives the cash text. Without
            // cash payments, the card text is used whether or not card payments exist.
            if (chequeTask.CashPayments.Count > 0)
            {
                if (chequeTask.CardPayments.Count > 0)
                {
                    paymentForm = CASH_BANK_STRING;
                }
                else
                {
                    paymentForm = CASH_STRING;
                }
            }
            else
            {
                paymentForm = CARD_STRING;
            }

            return paymentForm;
        }

        private static string GetCashierInfo(Guid orderId, string cashierName, Guid CashierId, bool printCashierName)
        {
            // With printCashierName the name is returned as is, and GetInvoiceHeader turns a null
            // name into an empty string. Otherwise the order's cashier code is used. If the order
            // is not found, the cashier id is used as 32 hex digits without hyphens.
            if (printCashierName)
                return cashierName;
            
            IOrder order = PluginContext.Operations.TryGetOrderById(orderId);

            if (order != null)
                return order.Cashier?.Code ?? string.Empty;

            return CashierId.ToString().Replace("-", "");
        }

    }
}
