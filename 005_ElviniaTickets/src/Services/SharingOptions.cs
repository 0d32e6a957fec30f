using Elvinia.Tickets.Resources;
using Xamarin.Forms;

namespace Elvinia.Tickets.Services
{
    /// <summary>
    /// Options for a share prompt; by default the title comes from the common share resource.
    /// </summary>
    public class SharingOptions
    {
        public VisualAnchor VisualAnchor { get; set; }

        public string PromptTitle { get; set; } = StringResources.Common_SharePromptTitle;
    }

    public class VisualAnchor
    {
        /// <summary>
        /// A non-VisualElement argument leaves the anchor null, and HasAnchor then returns false.
        /// </summary>
        public VisualAnchor(object anchorView)
        {
            AnchorView = anchorView as VisualElement;
        }

        public bool HasAnchor => AnchorView != null;

        public VisualElement AnchorView { get; set; }
    }
}
