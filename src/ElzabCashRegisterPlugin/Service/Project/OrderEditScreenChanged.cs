/*
 * Sets the payment-screen button for the order currently being edited. It does nothing when
 * SendNipDocumentToKsef is explicitly false. Otherwise it enables the button if the NIP manager
 * has an entry for the order id and disables it if not.
 */
using Brarovo.Front.Api.Data.Orders;
using Brarovo.Front.Api.ElzabCashRegisterPlugin.Extensions;
using Brarovo.Front.Api.ElzabCashRegisterPlugin.Interfaces;

namespace Brarovo.Front.Api.ElzabCashRegisterPlugin.Service.Project
{
    internal sealed class OrderEditScreenChanged : IOrderEditScreenChanged
    {
        private readonly ILog _log;
        private readonly INipManager _nipManager;
        private readonly IButtonToPaymentScreen _buttonToPaymentScreen;
        private readonly IPluginContextWrapper _pluginContext;
        private readonly IPluginCashRegisterSettings _pluginCashRegisterSettings;

        public OrderEditScreenChanged(INipManager nipManager, IButtonToPaymentScreen buttonToPaymentScreen, 
            IPluginContextWrapper pluginContext, IPluginCashRegisterSettings pluginCashRegisterSettings)
        {
            _nipManager = nipManager;
            _buttonToPaymentScreen = buttonToPaymentScreen;
            _pluginContext = pluginContext;
            _log = _pluginContext.Log;
            _pluginCashRegisterSettings = pluginCashRegisterSettings;
        }

        public void Subscribe(IOrder order)
        {
            "".StartMethod(_log);
            
            // A null setting or a null Value does not equal false, so in those cases the button
            // state is still updated; only an explicit false skips it.
            if (_pluginCashRegisterSettings.SendNipDocumentToKsef?.Value == false)
            {
                "SendNipDocumentToKsef is false.".FinishMethod(_log);
                return;
            }

            // The lookup is by order.Id, and the same Operation service is passed whichever branch
            // is taken.
            if (_nipManager.HaveNip(order.Id))
            {
                _buttonToPaymentScreen.SetEnabled(_pluginContext.Operation);
            }
            else
            {
                _buttonToPaymentScreen.SetDisabled(_pluginContext.Operation);
            }

            "".FinishMethod(_log);
        }
    }
}
