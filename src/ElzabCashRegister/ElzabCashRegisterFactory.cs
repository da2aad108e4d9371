/*
 * Builds the Elzab cash register device factory. The constructor builds the default settings once.
 * `Create` then hands out a new register object for each device id, and each one shares the
 * injected `NipManager`. The defaults are collected from every public static field of
 * `ElzabCashRegisterSettings` by reflection. To these the factory adds a symbols-per-row number
 * setting, a one-value OFD choice, payment types read from the `PaymentMode` enum and a fixed
 * table of seven tax items.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Windows;
using Brarovo.Front.Api.Data.Device.Results;
using Brarovo.Front.Api.Data.Device.Settings;
using Brarovo.Front.Api.Devices;
using Brarovo.Front.Api.ElzabCashRegister.ElzabCashRegisters;
using Brarovo.Front.Api.ElzabCashRegisterPlugin.Enums;
using Brarovo.Front.Api.ElzabCashRegisterPlugin.Helpers;
using Resource = Brarovo.Front.Api.ElzabCashRegisterPlugin.Resourses.Resource;

namespace Brarovo.Front.Api.ElzabCashRegister
{
	internal sealed class ElzabCashRegisterFactory : ICashRegisterFactory
	{
		#region Identifiers

		private const string _cashRegisterName = "Elzab Cash Register Driver";

		public string FactoryCode => _cashRegisterName;
		public string Description => _cashRegisterName;

		#endregion

		/// <summary>
		/// Passed unchanged to each register that `Create` builds, so all devices from this factory
		/// use the same instance.
		/// </summary>
		private readonly NipManager _nipManager;

		#region Constructors

		public ElzabCashRegisterFactory(NipManager nipManager)
		{
			// `InitDefaultDeviceSettings` reads only the constant-backed `FactoryCode` and
			// `Description`, so it does not depend on `_nipManager` being assigned first.
			DefaultDeviceSettings = InitDefaultDeviceSettings();
			_nipManager = nipManager;
		}

		#endregion

		#region ICashRegisterFactory members

		/// <summary>
		/// Создает устройство и возвращает его интерфейс.
		/// </summary>
		/// <param name="settings">Параметры устройства.</param>
		public ICashRegister Create(Guid deviceId, CashRegisterSettings settings)
		{
			// Only `settings` is checked; `deviceId` may be `Guid.Empty`, and the stored
			// `_nipManager` is passed on as it is.
			if (settings == null)
				throw new ArgumentNullException(nameof(settings));

			return new ElzabCashRegisters.ElzabCashRegister(deviceId, settings, _nipManager);
		}

		public DeviceSettings DefaultDeviceSettings { get; }

		#endregion

		/// <summary>
		/// Symbols per row defaults to 42 and is limited to the range 10 to 100 as an integer. The
		/// two labels come from the resource manager in the current UI culture.
		/// </summary>
		private CashRegisterSettings InitDefaultDeviceSettings()
		{
			var font0Width = 42;
			var maxFont0Width = 100;
			var minFont0Width = 10;

			var devSetting = new CashRegisterSettings
			{
				FactoryCode = FactoryCode,
				Description = Description,
				FriendlyName = FactoryCode,
				Settings = new List<DeviceSetting>(from info in typeof(ElzabCashRegisterSettings).GetFields(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static) select (DeviceSetting)info.GetValue(null)),
				Font0Width = new DeviceNumberSetting
				{
					Name = nameof(CashRegisterSettings.Font0Width),
					Value = font0Width,
					Label = Resource.ResourceManager.GetString("SymbolsPerRowString", System.Globalization.CultureInfo.CurrentCulture),
					MaxValue = maxFont0Width,
					MinValue = minFont0Width,
					SettingKind = DeviceNumberSettingKind.Integer
				},
				OfdProtocolVersion = new DeviceCustomEnumSetting
				{
					Name = nameof(CashRegisterSettings.OfdProtocolVersion),
					Label = Resource.ResourceManager.GetString("OfdString", System.Globalization.CultureInfo.CurrentCulture),
					Values = new List<DeviceCustomEnumSettingValue>
					{
						new DeviceCustomEnumSettingValue
						{
							Name = string.Empty,
							IsDefault = true,
							Label = Resource.ResourceManager.GetString("OfdString", System.Globalization.CultureInfo.CurrentCulture)
						}
					}
				},
			};

			devSetting.FiscalRegisterPaymentTypes = GetPaymentTypes();
			devSetting.FiscalRegisterTaxItems = GetTaxes();

			return devSetting;
		}

		/// <summary>
		/// Возвращает типы платежей
		/// </summary>
		private List<FiscalRegisterPaymentType> GetPaymentTypes()
		{
			var list = new List<FiscalRegisterPaymentType>();

			// Each enum member name is parsed back to its value. `Id` becomes the numeric value as
			// text and `Name` the member name, so a member with value 3 gives `Id` "3".
			foreach (var enumName in Enum.GetNames(typeof(ElzabCashRegisterPlugin.ElzabCashRegisterTypes.PaymentMode)))
			{
				Enum.TryParse(enumName, out ElzabCashRegisterPlugin.ElzabCashRegisterTypes.PaymentMode pm);

				list.Add(new FiscalRegisterPaymentType
				{
					Id = ((int)pm).ToString(),
					Name = pm.ToString()
				});
			}

			return list;
		}

		/// <summary>
		///  Возвращает список налоговых ставок
		/// </summary>
		private List<FiscalRegisterTaxItem> GetTaxes()
		{
			// Ids run "1" to "7" in table order, and each item's label combines a letter with the
			// percent from `GetTaxesPercent`.
			var list = new List<FiscalRegisterTaxItem>()
			{ 
				new FiscalRegisterTaxItem("1", true, false, GetTaxesPercent(VATPerc.A), $"A - {GetTaxesPercent(VATPerc.A)}%"),
				new FiscalRegisterTaxItem("2", true, false, GetTaxesPercent(VATPerc.B), $"B - {GetTaxesPercent(VATPerc.B)}%"),
				new FiscalRegisterTaxItem("3", true, false, GetTaxesPercent(VATPerc.C), $"C - {GetTaxesPercent(VATPerc.C)}%"),
				new FiscalRegisterTaxItem("4", true, false, GetTaxesPercent(VATPerc.D), $"D - {GetTaxesPercent(VATPerc.D)}%"),
				new FiscalRegisterTaxItem("5", true, false, GetTaxesPercent(VATPerc.D), "E - extempted"),
				new FiscalRegisterTaxItem("6", true, false, GetTaxesPercent(VATPerc.D), $"F - {GetTaxesPercent(VATPerc.D)}%"),
				new FiscalRegisterTaxItem("7", true, false, GetTaxesPercent(VATPerc.D), $"G - {GetTaxesPercent(VATPerc.D)}%")
			};

			return list;
		}

		/// <summary>
		/// Возвращает процент
		/// </summary>
		private decimal GetTaxesPercent(VATPerc vatPerc)
		{
			try
			{
				return (decimal)(int)vatPerc / 100;
			}
			catch
			{
				return 0;
			}
		}
	}
}
