/*
 * Internal by default; a selection change is either to the collection or to an item flag.
 */
namespace Elvinia.Tickets.ViewModels.Common
{
    enum SelectionChangeKind
    {
        Collection,
        ItemFlag
    }
}
