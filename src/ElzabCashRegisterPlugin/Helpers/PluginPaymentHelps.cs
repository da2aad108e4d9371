/*
 * Produces one text line for each prepayment recorded on the task's order, for printing with the
 * cheque.
 */
using Brarovo.Front.Api.Data.Device.Tasks;
using Brarovo.Front.Api.Data.Orders;
using Brarovo.Front.Api.ElzabCashRegisterPlugin.Resourses;
using System.Collections.Generic;

namespace Brarovo.Front.Api.ElzabCashRegisterPlugin.Helpers
{
    internal sealed class PluginPaymentHelps
    {
        internal static List<string> GetPaymentsStr(ChequeTask chequeTask)
        {
            IOrder order = PluginContext.Operations.GetOrderById(chequeTask.OrderId);

            var list = new List<string>();

            // An order that cannot be found yields an empty list. Each prepay payment gives the
            // prepayment label, then the order number, payment type name and sum, separated by
            // colons.
            if (order == null)
                return list;

            foreach (var payment in order.Payments)
            {
                if(payment.IsPrepay)
                    list.Add($"{Resource.PrePayment} {order.Number} : {payment.Type.Name} : {payment.Sum}");
            }

            return list;
        }

    }
}
