/*
 * Decides from a cheque task whether prepayment lines belong on the cheque and, if they do,
 * fetches them through PluginPaymentHelps.
 */
using Brarovo.Front.Api.Data.Device.Tasks;
using Brarovo.Front.Api.Data.Orders;
using System.Collections.Generic;

namespace Brarovo.Front.Api.ElzabCashRegisterPlugin.Helpers
{
    internal static class PluginPrepaymentHelpers
    {
        internal static List<string> GetPrintCashierAndPrePayments(this ChequeTask chequeTask)
        {
            var list = new List<string>();

            // Prepayment lines are added only when the task both has prepayment ids and a positive
            // prepayment sum.
            if (IsTherePrepayment(chequeTask) && IsOrderPrepayments(chequeTask))
                list.AddRange(PluginPaymentHelps.GetPaymentsStr(chequeTask));

            // Without prepayments the list is empty rather than null, so callers can append it
            // directly.
            return list;
        }

        internal static bool IsTherePrepayment(this ChequeTask chequeTask)
        {
            // True when any prepayment id is attached, whatever the amounts.
            return chequeTask.PrepaymentIds.Count > 0;
        }

        internal static bool IsOrderPrepayments(this ChequeTask chequeTask)
        {
            return chequeTask.PrepaymentSum > 0;
        }
    }
}
