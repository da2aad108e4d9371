/*
 * Exposes the static PluginContext services through an injectable interface. The members are
 * virtual and read PluginContext on every access, so they return whatever it holds at that moment.
 */
using Brarovo.Front.Api.ElzabCashRegisterPlugin.Interfaces;

namespace Brarovo.Front.Api.ElzabCashRegisterPlugin.Service.Project
{
    internal class PluginContextWrapper : IPluginContextWrapper
    {
        public virtual ILog Log => PluginContext.Log;

        public virtual IOperationService Operation => PluginContext.Operations;

        public virtual IPluginIntegrationService Integration => PluginContext.Integration;

        public virtual INotificationService Notification => PluginContext.Notifications;
    }
}
