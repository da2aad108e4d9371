/*
 * Prints a refund as a non-fiscal printout instead of a fiscal receipt. It checks that the task is
 * a refund and that SalesValidator.IsEnoughCash accepts it. It then opens the non-fiscal printout
 * and prints a title, one line per sale, a sum line and a negative funds line. Finally it closes
 * the printout and clears the stored NIP.
 */
using Brarovo.Front.Api.Data.Device;
using Brarovo.Front.Api.Data.Device.Results;
using Brarovo.Front.Api.Data.Device.Settings;
using Brarovo.Front.Api.Data.Device.Tasks;
using Brarovo.Front.Api.Exceptions;
using Brarovo.Front.Api.Extensions;
using Brarovo.Front.Api.Devices;
using Brarovo.Front.Api.UI;
using Brarovo.Front.Api.ElzabCashRegisterPlugin.lib;

namespace Brarovo.Front.Api.ElzabCashRegister.ElzabCashRegisters
{
    using Brarovo.Front.Api.ElzabCashRegisterPlugin.Extensions;
    using Brarovo.Front.Api.ElzabCashRegisterPlugin.Helpers;
    using Brarovo.Front.Api.ElzabCashRegisterPlugin.Resourses;

    internal sealed partial class ElzabCashRegister
    {
        public CashRegisterResult Refund(ChequeTask chequeTask, IViewManager viewManager)
        {
            PluginLog.StartMethod(_log);
            if (!chequeTask.IsRefund)
            {
                // Calling this with a non-refund task throws DeviceException.
                throw new DeviceException(Resource.ErrorFunctionality);
            }

            // When IsEnoughCash returns false, this throws before any printout is opened.
            if (!SalesValidator.IsEnoughCash(chequeTask))
            {
                throw new PaymentActionFailedException(Resource.NotEnoughCash, isResultValid: false);
            }

            OpenFiscalRefund(chequeTask, viewManager);
            PrintNonFiscalText(chequeTask);
            ClosedNonFiscalPrint();
            PluginLog.FinishMethod(_log);
            _nipManager.CleanNip();
            return GetCashRegisterData();
        }

        private void ClosedNonFiscalPrint()
        {
            FiscalCommand(() => ElzabDR.NonFiscalPrintoutEnd());
        }

        private void OpenFiscalRefund(ChequeTask chequeTask, IViewManager viewManager)
        {
            FiscalCommand(() => ElzabDR.NonFiscalPrintoutBegin(USE_STX_PROTOCOL));
        }

        private void PrintNonFiscalText(ChequeTask chequeTask)
        {
            PluginLog.StartMethod(_log);

            try
            {
                // These line calls are not wrapped in FiscalCommand, so their return codes are not
                // checked. Only a DeviceException they throw is caught and rethrown with the
                // functionality message.
                ElzabDR.addNonFiscalPrintoutLineSTX(Resource.RefundCheque ?? "", TextLeft, NO_NECESSARY, NO_DISCOUNT_PRINT, SUCCESSFUL_RESULT, DISCOUNT_PERCENTAGE);
                foreach (var sale in chequeTask.Sales)
                {
                    // When the sale amount is null, the amount and product parts of the text come
                    // out empty.
                    ElzabDR.addNonFiscalPrintoutLineSTX(sale.Name, $"{sale.Amount}  * {sale.Price} = {sale.Price * sale.Amount}", NO_DISCOUNT_PRINT, DISCOUNT_PRINT, SUCCESSFUL_RESULT, NO_DISCOUNT_PRINT);
                }
                ElzabDR.addNonFiscalPrintoutLineSTX(Resource.SUMAPLU ?? "", $"{chequeTask.ResultSum}", SUCCESSFUL_RESULT, NO_DISCOUNT_PRINT, SUCCESSFUL_RESULT, SUCCESSFUL_RESULT);
                // The funds line shows the negated total: a ResultSum of 12.50 prints as "-12.50".
                ElzabDR.addNonFiscalPrintoutLineSTX(Resource.Funds ?? "", $"-{chequeTask.ResultSum}", SUCCESSFUL_RESULT, NO_DISCOUNT_PRINT, SUCCESSFUL_RESULT, SUCCESSFUL_RESULT);
            } catch (DeviceException ex)
            {
                PluginLog.DebugError(_log, "PrintNonFiscalText :: Error : " + ex.Message);
                throw new DeviceException(Resource.ErrorFunctionality ?? "", ex);
            }

            PluginLog.FinishMethod(_log);
        }
    }
}
