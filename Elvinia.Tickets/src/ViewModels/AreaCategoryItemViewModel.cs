/*
 * Wraps an AreaCategory for display and exposes its display name, title, description, colour and
 * image as read-only pass-through properties.
 */
using Elvinia.Tickets.Data.Models;

namespace Elvinia.Tickets.ViewModels
{
	public class AreaCategoryItemViewModel : BaseTools.Core.Common.ObservableObject
	{
		public AreaCategory Model { get; }

		public string DisplayName => Model.DisplayName;
		public string Title => Model.Title;
		public string Description => Model.Description;
		public string CategoryColor => Model.CategoryColor;
		public string Image => Model.Image;

		public AreaCategoryItemViewModel(AreaCategory model)
		{
			Model = model;
		}
	}
}
