/*
 * Works out the VAT contained in gross sale totals for one sale, a whole cheque, and each VAT
 * rate. Each sale's gross value (price times amount, with missing values read as 0) goes through
 * the private formula. The cheque total and the per-rate totals add up those already-rounded
 * per-sale figures.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brarovo.Front.Api.Data.Device.Tasks;
using Brarovo.Front.Api.ElzabCashRegisterPlugin.Models;

namespace Brarovo.Front.Api.ElzabCashRegisterPlugin.Extensions
{
    internal static class ChequeTaxExtensions
    {
        internal static decimal GetTaxResult(this ChequeSale sale)
        {
            return GetTaxResult(sale.Price.GetValueOrDefault() * sale.Amount.GetValueOrDefault(),
                sale.Vat.GetValueOrDefault());
        }
        
        internal static decimal GetTaxResult(this ChequeTask chequeTask)
        {
            decimal result = default;
            foreach (var p in chequeTask.Sales)
            {
                result += p.GetTaxResult();
            }

            return result;
        }
        
        internal static IEnumerable<ItemTax> GetGroupByTax(this List<ChequeSale> sales)
        {
            // The grouping key is the rate's text, so a sale with no rate gets an empty key.
            // Ordinal ordering compares text, so "23" sorts before "5".
            return sales.GroupBy(tax => tax.Vat.ToString())
                .OrderBy(x => x.Key, StringComparer.Ordinal)
                .Select(g => ItemTax.Create(g.Key, g.Sum(p => p.GetTaxResult())));
        }
        
        private static decimal GetTaxResult(decimal resultSum, decimal taxPercent)
        {
            // This extracts the tax from a gross sum. For example, 123 at 23% gives 123*23/123 =
            // 23.00. A zero or negative rate yields 0.
            return taxPercent <= 0 ? 0 : Math.Round(resultSum * taxPercent / (100 + taxPercent), 2, MidpointRounding.AwayFromZero);
        }
    }
}
