/*
 * Prints container (packaging) operations. A cheque with a negative total becomes a receipt of
 * package-return items. Container-tagged products sold inside a normal receipt become package-sell
 * items through ProcessContainer. DoContainer may first ask the user to confirm, then opens a
 * receipt, adds one return line per sale, closes it and clears the stored NIP. Container refunds
 * are rejected before anything is printed.
 */
namespace Brarovo.Front.Api.ElzabCashRegister.ElzabCashRegisters
{
    using Brarovo.Front.Api.Data.Device.Results;
    using System;
    using System.Linq;
    using Brarovo.Front.Api.Exceptions;
    using Brarovo.Front.Api.Data.Assortment;
    using Data.Device.Tasks;
    using Data.Security;
    using Brarovo.Front.Api.UI;
    using Helpers;
    using Brarovo.Front.Api.ElzabCashRegisterPlugin.Resourses;
    using Brarovo.Front.Api.ElzabCashRegisterPlugin.Extensions;
    using Brarovo.Front.Api.ElzabCashRegisterPlugin.lib;
    using Enums = Brarovo.Front.Api.ElzabCashRegisterPlugin.Enums;

    internal sealed partial class ElzabCashRegister
    {
        /// <summary>
        /// When the settings, the ShowContainerMessage entry or its value is missing, no
        /// confirmation popup is shown.
        /// </summary>
        private bool NeedShowConfirmMessage => _elzabCashRegisterSettings?.ShowContainerMessage?.Value ?? false;

        /// <summary>
        /// Prints check for container purchcare
        /// </summary>
        /// <param name="chequeTask"></param>
        /// <param name="viewManager"></param>
        public CashRegisterResult DoContainer(ChequeTask chequeTask, IViewManager viewManager)
        {
            PluginLog.StartMethod(_log);
            if (chequeTask.IsRefund)
            {
                PluginLog.DebugError(_log, "Container returns are not supported.");
                throw new PaymentActionFailedException(Resource.ContainerReturnsNotSupported, isResultValid: false);
            }

            if (NeedShowConfirmMessage)
            {
                // A cancelled popup throws here, so no receipt is opened.
                ProcessConfirmMessage(viewManager);
            }

            OpenFiscalReceipt();

            ProcessContainerReturn(chequeTask);

            EndFiscalOperation(chequeTask.OrderId);

            PluginLog.FinishMethod(_log);
            // The NIP is cleared only after the receipt closes. An exception in any earlier step
            // leaves it held.
            _nipManager.CleanNip();
            return GetCashRegisterData();
        }

        /// <summary>
        /// Procceses confirm message
        /// </summary>
        /// <param name="viewManager"></param>
        private void ProcessConfirmMessage(IViewManager viewManager)
        {
            PluginLog.StartMethod(_log);
            var confirmResult = viewManager.ShowOkCancelPopup(Resource.Container, Resource.ConfirmContainerOperation, null, null);
            PluginLog.DebugInfo(_log, "confirmResult is", confirmResult);
            if (!confirmResult)
            {
                PluginLog.DebugWarn(_log, "CanceledByUser");
                throw new PaymentActionFailedException(Resource.CanceledByUser, isResultValid: false);
            }
            PluginLog.FinishMethod(_log);
        }

        /// <summary>
        /// Determines whether [that is container task] 
        /// </summary>
        /// <param name="chequeTask">Represents a single item on a printed cheque</param>
        /// <returns>
        ///   <c>true</c> if [that is container task]; otherwise, <c>false</c>.
        /// </returns>
        private bool IsContainer(ChequeTask chequeTask)
        {
            // Only the sign of the total is checked: a ResultSum of -0.50 routes here, while 0 or
            // any positive total does not.
            return chequeTask.ResultSum < 0;
        }

        /// <summary>
        /// Processes container return
        /// </summary>
        /// <param name="chequeTask"></param>
        private void ProcessContainerReturn(ChequeTask chequeTask)
        {
            PluginLog.StartMethod(_log);

            // Every sale becomes a return line, whether or not its product carries the container
            // tag.
            foreach (var sale in chequeTask.Sales)
            {
                ProcessContainer(sale, Enums.ContainerPackaging.Returns);
            }

            PluginLog.FinishMethod(_log);
        }

        /// <summary>
        /// Processes cart
        /// </summary>
        /// <param name="sale"></param>
        /// <param name="container"></param>
        private void ProcessContainer(ChequeSale sale, Enums.ContainerPackaging container)
        {
            PluginLog.StartMethod(_log);
            // A missing amount counts as 1. Convert.ToInt32 rounds a fractional amount to the
            // nearest integer with halves to even, so 2.5 becomes 2.
            int amount = sale.Amount.HasValue ? Convert.ToInt32(sale.Amount.Value) : _defaultAmount;

            PluginLog.DebugInfo(_log, $"ElzabDR.PackageItemWithName({(int)container}, {sale.Name}, {amount}, {Math.Abs(sale.Price.ToInt())}");
            // The price is sent as an absolute value, so a negative return price goes out
            // positive; the direction comes from the container enum value.
            FiscalCommand(() =>
                ElzabDR.PackageItemWithName((int)container, sale.Name, amount,
                    Math.Abs(sale.Price.ToInt())));
            PluginLog.FinishMethod(_log);
        }

        /// <summary>
        /// Determines whether [is container sale] [the specified product id].
        /// </summary>
        /// <param name="productId">The product id.</param>
        /// <returns>
        ///   <c>true</c> if [is container sale] [the specified product id]; otherwise, <c>false</c>.
        /// </returns>
        private bool IsContainerSale(Guid productId)
        {
            PluginLog.StartMethod(_log, $"productId is {productId}");
            var product = PluginContext.Operations.TryGetProductById(productId);
            // True only for a Dish that has a tag whose group name and value are both "container".
            // An unknown product gives false.
            var isContainerSale = product?.Type == ProductType.Dish && product.ProductTags.Any(x => x.Group.Name == "container" && x.Value == "container");
            PluginLog.FinishMethod(_log, "isContainerSale", isContainerSale);
            return isContainerSale;
        }
    }
}
