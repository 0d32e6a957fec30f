namespace Elvinia.Tickets.ViewModels.Common
{
    /// <summary>
    /// A row of a picker list; its type chooses the row's template.
    /// </summary>
    public interface IPickerItemViewModel
    {
        string Text { get; }
    }
}
