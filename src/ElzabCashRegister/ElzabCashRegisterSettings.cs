/*
 * Holds the Elzab-specific device settings in two layers. Public static `Default…` fields describe
 * each setting's name, label, range and default value; the factory gathers them by reflection as
 * the initial setting list. Instance properties look up the current value in a supplied
 * `CashRegisterSettings` by matching `Name` against the same strings, so each default's `Name`
 * must equal its property's lookup key.
 */
using System.Collections.Generic;
using System.Linq;
using Brarovo.Front.Api.Data.Device.Results;
using Brarovo.Front.Api.Data.Device.Settings;
using Brarovo.Front.Api.ElzabCashRegister.Helpers;
using Resourses = Brarovo.Front.Api.ElzabCashRegisterPlugin.Resourses;

namespace Brarovo.Front.Api.ElzabCashRegister
{
	internal sealed class ElzabCashRegisterSettings
	{
		/// <summary>
		/// Each instance reads the settings it was constructed with.
		/// </summary>
		internal readonly CashRegisterSettings _deviceSettings = null;

		#region Letterhead

		/// <summary>
		/// Offers a single choice between "COM" and "TCP/IP", with COM as the default.
		/// </summary>
		public static readonly DeviceCustomEnumSetting DefaultDeviceConnectionChoiceSetting = new DeviceCustomEnumSetting
		{
			Name = nameof(DeviceConnectionChoiceSetting),
			Label = Resourses.Resource.ConnectionTypeString,
			IsList = false,
			Values = new List<DeviceCustomEnumSettingValue>
			{
				new DeviceCustomEnumSettingValue { Name = "COM", IsDefault = true, Label = "COM" },
				new DeviceCustomEnumSettingValue { Name = "TCP/IP", IsDefault = false, Label = "TCP/IP" }

			}
		};

		/// <summary>
		/// No `Value` is given, so the port number starts at the type's default; the allowed range
		/// is 0 to 99.
		/// </summary>
		public static readonly DeviceNumberSetting DefaultComPortSetting = new DeviceNumberSetting
		{
			Name = nameof(ComPortSetting),
			Label = Resourses.Resource.COMPortNumberString,
			MinValue = default(decimal),
			MaxValue = 99,
			SettingKind = DeviceNumberSettingKind.Integer
		};

		public static readonly DeviceBooleanSetting DefaultInvoiceModeEnabled = new DeviceBooleanSetting
		{
			Name = nameof(InvoiceModeEnabled),
			Value = true,
			Label = Resourses.Resource.InvoiceModeEnabled
		};

		/// <summary>
		/// Uses a literal name because the matching property is called `SendNipDocumentToKsef`,
		/// whose `nameof` would give a different key; `SendNipDocumentToKsef` must keep looking up
		/// this same literal.
		/// </summary>
		public static readonly DeviceBooleanSetting DefaultSendNIPDocumentToKSeF = new DeviceBooleanSetting
		{
			Name = "SendNIPDocumentToKSeF",
			Label = Resourses.Resource.SendNIPDocumentToKSeF,
			Value = false
		};

		public static readonly DeviceBooleanSetting DefaultShowPrintCashierName = new DeviceBooleanSetting
		{
			Name = nameof(PrintCashierName),
			Value = true,
			Label = Resourses.Resource.PrintCashierName
		};

		public ElzabCashRegisterSettings(CashRegisterSettings settings)
		{
			_deviceSettings = settings;
		}

		/// <summary>
		/// This throws if the instance was constructed with null settings.
		/// </summary>
		public List<FiscalRegisterTaxItem> FiscalRegisterTaxItems => _deviceSettings.FiscalRegisterTaxItems;

		#endregion

		#region ElzabCash

		/// <summary>
		/// The values are built once, when the type initializes, from the `BaudRate` enum through
		/// `GetBaudrates`.
		/// </summary>
		public static readonly DeviceCustomEnumSetting DefaultListCOMBaudRate = new DeviceCustomEnumSetting
		{
			Name = nameof(ElzabCashRegisteCOMBaudRate),
			Label = Resourses.Resource.BaudRate,
			IsList = true,
			Values = PluginDefaultHelpers.GetBaudrates()
		};

