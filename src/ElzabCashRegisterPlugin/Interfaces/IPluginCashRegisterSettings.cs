using Brarovo.Front.Api.Data.Device.Settings;
using System;

namespace Brarovo.Front.Api.ElzabCashRegisterPlugin.Interfaces
{

	internal interface IPluginCashRegisterSettings
	{
		//Основные настройки кассового аппарата
		DeviceNumberSetting ComPortSetting { get; }
		/// <summary>
		/// Chooses whether the register is reached by IP address and port or by COM port.
		/// </summary>
		DeviceCustomEnumSetting DeviceConnectionChoiceSetting { get; } // настройки IP/COM
		Guid DeviceId { get; }
		DeviceSettings DeviceSettings { get; } // Настроки устройства
		DeviceStringSetting ElzabCashIPAddress { get; } // Установки IP-адреса кассового аппарата
		DeviceNumberSetting ElzabCashIPPort { get; } // Установки IP-порта кассового аппарата
		DeviceCustomEnumSetting ElzabCashRegisteCOMBaudRate { get; } //Сокрость COM соединения
		/// <summary>
		/// Number of invoice copies to print when invoice mode is enabled.
		/// </summary>
		DeviceNumberSetting InvoiceCopiesCounts { get; }
		DeviceBooleanSetting InvoiceModeEnabled { get; } //Режим накладной
		/// <summary>
		/// Payment due term printed on invoices issued in invoice mode.
		/// </summary>
		DeviceNumberSetting InvoicePaymentDueDate { get; } //Срок оплаты для накладной
		DeviceBooleanSetting IsInvoiceOfficeSetting { get; } // Печать официальной накладной
		DeviceCustomEnumSetting PaymentTypeWithDueDateSetting { get; } //Тип оплаты для срочных накладных
		DeviceBooleanSetting PrintCashierName { get; } // печать имени кассира
		DeviceBooleanSetting SendNipDocumentToKsef { get; } // Отправка документа в КСЕФ
		DeviceBooleanSetting ShowContainerMessage { get; } // Показывать сообщение о контейнерах

		/// <summary>
		/// Raised with the new value when sending tax number documents to the e-invoicing system is
		/// switched on or off.
		/// </summary>
		event EventHandler<bool> SendNipDocumentToKsefChanged;

		CashRegisterSettings GetDefaultDeviceSettings();

		/// <summary>
		/// Replaces the stored settings with the ones passed in.
		/// </summary>
		void Update(DeviceSettings settings);

		void UpdateDeviceId(Guid newDeviceId);
	}
}
