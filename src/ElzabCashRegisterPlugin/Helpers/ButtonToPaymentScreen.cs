using System;
using Brarovo.Front.Api.Data.Common;
using Brarovo.Front.Api.Data.Orders;
using Brarovo.Front.Api.Data.View;
using Brarovo.Front.Api.ElzabCashRegisterPlugin.Extensions;
using Brarovo.Front.Api.ElzabCashRegisterPlugin.Interfaces;
using Brarovo.Front.Api.ElzabCashRegisterPlugin.Resourses;
using Brarovo.Front.Api.UI;

namespace Brarovo.Front.Api.ElzabCashRegisterPlugin.Helpers
{
	/// <summary>
	/// Класс для инициализации кнопки "N" на экране оплаты для ввода НИП покупателя.
	/// </summary>
	class ButtonToPaymentScreen : IDisposable, IButtonToPaymentScreen
	{
		/// <summary>
		/// The button starts unpressed and enabled; _isPressed below must start with the same value
		/// so the two stay in step.
		/// </summary>
		private const bool _defaultIsChecked = false;
		private const bool _defaultIsEnabled = true;

		private readonly INipManager _nipManager;
		private readonly ILog _log = PluginContext.Log;
		/// <summary>
		/// Local mirror of the button's pressed state; the callback reads it instead of asking the
		/// screen, so it must change only through SetEnabled and SetDisabled.
		/// </summary>
		private bool _isPressed = false;

		private Guid ButtonId { get; set; }

		private string _iconGeometry = @"M78 120 L78 70 L90 70 L110 105 L110 70 L122 70 L122 120 L110 120 L90 85 L90 120 Z

M132 120 L132 70 L142 70 L142 120 Z

M160 120 L160 70 L185 70 Q200 70 200 85 Q200 100 185 100 L172 100 L172 120 Z
M172 88 L184 88 Q190 88 190 85 Q190 82 184 82 L172 82 Z";

		/// <summary>
		/// The constructor only stores the manager; the button appears only once RegisterNipButton
		/// is called.
		/// </summary>
		public ButtonToPaymentScreen(INipManager nipManager)
		{
			_log.StartMethod();

			_nipManager = nipManager;

			_log.FinishMethod("SubscribeToDisableButton");
		}

		/// <summary>
		/// Добавляет кнопку "N" на экран оплаты
		/// </summary>
		/// <returns>IDisposable добавленной кнопки (который надо дропать)</returns>
		public IDisposable RegisterNipButton()
		{
			_log.StartMethod();

			(Guid id, IDisposable disposable) = PluginContext.Operations.AddButtonToPaymentScreen(Resource.NIPDocument, _defaultIsChecked, _defaultIsEnabled, x =>
			{
				var (order, os, vm, _) = x;
				ProcessNipButtonCallback(order, os, vm);
			}, _iconGeometry);

			// Kept so SetEnabled and SetDisabled can address the button later; it stays Guid.Empty
			// until registration and after Dispose.
			ButtonId = id;

			_log.FinishMethod();

			return disposable;
		}

		/// <summary>
		/// Сделать кнопку недоступной, если она доступна
		/// </summary>
		public void SetDisabled(IOperationService os)
		{
			_log.StartMethod();

			// Before registration or after Dispose there is no button to update, so this call does
			// nothing.
			if (ButtonId == Guid.Empty)
			{
				_log.FinishMethod("ButtonId == Guid.Empty");
				return;
			}

			_isPressed = false;

			// Passing null as the second argument leaves that part of the button state as it is,
			// and only isPressed is sent.
			os.UpdatePaymentScreenButtonState(ButtonId,
				null,
				isPressed: _isPressed);

			_log.FinishMethod();
		}

		/// <summary>
		/// Сделать кнопку доступной, если она недоступна
		/// </summary>
		public void SetEnabled(IOperationService os)
		{
			_log.StartMethod();

			if (ButtonId == Guid.Empty)
			{
				_log.FinishMethod("ButtonId == Guid.Empty");
				return;
			}

			_isPressed = true;
			os.UpdatePaymentScreenButtonState(ButtonId,
				null,
				isPressed: _isPressed);

			_log.FinishMethod();
		}

		/// <summary>
		/// Колбэк для кнопки "N". Запускает "ввод НИП" на экран пользователя в случае нажатия кнопки.
		/// </summary>
		/// <param name="order">Заказ, его Id</param>
		/// <param name="os">Сервис для управления состоянием кнопки на слое оплаты</param>
		/// <param name="vm">Сервис отображения диалоговых окон на экране пользователя</param>
		void ProcessNipButtonCallback(IOrder order, IOperationService os, IViewManager vm)
		{
			_log.StartMethod();
			
			// A second press while a tax number is stored clears it and releases the button, so
			// the next press asks for a number again.
			if (_isPressed)
			{
				SetDisabled(os);
				_nipManager.CleanNip(order.Id);
				_log.FinishMethod();
				return;
			}
			
			// Opens an empty input with no length cap (int.MaxValue); the length and digit checks
			// are left to IsNipValid.
			var result = (StringInputDialogResult)vm.ShowExtendedKeyboardDialog(Resource.EnterNIP, "", true, int.MaxValue, false, false, false, true);
			//Запуск клавиатуры при попытке нажать "N"
			//trigger keyboard at pressing "N" button 

			if (result == null)
			{
				_log.FinishMethod($"Client enter cancel.");
				return; //Client enter cancel / Клиент отменил ввод НИП
			}
			_log.DebugInfo("nip is", result.Result);

			//Сохраняет введенный результат, если условия валидности соблюдены
			//Saves the entered result if the conditions are met
			if (!_nipManager.IsNipValid(result.Result, out var error))
			{
				// An invalid entry leaves both the button and any previously stored number
				// unchanged.
				vm.ShowErrorPopup(error);
				_log.FinishMethod("IsNipValid false.");
				return;
			}

			// The button is pressed only after validation, so a pressed button always means a
			// valid number was given for this order.
			SetEnabled(os);
			_nipManager.SetNip(order.Id, result.Result);
			
			_log.FinishMethod();
		}
		
		
		/// <summary>
		/// Сбросить идентификатор кнопки
		/// </summary>
		public void Dispose()
		{
			_log.StartMethod();

			// Clears the id only; the returned registration handle must be disposed separately to
			// remove the button.
			ButtonId = Guid.Empty;

			_log.FinishMethod();
		}
	}
}
