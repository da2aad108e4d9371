/*
 * Scales money by 100 and amounts by 1000 into whole numbers, and parses tax id strings. Casting
 * to int truncates toward zero, so 12.345 becomes 1234 hundredths. A decimal whose scaled value is
 * outside the int range throws OverflowException. Null money or amount gives 0.
 */
namespace Brarovo.Front.Api.ElzabCashRegisterPlugin.Extensions
{
    internal static class UtilExtensions
    {
        private const int PARTIAL_PAYMENT_VAT_DEFAULT = 1;
        
        internal static int ToInt(this decimal? money)
        {
            return !money.HasValue ? 0 : (int)(money.Value * 100);            
        }

        internal static int ToInt(this decimal money)
        {
            return (int)(money * 100);
        }

        internal static int AmountToInt(this decimal? money)
        {
            return !money.HasValue ? 0 : (int)(money.Value * 1000);
        }

        internal static int GetTax(this string taxId)
        {
            var result = PARTIAL_PAYMENT_VAT_DEFAULT;

            // A null, empty or non-numeric tax id falls back to 1.
            if (string.IsNullOrEmpty(taxId)) return result;
            
            result = int.TryParse(taxId, out var tax) ? tax : PARTIAL_PAYMENT_VAT_DEFAULT;

            return result;
        }
    }
}
