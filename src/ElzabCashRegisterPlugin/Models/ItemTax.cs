namespace Brarovo.Front.Api.ElzabCashRegisterPlugin.Models
{
    /// <summary>
    /// Сумма налога по одной ставке НДС (ключ группы из ChequeTaxExtensions.GetGroupByTax).
    /// </summary>
    internal class ItemTax
    {
        private ItemTax(string tax, decimal sum)
        {
            Tax = tax;
            Sum = sum;
        }

        internal string Tax { get; }

        internal decimal Sum { get; }

        internal static ItemTax Create(string tax, decimal sum)
        {
            return new ItemTax(tax, sum);
        }
    }
}
