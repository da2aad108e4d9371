using Newtonsoft.Json;
using System.Globalization;

namespace Brarovo.Front.Api.ElzabCashRegisterPlugin.Models
{
    internal class VerifierState
    {
        /// <summary>
        /// Not filled by GetCurrentState, so only TotalIncomeSum takes part in the retry check.
        /// </summary>
        public decimal? CashSum { get; set; }

        public decimal? TotalIncomeSum { get; set; }

        public static string SerializeState(VerifierState state)
        {
            JsonSerializerSettings settings = new JsonSerializerSettings();
            // Uses the invariant culture so the stored totals read back the same whatever the
            // workstation's locale is.
            settings.Culture = CultureInfo.InvariantCulture;
            return JsonConvert.SerializeObject(state, settings);
        }

        public static VerifierState DeserializeState(string stateString)
        {
            var result = JsonConvert.DeserializeObject<VerifierState>(stateString);
            return result;
        }
    }
}
