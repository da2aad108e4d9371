/*
 * Manages the connection of one Elzab register. Setup compares new settings with the current ones
 * and restarts only when a connection option changed and autorun is on. Start reads the settings
 * into connection fields through Init, opens the link through OpenDevice and moves _state from
 * Starting to Started. Stop ends communication through ElzabDR.CommunicationEnd and sets Stopped.
 * Every failure in Start calls Stop last and throws DeviceNotStartedException with the
 * "ConnectionFailedString" resource text. _elzabCashRegisterSettings must already be set before
 * Setup or Start runs, because both read it without a null check.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Reflection;
using Brarovo.Front.Api.ElzabCashRegisterPlugin.lib;
using Brarovo.Front.Api.Data.Device;
using Brarovo.Front.Api.Data.Device.Settings;
using Brarovo.Front.Api.Exceptions;
using Brarovo.Front.Api.ElzabCashRegister.Helpers;

namespace Brarovo.Front.Api.ElzabCashRegister.ElzabCashRegisters
{
    using Brarovo.Front.Api.ElzabCashRegisterPlugin.Resourses;

    internal sealed partial class ElzabCashRegister
    {
        /// <summary>
        /// Each register instance keeps its own settings.
        /// </summary>
        public ElzabCashRegisterSettings _elzabCashRegisterSettings = null;
        /// <summary>
        /// Static, so one buffer serves every register instance. Each error path calls
        /// ElzabDR.pErrMessage to put the text for a code into it just before logging it, with an
        /// initial capacity of 255 characters.
        /// </summary>
        private static System.Text.StringBuilder _errorMessage = new System.Text.StringBuilder(255);

        /// <summary>
        /// Updates device settings.
        /// </summary>
        /// <param name="newSettings">
        /// New settings for device.
        /// </param>
        public void Setup(DeviceSettings newSettings)
        {
            // Settings are compared field by field against the ones stored now, so this must not
            // run before _elzabCashRegisterSettings has been set.
            PluginHelpers.Debug(PluginContext.Log, MethodBase.GetCurrentMethod().Name + " :: started.");
            // The "as" cast gives null when newSettings is a DeviceSettings that is not
            // CashRegisterSettings, and that null is passed to the constructor as it is.
            var newElzabCashRegisterSettings = new ElzabCashRegisterSettings(newSettings as CashRegisterSettings);
            bool restart;
            // A restart is considered only when a connection-related option or the container
            // prompt changes, and it happens only if the new settings ask for autorun.
            if ((_elzabCashRegisterSettings.DeviceConnectionChoiceSetting.Values?.FirstOrDefault(x => x.IsDefault)?.Name ?? string.Empty)
                       != (newElzabCashRegisterSettings.DeviceConnectionChoiceSetting.Values?.FirstOrDefault(x => x.IsDefault)?.Name ?? string.Empty)
                || (_elzabCashRegisterSettings.ElzabCashRegisteCOMBaudRate.Values?.FirstOrDefault(x => x.IsDefault)?.Name ?? string.Empty)
                         != (newElzabCashRegisterSettings.ElzabCashRegisteCOMBaudRate.Values?.FirstOrDefault(x => x.IsDefault)?.Name ?? string.Empty)
                || _elzabCashRegisterSettings.ComPortSetting.Value != newElzabCashRegisterSettings.ComPortSetting.Value
                || _elzabCashRegisterSettings.ElzabCashIPAddress.Value != newElzabCashRegisterSettings.ElzabCashIPAddress.Value
                || _elzabCashRegisterSettings.ElzabCashIPPort.Value != newElzabCashRegisterSettings.ElzabCashIPPort.Value
                || _elzabCashRegisterSettings.ShowContainerMessage.Value != newElzabCashRegisterSettings.ShowContainerMessage.Value
                )
            {
                // For example, changing the COM port from 1 to 2 with Autorun off leaves restart
                // false. The new settings are stored, but the open link stays on port 1 until the
                // next Start.
                restart = newSettings.Autorun;
            }
            else
            {
                // Nothing that affects the link changed, so only the stored settings are replaced
                // below.
                restart = false;
            }

            if (restart)
            {
                // Stop runs first, so CommunicationEnd closes the link that was opened with the
                // old values.
                Stop();
                // Stop runs while the old connection settings are still in place, and Start
                // afterwards reads the new ones through Init.
                _cashRegisterSettings = newSettings as CashRegisterSettings;
                _elzabCashRegisterSettings = newElzabCashRegisterSettings;
                Start();
            }

            else
            {

                // Without a restart the new values are only stored. A running connection keeps the
                // values that Init read at the last Start.
                _cashRegisterSettings = newSettings as CashRegisterSettings;
                _elzabCashRegisterSettings = newElzabCashRegisterSettings;
            }

            // The outer string.Format has already filled in the values, so InfoFormat receives
            // finished text without placeholders.
            PluginContext.Log.InfoFormat(string.Format("{0} :: Device: '{1} ({2})' was setup",
                                                        MethodBase.GetCurrentMethod().Name, DeviceName, _deviceId));

            // The baud rate is logged by its Label, which is the value Init parses, while the
            // restart check compares choices by Name. An IP port of 0 is logged as empty text, and
            // so is a null port.
            PluginContext.Log.InfoFormat("Device Settings :: Connection type: " +
                (_elzabCashRegisterSettings.DeviceConnectionChoiceSetting.Values?.FirstOrDefault(x => x.IsDefault)?.Name ?? string.Empty) +
                string.Format(", COM Port: {0}, Baud Rate: {1}", _elzabCashRegisterSettings.ComPortSetting.Value, (_elzabCashRegisterSettings.ElzabCashRegisteCOMBaudRate.Values?.FirstOrDefault(x => x.IsDefault)?.Label ?? string.Empty)) +
                string.Format(", IP Address: {0}, IP Port: {1}", _elzabCashRegisterSettings.ElzabCashIPAddress.Value, _elzabCashRegisterSettings.ElzabCashIPPort.Value == 0 ? string.Empty : (object)_elzabCashRegisterSettings.ElzabCashIPPort.Value)
                );



            PluginHelpers.Debug(PluginContext.Log, MethodBase.GetCurrentMethod().Name + " :: finished.");
        }

        /// <summary>
        /// Performs plugin start.
        /// </summary>
        public void Start()
        {
            PluginHelpers.Debug(PluginContext.Log, MethodBase.GetCurrentMethod().Name + " :: started.");

            // While Init and OpenDevice run, GetDeviceInfo reports Starting, because it returns
            // _state as it stands.
            _state = State.Starting;

            try
            {
                // Init must come before OpenDevice, because OpenDevice reads only the fields that
                // Init fills (_isCom, _comPort, _baudRate, _ipAddress, _ipPort) and never the
                // settings object.
                Init();
                OpenDevice();
                // OpenDevice already throws when the code is nonzero, so this branch guards a
                // stale _errorCode that may be left from an earlier command.
                if (_errorCode != SUCCESSFUL_RESULT)
                {

                    // The code is turned into readable text in the shared _errorMessage buffer for
                    // the log line below.
                    ElzabDR.pErrMessage(_errorCode, _errorMessage);
                    PluginContext.Log.InfoFormat(string.Format("{0} :: Device: {1} ({2}) wasn't started.",
                        MethodBase.GetCurrentMethod().Name, DeviceName, DeviceId));
                    PluginContext.Log.Error($"{MethodBase.GetCurrentMethod().Name} ::Connection failed.: Error code - {_errorMessage}");
                    _state = State.Stopped;
                    Stop();
                    // DeviceNotStartedException derives from DeviceException, so this throw is
                    // caught by the first catch below. That catch logs again, sets Error, calls
                    // Stop a second time and throws a new exception with ", error : " and this
                    // message appended.
                    throw new DeviceNotStartedException(Resource.ResourceManager.GetString("ConnectionFailedString", CultureInfo.CurrentCulture));
                }
                // Started is reached only when Init and OpenDevice both return without an
                // exception.
                _state = State.Started;
                PluginContext.Log.Info(String.Format("{0} :: Device: {1} ({2}) was started",
                    MethodBase.GetCurrentMethod().Name, DeviceName, DeviceId));
            }
            catch (DeviceException ex)
            {
                // A DeviceNotStartedException thrown by OpenDevice lands here, and OpenDevice has
                // already called Stop before throwing it.
                PluginContext.Log.Error($"{MethodBase.GetCurrentMethod().Name}: {DeviceName} ({DeviceId}) was stopped, because printer couldn't be open.");
                ElzabDR.pErrMessage(_errorCode, _errorMessage);
                PluginContext.Log.InfoFormat(string.Format("{0} :: Device: {1} ({2}) wasn't started.",
                    MethodBase.GetCurrentMethod().Name, DeviceName, DeviceId));
                PluginContext.Log.Error($"{MethodBase.GetCurrentMethod().Name} ::Connection failed.: Error code - {_errorMessage}");
                // Stop, called next, sets the state back to Stopped when CommunicationEnd does not
                // throw. Error therefore remains only when ending communication fails as well.
                _state = State.Error;
                Stop();
                // A new exception replaces the caught one, so the caller sees the resource text
                // followed by ", error : " and the original message, and not the original stack
                // trace.
                throw new DeviceNotStartedException(Resource.ResourceManager.GetString("ConnectionFailedString", CultureInfo.CurrentCulture) + ", error : " + ex.Message);
            }
            catch (Exception ex)
            {
                // Reached for non-device exceptions, such as a FormatException or
                // ArgumentNullException from the Int32.Parse calls, or an error from
                // IPAddress.Parse on a bad or null address.
                PluginContext.Log.Error($"{MethodBase.GetCurrentMethod().Name}: {DeviceName} ({DeviceId}) internal error.");
                PluginContext.Log.Error(ex.Message ?? "");
                _state = State.Error;
                Stop();
                throw new DeviceNotStartedException(Resource.ResourceManager.GetString("ConnectionFailedString", CultureInfo.CurrentCulture) + ", error : " + ex.Message);
            }
        }

        private void Init()
        {
            // The baud rate is the Label of the choice marked IsDefault. With no default, or with
            // null Values, it is null, and Int32.Parse in OpenDevice then throws
            // ArgumentNullException rather than FormatException.
            _baudRate = _elzabCashRegisterSettings.ElzabCashRegisteCOMBaudRate.Values
                                             ?.Where(x => x.IsDefault)
                                             .FirstOrDefault()
                                             ?.Label;
            // A connection choice named exactly "COM" selects the serial port; anything else,
            // including no choice, selects TCP/IP.
            _isCom = _elzabCashRegisterSettings.DeviceConnectionChoiceSetting.Values
                                             ?.Where(x => x.IsDefault)
                                             .FirstOrDefault()
                                             ?.Name == "COM";
            // The port is stored as text and parsed back in OpenDevice. In the example host, port
            // 1 becomes "1".
            _comPort = _elzabCashRegisterSettings.ComPortSetting.Value.ToString();
            // The address is kept as text and parsed only when a TCP/IP connection is opened, so a
            // bad address does no harm while COM is chosen.
            _ipAddress = _elzabCashRegisterSettings.ElzabCashIPAddress.Value;
            // A missing port becomes 0.
            _ipPort = (int)(_elzabCashRegisterSettings.ElzabCashIPPort.Value ?? 0);
        }

        /// <summary>
        /// Opens Cash Register device by specified connection type indicator.
        /// </summary>
        private void OpenDevice()
        {
            PluginContext.Log.InfoFormat(MethodBase.GetCurrentMethod().Name + " :: started");
            if (_isCom)
            {
                PluginContext.Log.Info(MethodBase.GetCurrentMethod().Name + " :: Connecting by COM to " + _comPort + ", baud is " + _baudRate);
                // These parse calls throw FormatException on an empty or non-numeric value. Start
                // catches it, sets the state to Error and reports a start failure.
                var port = Int32.Parse(_comPort);
                var baudRate = Int32.Parse(_baudRate);
                var timeout = DEFAULT_TIMEOUT;
                // Port, baud rate and timeout are passed as plain integers. For example, "9600"
                // becomes 9600.
                FiscalCommand(() => ElzabDR.CommunicationInit(port, baudRate, timeout));
            }
            else
            {
                PluginContext.Log.Info($"{MethodBase.GetCurrentMethod().Name} :: Connecting by TCP/IP to {_ipAddress}:{_ipPort}");
                // The address (dotted, or one plain integer) goes as one integer, its first octet highest.
                _errorCode = ElzabDR.CommunicationInit(IPAddress.NetworkToHostOrder(BitConverter.ToInt32(IPAddress.Parse(_ipAddress).GetAddressBytes(), 0)), _ipPort, DEFAULT_TIMEOUT);
            }

            // On the TCP/IP path, _errorCode holds the return value of CommunicationInit, assigned
            // directly just above.
            if (_errorCode != SUCCESSFUL_RESULT)
            {
                ElzabDR.pErrMessage(_errorCode, _errorMessage);
                PluginContext.Log.Error($"{MethodBase.GetCurrentMethod().Name} ::Connection failed.: Error code - {_errorMessage}");
                // Stop runs here before the throw, and Start's DeviceException handler calls Stop
                // again, so a failed open ends communication twice.
                Stop();
                throw new DeviceNotStartedException(Resource.ResourceManager.GetString("ConnectionFailedString", CultureInfo.CurrentCulture));
            }

            // string.Format fills in only the method name and writes "{0}" and "{1}" back into the
            // text. InfoFormat then puts DeviceName and _deviceId into those two places.
            PluginContext.Log.InfoFormat(string.Format("{0} :: Device: {1} ({2}) was opened",
                MethodBase.GetCurrentMethod().Name, "{0}", "{1}"), DeviceName, _deviceId);

            PluginContext.Log.Info(MethodBase.GetCurrentMethod().Name + " :: finished.");
        }

        /// <summary>
        /// Performs stop method.
        /// </summary>
        public void Stop()
        {
            // Called from Setup on restart, from every failure path of Start and OpenDevice, and
            // from RemoveDevice, so it must tolerate a link that was never opened.
            PluginHelpers.Debug(PluginContext.Log, MethodBase.GetCurrentMethod().Name + " :: started.");
            try
            {
                // Also called when the connection was never opened. A failure here sets the state
                // to Error and is not rethrown.
                ElzabDR.CommunicationEnd();
                PluginContext.Log.Info(String.Format("{0} :: Device: {1} ({2}) was stopped",
                    MethodBase.GetCurrentMethod().Name, DeviceName, _deviceId));

                // Stopped is set whenever CommunicationEnd returns without throwing. Its return
                // value is not checked.
                _state = State.Stopped;
            }
            catch (DeviceException ex)
            {
                PluginContext.Log.Error($"{MethodBase.GetCurrentMethod().Name}: {DeviceName} ({DeviceId}) was stopped, because printer couldn't be open.");
                // _errorCode still holds the code of the last earlier command, because
                // CommunicationEnd's result is never stored in it.
                ElzabDR.pErrMessage(_errorCode, _errorMessage);
                PluginContext.Log.Error($"{MethodBase.GetCurrentMethod().Name} :: Error code - {_errorMessage}");
                PluginContext.Log.Error(ex.Message ?? "");
                _state = State.Error;
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error($"{MethodBase.GetCurrentMethod().Name}: {DeviceName} ({DeviceId}) internal error.");
                ElzabDR.pErrMessage(_errorCode, _errorMessage);
                PluginContext.Log.Error($"{MethodBase.GetCurrentMethod().Name} :: Error code - {_errorMessage}");
                PluginContext.Log.Error(ex.Message ?? "");
                _state = State.Error;
            }
            PluginHelpers.Debug(PluginContext.Log, MethodBase.GetCurrentMethod().Name + " :: finished.");
        }
    }
}
