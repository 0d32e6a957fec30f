/*
 * Formats prices as currency strings through a single shared instance. Its format, symbol and
 * optional secondary-currency data come either from SetCurrencyFormat or from restrictions fetched
 * through the API service. UpdateCurrencyData stores the service and starts a refresh. Every
 * FormatPrice call retries the refresh, waiting up to one second, then chooses between full-name,
 * two-currency and plain symbol output.
 */
using System;
using System.Threading.Tasks;
using Elvinia.Tickets.Data.Models;
using Elvinia.Tickets.Data.Services;
using System.Linq;
using System.Globalization;

namespace Elvinia.Tickets.Helpers
{
	public class CurrencyFormatter
	{
		private static readonly Lazy<CurrencyFormatter> _instance = new Lazy<CurrencyFormatter>(() => new CurrencyFormatter());
		public static CurrencyFormatter Instance => _instance.Value;

		private string _currencyFormat;
		private string _currencySymbol;
		private SecundaryCurrencyInformation _sci;
		private bool _useFullCurrencyName;

		private Pluralizator _currencyNameProvider;

		private IElviniaApiService _apiService;

		private CurrencyFormatter()
		{
			
		}

		public void SetCurrencyFormat(string currencyFormat, string currencySymbol,
			string singularCurrencyName = null, string pluralCurrencyName = null,
			SecundaryCurrencyInformation secundaryCurrencyInformation = null)
		{
			_currencyFormat = currencyFormat;
			_currencySymbol = currencySymbol;
			_sci = secundaryCurrencyInformation;

			// Full names are used only when both the singular and the plural name are non-empty;
			// otherwise the earlier name provider is kept but ignored.
			_useFullCurrencyName = !string.IsNullOrEmpty(singularCurrencyName) && !string.IsNullOrEmpty(pluralCurrencyName);
			if (_useFullCurrencyName)
			{
				_currencyNameProvider = new Pluralizator(singularCurrencyName, pluralCurrencyName);
			}
		}

		public async void UpdateCurrencyData(IElviniaApiService apiService)
		{
			_apiService = apiService;
			await LoadCurrencyInfo();
		}

		private long _lastCurrencyInfoUpdateTickCount;
		private async Task LoadCurrencyInfo()
		{
			// The unchecked uint difference keeps the elapsed-time test working when the tick
			// count wraps. A refresh runs only once more than 180000 ms have passed since the
			// stored tick count, which starts at zero.
			if (_apiService != null && unchecked((uint)(Environment.TickCount - (int)_lastCurrencyInfoUpdateTickCount)) > 1000 * 60 * 3)
			{
				try
				{
					var restrictions = (await GetActiveRestrictions()).FirstOrDefault();
					if (restrictions != null)
					{
						var sci = new SecundaryCurrencyInformation()
						{
							SecundaryCurrencyCode = restrictions.SecundaryCurrencyCode,
							ConversionFactor = restrictions.CurrencyConversionFactor
						};

						if (restrictions.showSecundaryCurrency)
						{
							// {0} is the primary code and {2} the secondary code. For example,
							// price 10 with factor 1.5 renders as "10.00 ABC (15.00 XYZ)", with
							// separators taken from the current culture.
							SetCurrencyFormat("{1:###,##0.00} {0} ({3:###,##0.00} {2})", restrictions.PrimaryCurrencyCode, secundaryCurrencyInformation: sci);
						}
						else
						{
							SetCurrencyFormat("{1:###,##0.00} {0}", _currencySymbol);
						}

						// The time is recorded only after a fetch that returned a restriction, so
						// exceptions or empty results lead to another attempt on the next call.
						_lastCurrencyInfoUpdateTickCount = Environment.TickCount;
					}
				}
				catch
				{
				}
			}
		}

		private async Task<Restrictions[]> GetActiveRestrictions()
		{
			return await _apiService.FetchRestrictions();
		}

		public string FormatPrice(object price) => FormatPrice(Convert.ToDecimal(price));
		public string FormatPrice(int price) => FormatPrice((decimal)price);
		public string FormatPrice(float price) => FormatPrice((decimal)price);
		public string FormatPrice(double price) => FormatPrice((decimal)price);
		/// <summary>
		/// The division is done in decimal, so 1999 becomes 19.99.
		/// </summary>
		public string FormatPriceInCents(int price) => FormatPrice((decimal)price / 100);

		public string FormatPrice(decimal price)
		{
			LoadCurrencyInfo().Wait(1000);
			if (_useFullCurrencyName)
			{
				var priceNumWordsStr = _currencyNameProvider.CreateStringFromValue(
					(double)price, CultureInfo.CurrentUICulture);
				return String.Format(_currencyFormat, priceNumWordsStr, price);
			}
			else if (_sci != null && _sci.ConversionFactor != 0)
			{
				decimal convertedPrice = (decimal)((float)price * _sci.ConversionFactor);
				return String.Format(_currencyFormat, _currencySymbol, price, _sci.SecundaryCurrencyCode, convertedPrice);
			}

			return String.Format(_currencyFormat, _currencySymbol, price);
		}
	}
}
