/*
 * Stores a typed object as JSON text in an operation's custom data and reads it back. Reading must
 * ask for a type that matches the shape of the stored JSON.
 */
using Newtonsoft.Json;
using Brarovo.Front.Api.Devices;

namespace Brarovo.Front.Api.ElzabCashRegisterPlugin.Extensions
{
    internal static class OperationDataContextExtension
    {
        internal static void SetCustomData<T>(this IOperationDataContext operationData, T data)
        {
            // A null object leaves any custom data already stored unchanged.
            if (data == null)
            {
                return;
            }
            
            operationData.SetCustomData(JsonConvert.SerializeObject(data));
        }

        internal static TResponse GetCustomData<TResponse>(this IOperationDataContext operationData)
        {
            var data = operationData.GetCustomData();

            // When nothing has been stored, the default of TResponse is returned without
            // deserializing.
            if (data == null)
            {
                return default;
            }

            var requestData = JsonConvert.DeserializeObject<TResponse>(data);

            return requestData == null ? default : requestData;
        }
    }
}
