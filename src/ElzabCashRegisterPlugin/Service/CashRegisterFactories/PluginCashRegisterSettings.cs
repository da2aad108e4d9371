using Brarovo.Front.Api.Data.Device.Results;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Brarovo.Front.Api.Data.Device.Settings;
using Brarovo.Front.Api.UI;
using Brarovo.Front.Api.ElzabCashRegisterPlugin.Service.Project;
using Brarovo.Front.Api.ElzabCashRegisterPlugin.Helpers;
using Brarovo.Front.Api.ElzabCashRegisterPlugin.Resourses;
using Brarovo.Front.Api.ElzabCashRegisterPlugin.Extensions;
using Brarovo.Front.Api.ElzabCashRegisterPlugin.Interfaces;
using Brarovo.Front.Api.ElzabCashRegisterPlugin.Enums;
using Brarovo.Front.Api.Data.Payments;

namespace Brarovo.Front.Api.ElzabCashRegisterPlugin.Service.CashRegisterFactories
{
    /// <summary>
    /// Параметры касового аппарата для определенной системы
    /// </summary>
    internal sealed class PluginCashRegisterSettings : IPluginCashRegisterSettings
    {
        /// <summary>
        /// Параметры кассового аппарата для плагина
        /// </summary>
        public DeviceSettings DeviceSettings { get; private set; }
        /// <summary>
        /// Идентификатор устройства плагина
        /// </summary>
        public Guid DeviceId { get; private set; }
        /// <summary>
        /// Логгер
        /// </summary>
        private readonly ILog _log;
        /// <summary>
        /// Событие изменения настройки для работы с документами и КСЕФ
        /// </summary>
        public event EventHandler<bool> SendNipDocumentToKsefChanged = (c, e) => { };
        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="pluginContext"></param>
        public PluginCashRegisterSettings(IPluginContextWrapper pluginContext)
        {
            // The static Default* fields are set up before this constructor runs, so the
            // reflection in GetDefaultDeviceSettings finds them filled in. Nothing in that method
            // uses _log, which is why it is safe to assign _log afterwards.
            DeviceSettings = GetDefaultDeviceSettings();
            _log = pluginContext.Log;
        }

