namespace Elvinia.Tickets.Data.Models.Parameters
{
    /// <summary>
    /// Параметры модели для реверсивной инициализации.
    /// </summary>
    public class ReverseInitNavigationParameters
    {
        /// <summary>
        /// Нужно ли перезагружать данные
        /// </summary>
        public bool NeedReloadData { get; set; } = true;
    }
}
