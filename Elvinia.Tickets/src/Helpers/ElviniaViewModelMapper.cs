/*
 * Finds the page type for a FreshMvvm page model; Initialize installs an instance as the
 * resolver's mapper. The constructor indexes every Page type in namespaces under
 * Elvinia.Tickets.Views by its short name. GetPageTypeName strips the model's suffixes, looks the
 * page up in that index, and throws when there is no match.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Elvinia.Tickets.ViewModels.Info;
using FreshMvvm;
using Xamarin.Forms;

namespace Elvinia.Tickets.Helpers
{
	/// <summary>
	/// Finds the page of a page model: XViewModel shows XPage, found anywhere under Views; a
	/// tablet prefers XTabletPage; every web info screen shares InfoWebPage.
	/// </summary>
	public class ElviniaViewModelMapper : IFreshPageModelMapper
	{
		private const string ViewModelSuffix = "ViewModel";
		private const string PageSuffix = "Page";

		private readonly Dictionary<string, Type> _pages;

		public ElviniaViewModelMapper()
		{
			// When two pages in different folders share a short name, only the first one the
			// assembly lists is kept; the other can never be resolved.
			_pages = typeof(ElviniaViewModelMapper).Assembly.GetTypes()
				.Where(t => typeof(Page).IsAssignableFrom(t) && t.Namespace?.StartsWith("Elvinia.Tickets.Views") == true)
				.GroupBy(t => t.Name)
				.ToDictionary(g => g.Key, g => g.First());
		}

		public static void Initialize()
		{
			FreshPageModelResolver.PageModelMapper = new ElviniaViewModelMapper();
		}

		public string GetPageTypeName(Type pageModelType)
		{
			if (typeof(InfoWebPageViewModel).IsAssignableFrom(pageModelType))
				return _pages[nameof(Views.Info.InfoWebPage)].FullName;

			// Both suffixes are cut in turn, so MovieDetailsViewModel and
			// MovieDetailsPageViewModel both give MovieDetails and then look up MovieDetailsPage.
			var name = pageModelType.Name;
			if (name.EndsWith(ViewModelSuffix))
				name = name.Substring(0, name.Length - ViewModelSuffix.Length);
			if (name.EndsWith(PageSuffix))
				name = name.Substring(0, name.Length - PageSuffix.Length);

			if (Device.Idiom == TargetIdiom.Tablet && _pages.TryGetValue(name + "Tablet" + PageSuffix, out var tabletPage))
				return tabletPage.FullName;

			return _pages.TryGetValue(name + PageSuffix, out var page)
				? page.FullName
				: throw new InvalidOperationException($"No page found for {pageModelType.FullName}.");
		}
	}
}