        /// <summary>
        /// Обновление параметров устройства
        /// </summary>
        /// <param name="settings"></param>
        public void Update(DeviceSettings settings)
        {
            _log.StartMethod("settings is", settings);
            // Read the flag before DeviceSettings is replaced, so the old and new values can be
            // compared. The incoming settings must contain a setting named
            // "SendNIPDocumentToKSeF". Otherwise GetSetting returns null and reading Value throws.
            var previousSendNipDocumentToKsef = SendNipDocumentToKsef.Value;
            DeviceSettings = settings;
            // The event is raised only after DeviceSettings has been swapped, so handlers that
            // read this object see the new settings. Updating with the same flag value raises
            // nothing.
            NotifyIfChanged(previousSendNipDocumentToKsef, SendNipDocumentToKsef.Value, SendNipDocumentToKsefChanged);
            _log.FinishMethod("");
        }
        /// <summary>
        /// Уведомление об изменении значения
        /// </summary>
        /// <param name="handler"></param>
        private void NotifyIfChanged(bool previousValue, bool currentValue, EventHandler<bool> handler)
        {
            _log.StartMethod($"previousValue is {previousValue}. currentValue is {currentValue}. handler {handler?.Method?.Name}");
            // Handlers are told only about real changes, never about a repeated value.
            if (previousValue != currentValue)
            {
                _log.DebugInfo("Value changed, invoking handler");
                // The event starts with an empty handler, so it is never null here unless every
                // handler is removed along with that one.
                handler?.Invoke(this, currentValue);
            }
            _log.FinishMethod("");
        }
        /// <summary>
        /// Обновление идентификатора устройства
        /// </summary>
        /// <param name="newDeviceId"></param>
        public void UpdateDeviceId(Guid newDeviceId)
        {
            _log.StartMethod("newDeviceId is", newDeviceId);
            // Only the stored id changes here. The settings are left as they are.
            DeviceId = newDeviceId;
            _log.FinishMethod("");
        }
        /// <summary>
        /// Состояние по умолчанию
        /// </summary>
        /// <returns></returns>
        public CashRegisterSettings GetDefaultDeviceSettings()
        {
            // Characters per printed row: default 42, allowed from 10 to 100.
            var symbolsPerRow = 42;
            var maxSymbolsPerRow = 100;
            var minSymbolsPerRow = 10;
            var result = new CashRegisterSettings
            {
                FactoryCode = GlobalConst.NamePlugin,
                Description = GlobalConst.NamePlugin,
                FriendlyName = GlobalConst.NamePlugin,
                Settings = typeof(PluginCashRegisterSettings).GetFields(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static)
                    .Select(info => (DeviceSetting)info.GetValue(null)).ToList(),
                Font0Width = new DeviceNumberSetting()
                {
                    Name = "Font0Width",
                    Value = symbolsPerRow,
                    Label = Resource.ResourceManager.GetString("SymbolsPerRowString", CultureInfo.CurrentCulture),
                    MaxValue = maxSymbolsPerRow,
                    MinValue = minSymbolsPerRow,
                    SettingKind = DeviceNumberSettingKind.Base,
                },
                OfdProtocolVersion = new DeviceCustomEnumSetting()
                {
                    Name = "OfdProtocolVersion",
                    Label = Resource.ResourceManager.GetString("OfdString", CultureInfo.CurrentCulture),
                    Values = new List<DeviceCustomEnumSettingValue>()
                    {
                        new DeviceCustomEnumSettingValue()
                        {
                            Name = "",
                            IsDefault = true,
                            Label = Resource.ResourceManager.GetString("OfdString", CultureInfo.CurrentCulture)
                        }
                    }
                },
                FiscalRegisterPaymentTypes = GetPaymentTypes(),
                FiscalRegisterTaxItems = GetTaxes(),
            };
            // Settings comes from every public static field of this class, so each such field must
            // be a DeviceSetting or the cast in the Select throws. Adding a new public static
            // field adds a setting to the device form.
            return result;
        }
        /// <summary>
        /// Выбор типа интерфейса подключения т.е: COM или IP
        /// </summary>
        public DeviceCustomEnumSetting DeviceConnectionChoiceSetting => GetSetting<DeviceCustomEnumSetting>("DeviceConnectionChoiceSetting");
        /// <summary>
        /// Номер COM порта, по которому осуществляется обмен данными с ККМ
        /// </summary>
        public DeviceNumberSetting ComPortSetting => GetSetting<DeviceNumberSetting>("ComPortSetting");
        /// <summary>
        /// Режим ккт с печатью счетов
        /// </summary>
        public DeviceBooleanSetting InvoiceModeEnabled => GetSetting<DeviceBooleanSetting>("InvoiceModeEnabled");
        /// <summary>
        /// Отправлять документ в налоговую службу
        /// </summary>
        public DeviceBooleanSetting SendNipDocumentToKsef => GetSetting<DeviceBooleanSetting>("SendNIPDocumentToKSeF");
        /// <summary>
        /// Печатать имя кассира
        /// </summary>
        public DeviceBooleanSetting PrintCashierName => GetSetting<DeviceBooleanSetting>("PrintCashierName");
        /// <summary>
        /// Выбор скорости передачи в COM порт
        /// </summary>
        public DeviceCustomEnumSetting ElzabCashRegisteCOMBaudRate => GetSetting<DeviceCustomEnumSetting>("ElzabCashRegisteCOMBaudRate");
        /// <summary>
        /// IP-адрес ККМ по которому осуществляется обмен данными
        /// </summary>
        public DeviceStringSetting ElzabCashIPAddress => GetSetting<DeviceStringSetting>("ElzabCashIPAddress");
        /// <summary>
        /// TCP-IP port ККМ по которому осуществляется обмен данными
        /// </summary>
        public DeviceNumberSetting ElzabCashIPPort => GetSetting<DeviceNumberSetting>("ElzabCashIPPort");
        /// <summary>
        /// Метод устанавливает значение параметра «Количество копий» для счетов и квитанций.
        /// </summary>
        public DeviceNumberSetting InvoiceCopiesCounts => GetSetting<DeviceNumberSetting>("InvoiceCopiesCounts");
        /// <summary>
        /// Указание к странице печати, имеет ли принт офисный принтер: (Метод устанавливает значение параметра «Type» для обоих принтеров)
        /// </summary>
        public DeviceBooleanSetting IsInvoiceOfficeSetting => GetSetting<DeviceBooleanSetting>("IsInvoiceOfficeSetting");
        /// <summary>
        /// Вывод слов «Kaucja” на ККМ, когда чек отправлен в Фискалприлад
        /// </summary>
        public DeviceBooleanSetting ShowContainerMessage => GetSetting<DeviceBooleanSetting>("ShowContainerMessage");
        /// <summary>
        /// Количество дней до оплаты счета для Польши
        /// </summary>
        public DeviceNumberSetting InvoicePaymentDueDate => GetSetting<DeviceNumberSetting>("InvoicePaymentDueDate");
        /// <summary>
        /// Выбор формы оплаты, которой будет оформляться счет, если не выбрана форма оплаты наличными или банковской карточкой
        /// </summary>
        public DeviceCustomEnumSetting PaymentTypeWithDueDateSetting => GetSetting<DeviceCustomEnumSetting>("PaymentTypeWithDueDateSetting");
       
