/*
 * Checks a cheque line, a customer and the register's cash. A line needs a Sum, a customer needs a
 * non-null Code, and the register must hold at least the transaction amount.
 */
using Brarovo.Front.Api.Data.Device.Tasks;
using Brarovo.Front.Api.Data.Payments;
using System.Linq;

namespace Brarovo.Front.Api.ElzabCashRegisterPlugin.Helpers
{
    static class SalesValidator
    {
        internal static bool ValidateSaleSum(this ChequeSale sale)
        {
            if (sale.Sum == null)
            {
                // The skipped line is logged only while PluginHelpers.DebugMode is set.
                PluginHelpers.Debug(PluginContext.Log, $"This product {sale.Name} had emptied or null Sum. Skipped.");
                return false;
            }
            return true;
        }

        internal static bool ValidateCustomer(this OrganizationDetailsInfo customerDetailsInfo)
        {
            if (customerDetailsInfo == null)
                return false;

            if (customerDetailsInfo.Code == null)
                return false;

            return true;
        }

        internal static bool IsEnoughCash(ChequeTask chequeTask)
        {
            var cashSum = ElzabCashRegisterPlugin.ElzabCashRegister.GetCashSum();
            // The amount needed is the cash payment plus every card payment. A register sum equal
            // to it counts as enough.
            var transactionSum = chequeTask.CashPayment + (from x in chequeTask.CardPayments select x.Sum).Sum();

            return cashSum >= transactionSum;
        }

        internal static bool HasIncrease(this ChequeTask chequeTask)
        {
            // Only the total is tested, so per-line increases that add up to zero read as none.
            // HasDiscount works the same way.
            return chequeTask.Sales.Sum(x => x.IncreaseSum) != 0;
        }

        internal static bool HasDiscount(this ChequeTask chequeTask)
        {
            return chequeTask.Sales.Sum(x => x.DiscountSum) != 0;
        }
    }
}
