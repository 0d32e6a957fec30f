/*
 * Views with a settable checked state and a CheckedChanged event that carries ToggledEventArgs.
 */
using System;

using Xamarin.Forms;

namespace Elvinia.Tickets.Views.Controls
{
	public interface ICheckedView
	{
		bool IsChecked { get; set; }
		event EventHandler<ToggledEventArgs> CheckedChanged;
	}
}
