namespace Elvinia.Tickets.Data.Models.Parameters
{
    /// <summary>
    /// Параметры модели страницы информации (Info)
    /// </summary>
    public class InfoWebPageParameters
    {
        /// <summary>
        /// Заголовок страницы
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// Url страницы
        /// </summary>
        public string TargetPageUrl { get; set; }
    }
}
