namespace Brarovo.Front.Api.ElzabCashRegisterPlugin.Extensions
{
    internal static class UtilExtensions
    {
        private const int PARTIAL_PAYMENT_VAT_DEFAULT = 1;

        /// <summary>
        /// Converts to hundredths, truncating toward zero: 12.349 gives 1234, -0.019 gives -1. Null
        /// gives 0; values beyond int range throw OverflowException.
        /// </summary>
        internal static int ToInt(this decimal? money)
        {
            if (!money.HasValue)
            {
                return 0;
            }

            return (int)(money.Value * 100);
        }

        internal static int ToInt(this decimal money)
        {
            return (int)(money * 100);
        }


        /// <summary>
        /// Quantity in thousandths with the same truncation: 1.2345 gives 1234.
        /// </summary>
        internal static int AmountToInt(this decimal? money)
        {
            if (!money.HasValue)
            {
                return 0;
            }

            return (int)(money.Value * 1000);
        }
        
        /// <summary>
        /// Null, empty or non-numeric codes fall back to 1; any integer text, including negatives,
        /// is returned as parsed.
        /// </summary>
        internal static int GetTax(this string taxId)
        {
            var partialPaymentVat = PARTIAL_PAYMENT_VAT_DEFAULT;
            if (!string.IsNullOrEmpty(taxId))
            {
                partialPaymentVat = int.TryParse(taxId, out int data) ? data : PARTIAL_PAYMENT_VAT_DEFAULT;
            }

            return partialPaymentVat;
        }
    }
}
