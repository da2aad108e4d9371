/*
 * Groups the logging, operation, integration and notification services as read-only properties
 * behind one object.
 */
namespace Brarovo.Front.Api.ElzabCashRegisterPlugin.Interfaces
{
	internal interface IPluginContextWrapper
	{
		ILog Log { get; }
		IOperationService Operation { get; }
		IPluginIntegrationService Integration{ get; }
		INotificationService Notification{ get; }

	}
}