		public static readonly DeviceStringSetting DefaultElzabCashIPAddressSetting = new DeviceStringSetting
		{
			Name = nameof(ElzabCashIPAddress),
			Label = Resourses.Resource.IPAddressString,
			Value = string.Empty,
			MaxLength = 50
		};
		/// <summary>
		/// The range 0 to 65535 covers every TCP port number; no default port is set.
		/// </summary>
		public static readonly DeviceNumberSetting DefaultElzabCashIPPortSetting = new DeviceNumberSetting
		{
			Name = nameof(ElzabCashIPPort),
			Label = Resourses.Resource.IPPortString,
			MinValue = default(decimal),
			MaxValue = 65535,
			SettingKind = DeviceNumberSettingKind.Integer
		};
		/// <summary>
		/// Invoice copies default to 0 and are limited to 0 to 9.
		/// </summary>
		public static readonly DeviceNumberSetting DefaultInvoiceCopiesCount = new DeviceNumberSetting
		{
			Name = nameof(InvoiceCopiesCounts),
			Value = default(decimal),
			Label = Resourses.Resource.InvoiceCopiesCountText,
			MaxValue = 9,
			MinValue = default(decimal),
			SettingKind = DeviceNumberSettingKind.Integer
		};
		public static readonly DeviceBooleanSetting DefaultIsInvoiceOfficeSetting = new DeviceBooleanSetting
		{
			Name = nameof(IsInvoiceOfficeSetting),
			Value = true,
			Label = Resourses.Resource.InvoiceOfficeSetting
		};
		public static readonly DeviceBooleanSetting DefaultShowContainerMessage = new DeviceBooleanSetting()
		{
			Name = nameof(ShowContainerMessage),
			Value = false,
			Label = Resourses.Resource.ShowContainerMessage
		};
		/// <summary>
		/// Payment is due 14 by default, within a range of 0 to 30.
		/// </summary>
		public static readonly DeviceNumberSetting DefaultInvoicePaymentDueDate = new DeviceNumberSetting
		{
			Name = nameof(InvoicePaymentDueDate),
			Value = 14,
			Label = Resourses.Resource.InvoicePaymentDueDate,
			MaxValue = 30,
			MinValue = default(decimal),
			SettingKind = DeviceNumberSettingKind.Integer
		};
		/// <summary>
		/// The payment type names are read once, during static initialization. Payment types added
		/// later do not appear until the type loads again, for example in a new process.
		/// </summary>
		public static readonly DeviceCustomEnumSetting DefaultPaymentTypeWithDueDateSetting = new DeviceCustomEnumSetting
		{
			Name = nameof(PaymentTypeWithDueDateSetting),
			Label = Resourses.Resource.PaymentTypeWithDueDateSetting,
			IsList = true,
			Values = GetListDeviceCustomEnumSettingValue()
		};

		#region elements

		/// <summary>
		/// Returns the first setting whose `Name` matches, or null when none does. A match of
		/// another setting type throws `InvalidCastException`, and null `_deviceSettings` or a null
		/// `Settings` list throws `NullReferenceException`.
		/// </summary>
		private T GetSetting<T>(string name) where T : DeviceSetting
		{
			return (T)_deviceSettings.Settings.FirstOrDefault(setting => setting.Name == name);
		}

		public DeviceCustomEnumSetting DeviceConnectionChoiceSetting => GetSetting<DeviceCustomEnumSetting>(nameof(DeviceConnectionChoiceSetting));
		public DeviceNumberSetting ComPortSetting => GetSetting<DeviceNumberSetting>(nameof(ComPortSetting));
		public DeviceBooleanSetting InvoiceModeEnabled => GetSetting<DeviceBooleanSetting>(nameof(InvoiceModeEnabled));
		public DeviceBooleanSetting SendNipDocumentToKsef => GetSetting<DeviceBooleanSetting>("SendNIPDocumentToKSeF");
		public DeviceBooleanSetting PrintCashierName => GetSetting<DeviceBooleanSetting>(nameof(PrintCashierName));

		public DeviceCustomEnumSetting ElzabCashRegisteCOMBaudRate => GetSetting<DeviceCustomEnumSetting>(nameof(ElzabCashRegisteCOMBaudRate));
		public DeviceStringSetting ElzabCashIPAddress => GetSetting<DeviceStringSetting>(nameof(ElzabCashIPAddress));
		public DeviceNumberSetting ElzabCashIPPort => GetSetting<DeviceNumberSetting>(nameof(ElzabCashIPPort));
		public DeviceNumberSetting InvoiceCopiesCounts => GetSetting<DeviceNumberSetting>(nameof(InvoiceCopiesCounts));
		public DeviceBooleanSetting IsInvoiceOfficeSetting => GetSetting<DeviceBooleanSetting>(nameof(IsInvoiceOfficeSetting));
		public DeviceBooleanSetting ShowContainerMessage => GetSetting<DeviceBooleanSetting>(nameof(ShowContainerMessage));
		public DeviceNumberSetting InvoicePaymentDueDate => GetSetting<DeviceNumberSetting>(nameof(InvoicePaymentDueDate));
		public DeviceCustomEnumSetting PaymentTypeWithDueDateSetting => GetSetting<DeviceCustomEnumSetting>(nameof(PaymentTypeWithDueDateSetting));

		private static List<DeviceCustomEnumSettingValue> GetListDeviceCustomEnumSettingValue()
		{
			var listDeviceCustomEnumSettingValues = new List<DeviceCustomEnumSettingValue>();

			// A null payment type still adds an entry, with null `Name` and `Label` because of the
			// null-conditional access.
			foreach (var paymentType in PluginContext.Operations.GetPaymentTypes())
			{
				var deviceCustomEnumSettingValue = new DeviceCustomEnumSettingValue
				{
					Name = paymentType?.Name,
					IsDefault = false,
					Label = paymentType?.Name
				};

				listDeviceCustomEnumSettingValues.Add(deviceCustomEnumSettingValue);
			}

			return listDeviceCustomEnumSettingValues;
		}

		#endregion

		#endregion
	}
}
