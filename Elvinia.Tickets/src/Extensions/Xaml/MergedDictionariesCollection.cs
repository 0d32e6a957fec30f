using System.Collections.ObjectModel;
using Xamarin.Forms;

namespace Elvinia.Tickets.Extensions.Xaml
{
	/// <summary>
	/// The dictionaries ResourcesExtension.MergedDictionaries merges into the application, in order.
	/// </summary>
	public class MergedDictionariesCollection : ObservableCollection<ResourceDictionary>
	{
	}
}
