/*
 * Reports the trial as never expired: it logs a note and returns false on every call.
 */
using Brarovo.Front.Api.ElzabCashRegisterPlugin.Extensions;

namespace Brarovo.Front.Api.ElzabCashRegisterPlugin.Service.Project
{
    internal static class LicenseValidator
    {
        internal static bool IsTrialVersionExpired()
        {
            "Prod version. No check for trial".DebugInfo(PluginContext.Log);
            return false;
        }
    }
}
