/*
 * Holds a NIP and a document type as an immutable pair, made through Create, and writes itself as
 * a JSON object with NIP and TypeDocument keys from ToString.
 */
using Newtonsoft.Json;

namespace Brarovo.Front.Api.ElzabCashRegisterPlugin.Models
{
    internal class OLAP
    {
        /// <summary>
        /// Lets Json.NET deserialize through this private constructor, matching parameters to keys.
        /// </summary>
        [JsonConstructor]
        private OLAP(string nip, string typeDocument)
        {
            this.NIP = nip;
            this.TypeDocument = typeDocument;
        }

        [JsonProperty("NIP")]
        internal string NIP { get; private set; }

        [JsonProperty("TypeDocument")]
        internal string TypeDocument { get; private set; }

        internal static OLAP Create(string nip, string typeDocument)
        {
            return new OLAP(nip, typeDocument);
        }

        // Переопределение метода ToString для класса OLAP
        public override string ToString()
        {
            // Сериализация объекта OLAP в строку JSON
            return JsonConvert.SerializeObject(this);
        }
    }
}
