/*
 * Pairs an object to share with a SharingItemKind describing it.
 */
namespace Elvinia.Tickets.Services
{
    public class SharingItem
    {
        public SharingItemKind ItemKind { get; set; }

        public object Item { get; set; }
    }
}
