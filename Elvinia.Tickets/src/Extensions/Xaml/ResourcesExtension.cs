using System.Collections.Specialized;
using Xamarin.Forms;

namespace Elvinia.Tickets.Extensions.Xaml
{
	/// <summary>
	/// Attached MergedDictionaries on the Application: each dictionary of the collection (also one
	/// added later) is initialized if it loads lazily and then merged into Application.Resources,
	/// in order, so later ones see the keys of earlier ones through StaticResource. The existing
	/// Resources dictionary is kept.
	/// </summary>
	public static class ResourcesExtension
	{
		public static readonly BindableProperty MergedDictionariesProperty = BindableProperty.CreateAttached("MergedDictionaries", typeof(MergedDictionariesCollection), typeof(ResourcesExtension), null,
			propertyChanged: OnMergedDictionariesChanged);

		public static MergedDictionariesCollection GetMergedDictionaries(BindableObject application) => (MergedDictionariesCollection)application.GetValue(MergedDictionariesProperty);

		public static void SetMergedDictionaries(BindableObject application, MergedDictionariesCollection value) => application.SetValue(MergedDictionariesProperty, value);

		private static void OnMergedDictionariesChanged(BindableObject bindable, object oldValue, object newValue)
		{
			if (!(bindable is Application application) || !(newValue is MergedDictionariesCollection dictionaries))
			{
				return;
			}

			foreach (var dictionary in dictionaries)
			{
				Merge(application, dictionary);
			}

			dictionaries.CollectionChanged += (sender, args) =>
			{
				if (args.Action == NotifyCollectionChangedAction.Add)
				{
					foreach (ResourceDictionary dictionary in args.NewItems)
					{
						Merge(application, dictionary);
					}
				}
			};
		}

		private static void Merge(Application application, ResourceDictionary dictionary)
		{
			if (application.Resources == null)
			{
				application.Resources = new ResourceDictionary();
			}

			(dictionary as ILazyInitializedResources)?.Initialize();
			application.Resources.MergedDictionaries.Add(dictionary);
		}
	}
}
