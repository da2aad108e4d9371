using Newtonsoft.Json;

namespace Brarovo.Front.Api.ElzabCashRegisterPlugin.Models
{
    internal class VerifierState
    {
        public decimal? TotalIncomeSum { get; set; }

        public static string SerializeState(VerifierState verifierState)
        {
            return JsonConvert.SerializeObject(verifierState);
        }

        /// <summary>
        /// Input "null" yields a null state; a null string throws.
        /// </summary>
        public static VerifierState DeserializeState(string data)
        {
            return JsonConvert.DeserializeObject<VerifierState>(data);
        }
    }
}
