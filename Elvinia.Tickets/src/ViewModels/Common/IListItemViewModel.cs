namespace Elvinia.Tickets.ViewModels.Common
{
    /// <summary>
    /// A row of a menu or settings list; its type chooses the row's template.
    /// </summary>
    public interface IListItemViewModel
    {
    }
}
