/*
 * Cash register factory registered with the host. Create writes the device id and the incoming
 * settings into the shared settings singleton. It also stamps the id onto DefaultDeviceSettings
 * and then hands construction to ElzabCashRegister.Create, using the same service provider.
 */
using System;
using Brarovo.Front.Api.ElzabCashRegisterPlugin.ElzabCashRegisterPlugin;
using Brarovo.Front.Api.ElzabCashRegisterPlugin.Interfaces;
using Brarovo.Front.Api.ElzabCashRegisterPlugin.Service.Project;
using Brarovo.Front.Api.Devices;
using Brarovo.Front.Api.Data.Device.Settings;

namespace Brarovo.Front.Api.ElzabCashRegisterPlugin.Service.CashRegisterFactories
{
    internal sealed class CashRegisterFactory : ICashRegisterFactory
    {
        private readonly IPluginCashRegisterSettings _pluginCashRegisterSettings;
        private readonly IServiceProvider _serviceProvider;
        public CashRegisterFactory(IServiceProvider serviceProvider, IPluginCashRegisterSettings cashRegisterSettings)
        {
            // Read once, when the singleton is built; every later Create changes this same object.
            DefaultDeviceSettings = cashRegisterSettings.GetDefaultDeviceSettings();
            _pluginCashRegisterSettings = cashRegisterSettings;
            _serviceProvider = serviceProvider;
        }

        #region Implementation of ICashRegisterFactory

        public string FactoryCode => GlobalConst.NamePlugin;

        public string Description => GlobalConst.NamePlugin;

        public DeviceSettings DefaultDeviceSettings { get; private set; }

        public ICashRegister Create(Guid deviceId, CashRegisterSettings settings)
        {
            // The settings singleton is updated before the register is constructed.
            _pluginCashRegisterSettings.UpdateDeviceId(deviceId);
            _pluginCashRegisterSettings.Update(settings);
            // The default settings object is shared, so it always carries the id of the most
            // recently created device.
            DefaultDeviceSettings.DeviceId = deviceId;
            
            return ElzabCashRegister.Create(deviceId, _serviceProvider);
        }

        #endregion
    }
}
