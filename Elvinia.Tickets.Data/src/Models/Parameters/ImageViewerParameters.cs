namespace Elvinia.Tickets.Data.Models.Parameters
{
    /// <summary>
    /// Параметры просмотра изображения.
    /// </summary>
    public class ImageViewerParameters
    {
        /// <summary>
        /// Урл на изображение, на котором открыть просмотр.
        /// </summary>
        public string OpenUrl { get; }

        /// <summary>
        /// Набор урлов изображения, которые будут доступны для просмотра.
        /// </summary>
        public string[] AllUrls { get; }

        /// <summary>
        /// Инициализирует новый экземпляр, класса <see cref="T:ImageViewerParameters"/>.
        /// </summary>
        /// <param name="openUrl"> Урл на изображение, на котором открыть просмотр. </param>
        /// <param name="allUrls"> Набор урлов изображения, которые будут доступны для просмотра. </param>
        public ImageViewerParameters(string openUrl = null, params string[] allUrls)
        {
            // With no urls passed, params gives an empty array, not null, and OpenUrl may stay
            // null. The caller's array is kept as it is, so later changes to that array show here.
            OpenUrl = openUrl;
            AllUrls = allUrls;
        }
    }
}
