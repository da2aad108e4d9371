/*
 * Carries two optional money totals and converts them to and from JSON, so the state can be stored
 * as a string and read back.
 */
using Newtonsoft.Json;
using System.Globalization;

namespace Brarovo.Front.Api.ElzabCashRegisterPlugin.Models
{
    internal class VerifierState
    {
        public decimal? CashSum { get; set; }

        public decimal? TotalIncomeSum { get; set; }

        public static string SerializeState(VerifierState verifierState)
        {
            // Null totals are written as JSON nulls and read back as null.
            return JsonConvert.SerializeObject(verifierState, new JsonSerializerSettings { Culture = CultureInfo.InvariantCulture });
        }

        public static VerifierState DeserializeState(string data)
        {
            return JsonConvert.DeserializeObject<VerifierState>(data);
        }
    }
}