        /// <summary>
        /// Выбор типа интерфейса подключения т.е: COM или IP
        /// </summary>
        public static readonly DeviceCustomEnumSetting DefaultDeviceConnectionChoiceSetting = new DeviceCustomEnumSetting
        {
            Name = "DeviceConnectionChoiceSetting",
            Label = Resource.ConnectionTypeString,
            IsList = false,            
            Values = new List<DeviceCustomEnumSettingValue>
            {
                new DeviceCustomEnumSettingValue()
                {
                    // COM is the default connection. TCP/IP has to be chosen explicitly, and then
                    // the IP address and port settings apply.
                    Name = "COM",
                    IsDefault = true,
                    Label = "COM"
                },
                new DeviceCustomEnumSettingValue()
                {
                    Name = "TCP/IP",
                    IsDefault = false,
                    Label = "TCP/IP"
                },
            }
        };
        /// <summary>
        /// Номер COM порта, по которому осуществляется обмен данными с ККМ.
        /// </summary>
        public static readonly DeviceNumberSetting DefaultComPortSetting = new DeviceNumberSetting
        {
            Name = "ComPortSetting",
            Label = Resource.COMPortNumberString,
            MinValue = 0,
            MaxValue = 99,
            SettingKind = DeviceNumberSettingKind.Base
        };
        /// <summary>
        /// Режим ккт с печатью счетов.
        /// </summary>
        public static readonly DeviceBooleanSetting DefaultInvoiceModeEnabled = new DeviceBooleanSetting
        {
            Name = "InvoiceModeEnabled",
            Value = true,
            Label = Resource.InvoiceModeEnabled,
        };
        /// <summary>
        /// Отправлять документ в налоговую службу
        /// </summary>
        public static readonly DeviceBooleanSetting DefaultSendNIPDocumentToKSeF = new DeviceBooleanSetting
        {
            Name = "SendNIPDocumentToKSeF",
            Label = Resource.SendNIPDocumentToKSeF,
            Value = false
        };
        /// <summary>
        /// Печатать имя кассира
        /// </summary>
        public static readonly DeviceBooleanSetting DefaultShowPrintCashierName = new DeviceBooleanSetting
        {
            Name = "PrintCashierName",
            Value = true,
            Label = Resource.PrintCashierName            
        };
        /// <summary>
        /// Выбор скорости передачи в COM порт
        /// </summary>
        public static readonly DeviceCustomEnumSetting DefaultListCOMBaudRate = new DeviceCustomEnumSetting
        {
            Name = "ElzabCashRegisteCOMBaudRate",
            Label = Resource.BaudRate,
            IsList = true,
            Values = PluginDefaultHelpers.GetBaudrates()
        };
        /// <summary>
        /// IP-адрес ККМ по которому осуществляется обмен данными
        /// </summary>
        public static readonly DeviceStringSetting DefaultElzabCashIPAddressSetting = new DeviceStringSetting
        {
            Name = "ElzabCashIPAddress",
            Label = Resource.IPAddressString,
            Value = "",
            MaxLength = 50,
        };
        /// <summary>
        /// TCP-IP port ККМ по которому осуществляется обмен данными
        /// </summary>
        public static readonly DeviceNumberSetting DefaultElzabCashIPPortSetting = new DeviceNumberSetting
        {
            Name = "ElzabCashIPPort",
            Label = Resource.IPPortString,
            MinValue = 0,
            MaxValue = 65535,
            SettingKind = DeviceNumberSettingKind.Base,
        };
        /// <summary>
        /// Метод устанавливает значение параметра «Количество копий» для счетов и квитанций.
        /// </summary>
        public static readonly DeviceNumberSetting DefaultInvoiceCopiesCount = new DeviceNumberSetting
        {
            Name = "InvoiceCopiesCounts",
            Value = 0,
            Label = Resource.InvoiceCopiesCountText,
            MaxValue = 9,
            MinValue = 0,
            SettingKind = DeviceNumberSettingKind.Base,
        };
        /// <summary>
        /// Указание к странице печати, имеет ли принт офисный принтер: (Метод устанавливает значение параметра «Type» для обоих принтеров)
        /// </summary>
        public static readonly DeviceBooleanSetting DefaultIsInvoiceOfficeSetting = new DeviceBooleanSetting
        {
            Name = "IsInvoiceOfficeSetting",
            Value = true,
            Label = Resource.InvoiceOfficeSetting,
        };
        /// <summary>
        /// Вывод слов «Kaucja” на ККМ, когда чек отправлен в Фискалприлад
        /// </summary>
        public static readonly DeviceBooleanSetting DefaultShowContainerMessage = new DeviceBooleanSetting
        {
            Name = "ShowContainerMessage",
            Value = false,
            Label = Resource.ShowContainerMessage,
        };
        /// <summary>
        /// Количество дней до оплаты счета для Польши
        /// </summary>
        public static readonly DeviceNumberSetting DefaultInvoicePaymentDueDate = new DeviceNumberSetting
        {
            Name = "InvoicePaymentDueDate",
            Value = 14,
            Label = Resource.InvoicePaymentDueDate,
            MaxValue = 30,
            MinValue = 0,
            SettingKind = DeviceNumberSettingKind.Base,
        };
        /// <summary>
        /// Выбор формы оплаты, которой будет оформляться счет, если не выбрана форма оплаты наличными или банковской карточкой
        /// </summary>
        public static readonly DeviceCustomEnumSetting DefaultPaymentTypeWithDueDateSetting = new DeviceCustomEnumSetting
        {
            Name = "PaymentTypeWithDueDateSetting",
            Label = Resource.PaymentTypeWithDueDateSetting,
            IsList = true,
            Values = GetListDeviceCustomEnumSettingValue()
        };
        /// <summary>
        /// Получить список типов оплат
        /// </summary>
        /// <returns></returns>
        private static List<DeviceCustomEnumSettingValue> GetListDeviceCustomEnumSettingValue()
        {
            // Values follow the order of the payment types from the API. None is marked as
            // default.
            var deviceCustomEnumSettingValue = new List<DeviceCustomEnumSettingValue>();
            // This runs from a static field initializer, so it runs when the class is first
            // touched. PluginContext.Operations must be ready by then, or the type fails to
            // initialize and no instance can be built. A null entry gives a value with a null Name
            // and Label.
            foreach (IPaymentType paymentType in PluginContext.Operations.GetPaymentTypes())
            {
                var devicevalue = new DeviceCustomEnumSettingValue()
                {
                    Name = paymentType?.Name,
                    IsDefault = false,
                    Label = paymentType?.Name
                };
                deviceCustomEnumSettingValue.Add(devicevalue);
            }
            return deviceCustomEnumSettingValue;
        }
        /// <summary>
        /// Получить типы оплат по ККМ
        /// </summary>
        /// <returns></returns>
        private List<FiscalRegisterPaymentType> GetPaymentTypes()
        {
            var paymentTypes = new List<FiscalRegisterPaymentType>();
            // The list holds one entry per enum name, in declaration order. Id is the numeric
            // value as a string, so the fiscal register matches payments by number, not by name.
            var namePaymentModes = Enum.GetNames(typeof(PaymentMode));
            foreach (var namePaymentMode in namePaymentModes)
            {
                // The names come from the enum itself, so this parse always succeeds.
                Enum.TryParse(namePaymentMode, out PaymentMode value);
                // Falls back to the enum name when the resource has no text for the current UI
                // culture.
                var name = Resource.ResourceManager.GetString(value.ToString(), System.Globalization.CultureInfo.CurrentUICulture);
                if (string.IsNullOrEmpty(name))
                {
                    name = value.ToString();
                }
                // Every value of the enum is offered, whether or not it has a translation.
                paymentTypes.Add(new FiscalRegisterPaymentType()
                {
                    Id = ((int)value).ToString(),
                    Name = name,
                });
            }
            return paymentTypes;
        }
        /// <summary>
        /// Получить налоги по ККМ
        /// </summary>
        /// <returns></returns>
        private List<FiscalRegisterTaxItem> GetTaxes()
        {
            // Tax ids "1" to "7" follow the letters A to G. E, F and G reuse the D rate. E keeps
            // its fixed label instead of a percentage.
            return new List<FiscalRegisterTaxItem>(7)
            {
                new FiscalRegisterTaxItem("1", true, false, GetTaxesPercent(VATPerc.A), $"A - {GetTaxesPercent(VATPerc.A)}%"),
                new FiscalRegisterTaxItem("2", true, false, GetTaxesPercent(VATPerc.B), $"B - {GetTaxesPercent(VATPerc.B)}%"),
                new FiscalRegisterTaxItem("3", true, false, GetTaxesPercent(VATPerc.C), $"C - {GetTaxesPercent(VATPerc.C)}%"),
                new FiscalRegisterTaxItem("4", true, false, GetTaxesPercent(VATPerc.D), $"D - {GetTaxesPercent(VATPerc.D)}%"),
                new FiscalRegisterTaxItem("5", true, false, GetTaxesPercent(VATPerc.D), $"E - extempted"),
                new FiscalRegisterTaxItem("6", true, false, GetTaxesPercent(VATPerc.D), $"F - {GetTaxesPercent(VATPerc.D)}%"),
                new FiscalRegisterTaxItem("7", true, false, GetTaxesPercent(VATPerc.D), $"G - {GetTaxesPercent(VATPerc.D)}%"),
            };
        }
        /// <summary>
        /// Получить процент
        /// </summary>
        /// <param name="vatPerc">Процент</param>
        /// <returns></returns>
        private decimal GetTaxesPercent(VATPerc vatPerc)
        {
            try
            {
                // Casting to decimal before dividing keeps the fraction. For example, an
                // underlying value of 2300 gives 23, and 850 gives 8.5. Any exception yields a
                // rate of 0.
                return (decimal)(int)vatPerc / 100;
            }
            catch
            {
                return 0;
            }
        }
        /// <summary>
        /// Получить параметры по имени
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="name"></param>
        /// <returns></returns>
        private T GetSetting<T>(string name) where T : DeviceSetting
        {
            // Returns null when no setting has this name. A setting with the name but a different
            // type makes the cast throw. Names are matched exactly, with case, against the Name
            // given in the Default* fields. An example is "SendNIPDocumentToKSeF", which differs
            // in case from the property name.
            return (T)DeviceSettings.Settings.FirstOrDefault(setting => setting.Name == name);
        }
    }
}
