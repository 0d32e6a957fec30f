/*
 * Wraps a Session for a session list item, exposing the screen name, the first two technology
 * entries as comma strings, the shopping type and the show time.
 */
using System;
using System.Linq;
using System.Windows.Input;
using Elvinia.Tickets.Data.Models;
using Elvinia.Tickets.Helpers;

namespace Elvinia.Tickets.ViewModels
{
	public class SessionItemViewModel
	{
		public Session Model { get; }

		public string Name => Model.ScreenName;
		public string Technologies1 => Model.Technologies?.ElementAtOrDefault(0).ToCommaString();
		public string Technologies2 => Model.Technologies?.ElementAtOrDefault(1).ToCommaString();
		public ShoppingType ShoppingType => Model.ShoppingType;
		public DateTime Date => Model.ShowTime.DateTime;

		public ICommand Command { get; set; }

		/// <summary>
		/// Purchasing is blocked both when sales are unavailable and for free entry.
		/// </summary>
		public bool CanPurchaseTickets => ShoppingType != ShoppingType.NotAvailable && ShoppingType != ShoppingType.FreeEntry;

		public SessionItemViewModel(Session model)
		{
			Model = model;
		}
	}
}
