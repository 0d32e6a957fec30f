using FreshMvvm;

namespace Elvinia.Tickets.Extensions.FreshMvvm
{
	public static class PageModelExtensions
	{
		/// <summary>
		/// After pages below were removed, points PreviousPageModel at the page now below this one,
		/// so that popping with data reaches that screen.
		/// </summary>
		public static void ResetPreviousModel(this FreshBasePageModel pageModel)
		{
			var stack = pageModel.CurrentPage?.Navigation?.NavigationStack;
			if (stack == null)
				return;

			var index = -1;
			for (int i = 0; i < stack.Count; i++)
			{
				if (stack[i] == pageModel.CurrentPage)
					index = i;
			}

			if (index > 0)
				pageModel.PreviousPageModel = stack[index - 1].GetModel();
		}
	}
}
