using System;
using System.Linq;
using Microsoft.Extensions.Caching.Memory;
using Brarovo.Front.Api.ElzabCashRegisterPlugin.Extensions;
using Brarovo.Front.Api.ElzabCashRegisterPlugin.Interfaces;
using Brarovo.Front.Api.ElzabCashRegisterPlugin.Resourses;

namespace Brarovo.Front.Api.ElzabCashRegisterPlugin.Helpers
{
	/// <summary>
	/// Валидатор и хранилище НИП
	/// </summary>
	class NipManager : IDisposable, INipManager
	{
		private readonly IMemoryCache _memoryCache;
		private readonly ILog _log;
		/// <summary>
		/// Shortest accepted tax number: ten or more characters pass.
		/// </summary>
		private readonly int _minLengthNip;

		public NipManager(IMemoryCache memoryCache)
		{
			_memoryCache = memoryCache;
			
			_log = PluginContext.Log;
			
			// With this value, "123456789" fails on length and "1234567890" passes; longer strings
			// pass too.
			_minLengthNip = 10;
		}

		/// <summary>
		/// Проверяет НИП на валидность при сохранении НИП.
		/// </summary>
		/// <param name="nip">НИП, который надо проверить</param>
		/// <param name="error">Ошибка, которая возвращается, если НИП невалидный</param>
		/// <returns>Возвращает TRUE, если НИП верный</returns>
		public bool IsNipValid(string nip, out string error)
		{
			// The nip is logged before checking, so a null input reaches the logger here and then
			// throws NullReferenceException at the Length check.
			_log.StartMethod($@"nip is{nip}");
			
			error = string.Empty;
			// The length check runs first, so a short string with letters reports the length
			// error, not the digit error.
			if (nip.Length < _minLengthNip)
			{
				error = string.Format(Resource.InvalidNIPLength,  _minLengthNip);
				_log.FinishMethod($"false: The length should be at least {_minLengthNip} characters");
				return false;
			}

			// char.IsDigit also accepts non-ASCII Unicode decimal digits, which therefore pass
			// this check.
			if (!nip.All(char.IsDigit))
			{
				error = Resource.InvalidNIPDigits;
				_log.FinishMethod("false: Invalid NIP. It must contain digits only");
				return false;
			}

			_log.FinishMethod("True");
			return true;
		}

		/// <summary>
		/// Сохраняет НИП для заказа
		/// </summary>
		/// <param name="orderId">Id заказа, для которого сохраняется НИП</param>
		/// <param name="nip">Номер НИП, который сохраняется</param>
		public void SetNip(Guid orderId, string nip)
		{
			_log.StartMethod($"orderId {orderId}, nip {nip}");
			
			// Checks again on its own so that callers other than the button callback cannot store
			// an invalid number; failure throws ArgumentException.
			if (!IsNipValid(nip, out var error))
			{
				_log.DebugError("Invalid NIP");
				throw new ArgumentException(error);
			}

			SetNipToMemoryCache(orderId, nip);

			_log.FinishMethod();
		}

		/// <summary>
		/// Возвращает НИП
		/// </summary>
		/// <param name="orderId">Id заказа, для которого запрашивается НИП</param>
		/// <returns>Сохраненный номер НИП</returns>
		public string GetNip(Guid orderId)
		{
			_log.StartMethod($"orderId {orderId}");
			
			var nip = GetNipFromMemoryCache(orderId);
			
			_log.FinishMethod($"nip " + nip );
			return nip;
		}

		/// <summary>
		/// Проверяет наличие НИП
		/// </summary>
		/// <param name="orderId">Id заказа, для которого запрашивается НИП</param>
		/// <returns>Возвращает TRUE, если НИП есть</returns>
		public bool HaveNip(Guid orderId)
		{
			_log.StartMethod($"orderId {orderId}");
			
			bool haveNip = HasNip(orderId);
			
			_log.FinishMethod($"haveNip {haveNip}");
			
			return haveNip;
		}

		/// <summary>
		/// Очищает кэш НИП
		/// </summary>
		/// <param name="orderId">Id заказа, для которого очищается НИП</param>
		public void CleanNip(Guid orderId)
		{
			_log.StartMethod($"orderId {orderId}");
			
			// Removing a key that is absent does nothing, so clearing an order with no stored
			// number is harmless.
			_memoryCache.Remove(orderId);
			
			_log.FinishMethod();
		}
		
		/// <summary>
		/// Сохраняет НИП в кэше памяти по orderId
		/// </summary>
		/// <param name="orderId">Id заказа</param>
		/// <param name="nip">НИП</param>
		private void SetNipToMemoryCache(Guid orderId, string nip)
		{
			_log.StartMethod($"orderId {orderId}, nip {nip}");
			
			// The entry has no expiry set here, so it lives until CleanNip, cache eviction or
			// disposal; setting it again for the same order overwrites the old value.
			_memoryCache.Set(orderId, nip);
			
			_log.FinishMethod();
		}

		/// <summary>
		/// Получить значение НИП из кэша памяти по orderId
		/// </summary>
		/// <param name="orderId">Id заказа</param>
		private string GetNipFromMemoryCache(Guid orderId)
		{
			_log.StartMethod($"orderId {orderId}");
			
			// The bare Guid is the cache key, so any other entry in this shared cache under the
			// same order id would collide with it.
			if (_memoryCache.TryGetValue(orderId, out string nip) )
			{
				_log.FinishMethod($"nip " +  nip);
				// The caller always gets a non-null string; an empty string means no number is
				// stored.
				return nip ?? string.Empty;
			}

			_log.FinishMethod("nip not found");
			return string.Empty;
		}

		private bool HasNip(Guid orderId)
		{
			_log.StartMethod($"orderId {orderId}");
			
			// A stored empty string counts as no number, so this stays consistent with GetNip
			// returning empty.
			var hasNip = _memoryCache.TryGetValue(orderId, out string nip)
			             && !string.IsNullOrEmpty(nip);
			
			_log.FinishMethod($"hasNip {hasNip}");
			
			return hasNip;
		}


		public void Dispose()
		{
			try
			{
				// Disposes the injected cache, after which later calls on this manager will fail
				// on the disposed cache.
				_memoryCache.Dispose();
			}
			catch (Exception e)
			{
				_log.DebugError("Error disposing memory cache", e);
			}
		}
	}
}
