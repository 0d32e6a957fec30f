/*
 * Settings for a share request: an optional anchor view and a prompt title that defaults to a
 * localized string, plus the item-kind and screenshot-format enums.
 */
using Elvinia.Tickets.Resources;
using Xamarin.Forms;

namespace Elvinia.Tickets.Services
{
    public class SharingOptions
    {
        public VisualAnchor VisualAnchor { get; set; }

        public string PromptTitle { get; set; } = StringResources.Common_SharePromptTitle;
    }

    public class VisualAnchor
    {
        public VisualAnchor(object anchorView)
        {
            // Anything that isn't a VisualElement, null included, leaves AnchorView null and
            // HasAnchor false.
            AnchorView = anchorView as VisualElement;
        }

        public bool HasAnchor => AnchorView != null;

        public VisualElement AnchorView { get; set; }
    }

	public enum SharingItemKind 
	{
		Text,
		Link,
		Image,
		Custom
	}

	public enum ScreenshotFormat
	{
		Default,
		Png,
		Jpeg,

		// Not chosen yet: the file name's extension decides.
		Unknown = Default,
	}
}
