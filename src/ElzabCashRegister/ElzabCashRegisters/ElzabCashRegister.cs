namespace Brarovo.Front.Api.ElzabCashRegister.ElzabCashRegisters {
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Reflection;
    using Brarovo.Front.Api.Exceptions;
    using Newtonsoft.Json;
    using Data.Device;
    using Data.Device.Results;
    using Data.Device.Settings;
    using Data.Device.Tasks;
    using Data.Security;
    using Brarovo.Front.Api.Devices;
    using UI;
    using Helpers;
    using Brarovo.Front.Api.ElzabCashRegisterPlugin.Helpers;
    using Brarovo.Front.Api.ElzabCashRegisterPlugin.Extensions;
    using Brarovo.Front.Api.ElzabCashRegisterPlugin.Resourses;
    using Brarovo.Front.Api.ElzabCashRegisterPlugin.lib;
    using Enums = Brarovo.Front.Api.ElzabCashRegisterPlugin.Enums;

	internal sealed partial class ElzabCashRegister : ICashRegister {
        #region PUBLIC DATA MEMBERS

        /// <summary>
        /// Stable identity of this register instance; it is fixed in the constructor and never
        /// changes with settings.
        /// </summary>
        public Guid DeviceId => _deviceId;

        public string DeviceName => _cashRegisterSettings.FriendlyName;

        /// <summary>
        /// Only Start sets Started, and CheckStarted rejects every guarded operation until then.
        /// Stop resets the state to Stopped, or to Error if closing the connection throws.
        /// </summary>
        private State _state = State.Stopped;

        #endregion

        #region PRIVATE DATA MEMBERS

        private readonly Guid _deviceId;
        private Type _fPType;
        private CashRegisterSettings _cashRegisterSettings;
        /// <summary>
        /// The only value read by GetCashRegisterStatus. Nothing shown ever changes it, so the
        /// reported session status is always 0.
        /// </summary>
        private bool? _shiftOpenOldState = false;
        private readonly ILog _log = PluginContext.Log;

        private bool _isCom;
        private string _ipAddress;
        private int _ipPort;
        private string _comPort;
        private string _baudRate;

        /// <summary>
        /// Static, so every register instance shares the last driver result code. Start and
        /// OpenDevice read it after ExecuteCommand or CommunicationInit has written it.
        /// </summary>
        private static int _errorCode;
        private string _errorCodeMessage;
        private string _fiscalReceiptCount;
        private string _uNP;
        private readonly NipManager _nipManager;
        #endregion

        #region CONST

        private const int _defaultAmount = 1;
        /// <summary>
        /// Passed to NonFiscalPrintoutBegin to start a non-fiscal printout in STX mode. It is used
        /// for refund slips and for PrintText.
        /// </summary>
        private const int USE_STX_PROTOCOL = 99;
        private const string TextLeft = "";
        private const string DEFAULT_MEASURE_UNIT = "pcs";
        private const int NO_DISCOUNT_PRINT = 0;
        private const int DISCOUNT_PRINT = 1;
        private const int QUANTITY_DIGITS = 3;
        private const int SUCCESSFUL_RESULT = 0;
        private const int SELL = 1;
        private const int PAYMENT_METHOD = 2;
        private const int WITHOUT_SURRENDER = 0;
        private const int ZERO = 0;
        private const int MAX_UNIT_NAME = 45;
        private const int DEFAULT_TIMEOUT = 5;
        private const int Drawer_Number = 1;
        private const int Discount = 1;
        private const int DISCOUNT_PERCENTAGE = 0;
        private const int SMD_CART = 15;
        private const int NO_NECESSARY = 0;
        private const int SMD_CASH = 10;
        private const int IN_CASH = 0;
        private const int OUT_CASH = 1;
        private const int PRINT_ALWAYS = 1;

        #endregion

        #region Public methods
        /// <summary>
        /// Customer display enters idle state. Given's value is estimated time of idle.
        /// Use this information to show screen saver on your customer display.
        /// </summary>
        /// <param name="timeToIdle">
        /// Estimated time of idle.
        /// </param>
        public void CustomerDisplayIdle(TimeSpan timeToIdle) {
            PluginContext.Log.InfoFormat(String.Format("{0} :: Device: {1} ({2}).", MethodBase.GetCurrentMethod().Name, "{0}", "{1}"), DeviceName, _deviceId);
            throw new NotImplementedException();
        }

        /// <summary>
        /// Shows text on customer display.
        /// </summary>
        /// <param name="task">
        /// Text for showing on customer display.
        /// </param>
        public void CustomerDisplayText(CustomerDisplayTextTask task) {
            PluginContext.Log.InfoFormat(string.Format("{0} :: Device: {1} ({2}).", MethodBase.GetCurrentMethod().Name, "{0}", "{1}"), DeviceName, _deviceId);
            throw new NotImplementedException();
        }

        /// <summary>
        /// Executes command with specified id.
        /// </summary>
        /// <param name="task">
        /// Object of class implementing ICommandTask interface needed for establishing identity of device and command.
        /// </param>
        /// <param name="cashier">
        /// User, performing operation.
        /// </param> 
        /// <param name="viewManager">
        /// Service for showing forms on client screen.
        /// </param>
        /// <returns>
        /// <para>SupportedCommand with id's which is returned by GetQueryInfo().</para>
        /// </returns> 
        public DirectIoResult DirectIo(DirectIoTask task, IUser cashier, IViewManager viewManager) {
            var result = new DirectIoResult(new Data.Print.Document(), new Dictionary<string, string> { { "Ok", "" } });

            PluginContext.Log.Info(String.Format("{0} :: '{1} ({2})' started.", MethodBase.GetCurrentMethod().Name, DeviceName, DeviceId));
            try {
                // The TryParse result is ignored. An unknown command code leaves the enum at its
                // default value, so the switch falls through unless that default happens to match
                // a case.
                Enum.TryParse(task.CommandCode, out Enums.DirectIoCommands  command);
                switch(command) {
                    case Enums.DirectIoCommands.PrintLastReceipt:
                        PluginContext.Log.Info(String.Format("{0} (PrintLastReceipt) :: '{1} ({2})' started.", MethodBase.GetCurrentMethod().Name, DeviceName, DeviceId));
                        PluginDirectIoHelpers.PrintDuplicateReceipt();
                        break;
                    case Enums.DirectIoCommands.PrintDiagnosticInfo:
                        PluginDirectIoHelpers.PrintDiagnosticInformation();
                        break;
                    case Enums.DirectIoCommands.PrintReportByDate:
                        PluginDirectIoHelpers.PrintPeriodReport();
                        break;
                }
            }
            catch (Exception ex) {
                // The error text is built into the result, but the rethrow below means the caller
                // never receives this result object.
                string message = Resource.ResourceManager.GetString("CommandUnSuccessfulString", CultureInfo.CurrentCulture) + Environment.NewLine + ex.Message;
                result.ResultData = new Dictionary<string, string> { { "Error", message ?? "" } };
                PluginContext.Log.Error($"{MethodBase.GetCurrentMethod().Name} ::  {DeviceName} ({DeviceId})", ex);
                throw;
            }

            return result;
        }

        /// <summary>
        /// Process the bill (non-fiscal check without fiscal module), for example in case you take money for cooking food in our canteen.
        /// </summary>
        /// <param name="billTask">
        /// Task containing information about cheque.
        /// </param>
        /// <param name="viewManager">
        /// Service for showing forms on client screen.
        /// </param>
        public CashRegisterResult DoBillCheque(BillTask billTask, IViewManager viewManager) {
            PluginContext.Log.InfoFormat(string.Format("{0} :: Device: {1} ({2}).", MethodBase.GetCurrentMethod().Name, "{0}", "{1}"), DeviceName, _deviceId);
            // Nothing is printed for a bill. Only the current register totals and numbers are
            // returned.
            return GetCashRegisterData();
        }

        /// <summary>
        /// Opens fiscal shift.
        /// </summary>
        /// <param name="task">
        /// Task containing information about openning fiscal shift.
        /// </param>
        /// <param name="cashier">
        /// User, performing operation.
        /// </param>
        /// <param name="viewManager">
        /// Service for showing forms on client screen.
        /// </param>
        public CashRegisterResult DoOpenSession(OpenSessionTask task, IUser cashier, IViewManager viewManager) {
            PluginHelpers.Debug(PluginContext.Log, MethodBase.GetCurrentMethod().Name + " :: started.");
            CheckStarted();
            PluginContext.Log.InfoFormat("Device: {0} ({1}). Session opened.",
            DeviceName, _deviceId);

            PluginHelpers.Debug(PluginContext.Log, MethodBase.GetCurrentMethod().Name + " :: finished.");
            return GetCashRegisterData();
        }

        /// <summary>
        /// Cash-in.
        /// </summary>
        /// <param name="task">
        /// Task containing information about pay-in process.
        /// </param>
        /// <param name="cashier">
        /// User, performing operation.
        /// </param>
        /// <param name="viewManager">
        /// Service for showing forms on client screen.
        /// </param>
        public CashRegisterResult DoPayIn(PayInTask task, IUser cashier, IViewManager viewManager) {
            PluginHelpers.Debug(PluginContext.Log, $"{MethodBase.GetCurrentMethod().Name} {task.Sum} :: started.");
            CheckStarted();
            // A pay-in is printed as a one-line package receipt that takes money in (0), and a
            // pay-out as one that pays it out (1). PayInOut picks the direction from isPayIn.
            PayInOut(sum: task.Sum, isPayIn: true);
            PluginContext.Log.InfoFormat("Device: '{0} ({1})'. PayIn.",
            DeviceName, _deviceId);

            PluginHelpers.Debug(PluginContext.Log, $"{MethodBase.GetCurrentMethod().Name} {task.Sum} :: finished.");
            return GetCashRegisterData();
        }

        /// <summary>
        /// Opens a receipt, registers a single package item of quantity 1 with the converted sum,
        /// and then closes the receipt. A failure of any of the three raises an exception.
        /// </summary>
        private static void PayInOut(decimal sum, bool isPayIn) {
            var inOut = isPayIn ? IN_CASH : OUT_CASH;
            FiscalCommand(() => ElzabDR.ReceiptBegin());
            FiscalCommand(() => ElzabDR.PackageItemWithName(inOut, (isPayIn ? Resource.CashDeposit : Resource.CashWithdrawal) ?? "", _defaultAmount, sum.ToInt()));
            FiscalCommand(() => ElzabDR.ReceiptEnd(SUCCESSFUL_RESULT));
        }

        /// <summary>
        /// Cash-out.
        /// </summary>
        /// <param name="task">
        /// Task containing information about pay-out process.
        /// </param>
        /// <param name="cashier">
        /// User, performing operation.
        /// </param>
        /// <param name="viewManager">
        /// Service for showing forms on client screen.
        /// </param>
        public CashRegisterResult DoPayOut(PayOutTask task, IUser cashier, IViewManager viewManager) {
            PluginHelpers.Debug(PluginContext.Log, $"{MethodBase.GetCurrentMethod().Name} {task.Sum} :: started.");
            CheckStarted();
            PluginContext.Log.InfoFormat("Device: '{0} ({1})'. PayOut.",
            DeviceName, _deviceId);
            PayInOut(sum: task.Sum, isPayIn: false);
            PluginHelpers.Debug(PluginContext.Log, $"{MethodBase.GetCurrentMethod().Name} {task.Sum} :: finished");
            return GetCashRegisterData();
        }

        /// <summary>
        /// Prints X-report.
        /// </summary>
        /// <param name="task">
        /// Task containing information about X-report.
        /// </param> 
        /// <param name="cashier">
        /// User, performing operation.
        /// </param> 
        /// <param name="viewManager">
        /// Service for showing forms on client screen.
        /// </param> 
        public CashRegisterResult DoXReport(XReportTask task, IUser cashier, IViewManager viewManager) {
            PluginHelpers.Debug(PluginContext.Log, MethodBase.GetCurrentMethod().Name + " :: started.");
            CheckStarted();
            var resultCommand = new System.Text.StringBuilder(255);
            // STX report command. The fields are separated by the group separator character 0x1D,
            // and the result buffer holds up to 255 characters.
            var command = "RRP\x1DI5\x1DJ1"; // I5 - without record with terminateds tax, 
            FiscalCommand(() => ElzabDR.ElzabSTXCommand(command , resultCommand));
            PluginContext.Log.InfoFormat("Device: '{0} ({1})'. X-Report printed.", DeviceName, _deviceId);
            PluginHelpers.Debug(PluginContext.Log, MethodBase.GetCurrentMethod().Name + " :: finished.");
            return GetCashRegisterData();
        }

        /// <summary>
        /// Prints Z-Report and finishes fiscal session.
        /// </summary>
        /// <param name="cafeSession">
        /// Information about fiscal session.
        /// </param>
        /// <param name="task">
        /// Task containing information about Z-report.
        /// </param>
        /// <param name="cashier">
        /// User, performing operation.
        /// </param> 
        /// <param name="viewManager">
        /// Service for showing forms on client screen.
        /// </param>         
        public CashRegisterResult DoZReport(ICafeSession cafeSession,
            ZReportTask task, IUser cashier, IViewManager viewManager) {
            PluginHelpers.Debug(PluginContext.Log, MethodBase.GetCurrentMethod().Name + " :: started.");
            CheckStarted();
            // DailyReport is the call that closes the fiscal day. The Z report is printed for
            // drawer register 1.
            FiscalCommand(() => ElzabDR.DailyReport(Drawer_Number)); // Z Report (Drawer Register)
            PluginContext.Log.InfoFormat("Device: {0} ({1}). Z-Report printed.",
            DeviceName, _deviceId);
            PluginHelpers.Debug(PluginContext.Log, MethodBase.GetCurrentMethod().Name + " :: finished.");
            return GetCashRegisterData();
        }
        #endregion
        /// <summary>
        /// Initializes object with the defined parameters.
        /// </summary>
        /// <param name="deviceId">
        /// Device identifier.
        /// </param>
        /// <param name="cashRegisterSettings">
        /// Device settings.
        /// </param>
        public ElzabCashRegister(Guid deviceId, CashRegisterSettings cashRegisterSettings, NipManager nipManager) {
            _deviceId = deviceId;
            _cashRegisterSettings = cashRegisterSettings;
            _elzabCashRegisterSettings = new ElzabCashRegisterSettings(cashRegisterSettings);
            _nipManager = nipManager;
        }

        /// <summary>
        /// Performs fiscal operation.
        /// </summary>
        /// <param name="func">
        /// Fiscal command action.
        /// </param>
        internal static void FiscalCommand(Func<int> func) {
            try {
                ExecuteCommand(func);
            } catch (DeviceException ex) {
                // ReceiptCancel runs first; the message loaded into _errorMessage is that of the
                // failed command's code.
                ElzabDR.ReceiptCancel();
                ElzabDR.pErrMessage(_errorCode, _errorMessage);
                PluginContext.Log.Error($"{MethodBase.GetCurrentMethod().Name} ::_errorMessage {_errorMessage}", ex);

                throw new PaymentActionFailedException(Resource.ResourceManager.GetString("CommandNotExecutedString"), isResultValid: false);
            }
        }

        /// <summary>
        /// Performs stop method.
        /// </summary>
        public void Dispose() {
            Stop();
        }

        #region Private methods
        /// <summary>
        /// Checks is Cash Register was started.
        /// </summary>
        private void CheckStarted() {
            if (_state != State.Started) {
                throw new DeviceNotStartedException(Resource.ResourceManager.GetString("DeviceNotStartedString", CultureInfo.CurrentCulture));
            }
        }

        /// <summary>
        /// Performs provider command.
        /// </summary>
        /// <param name="action">
        /// Command to execute.
        /// </param>
        private static void ExecuteCommand(Func<int> action) {
            // The lambda's compiler-given method name is trimmed to the command name for the log.
            var commandName = PluginHelpers.GetMethodName(action.GetMethodInfo().Name);
            PluginHelpers.Debug(PluginContext.Log, MethodBase.GetCurrentMethod().Name + "." + commandName + " :: started");
            _errorCode = action();
            if (_errorCode != SUCCESSFUL_RESULT) {

                try {
                    ElzabDR.pErrMessage(_errorCode, _errorMessage);
                } catch (Exception ex) {
                    PluginContext.Log.Warn(ex.Message);
                }
                PluginContext.Log.Error(MethodBase.GetCurrentMethod().Name + "." + commandName + " :: Command not executed.");
                PluginContext.Log.Error($"{MethodBase.GetCurrentMethod().Name}.{commandName} :: Error code - {_errorCode} : ErrorMessage {_errorMessage} ");
                // The cancel runs for every failing command, even one issued outside a receipt,
                // for example while connecting.
                ElzabDR.ReceiptCancel();
                throw new PaymentActionFailedException($"LastError: {_errorMessage} {Resource.ResourceManager.GetString("CommandNotExecutedString", CultureInfo.CurrentCulture)} ", isResultValid: false);
            }
            PluginHelpers.Debug(PluginContext.Log, MethodBase.GetCurrentMethod().Name + "." + commandName + " :: finished");
        }
        #endregion
    }
}
