/*
 * A start and stop lifecycle pair with no arguments or results.
 */
namespace Brarovo.Front.Api.ElzabCashRegisterPlugin.Interfaces
{
    internal interface IHostedService
    {
        void Start();
        void Stop();
    }
}
