namespace Elvinia.Tickets.Data
{
    /// <summary>
    /// Класс, содержащий настройки по умолчанию.
    /// </summary>
    public static class Config
    {
        /// <summary>
        /// Ключ Google Maps API для платформы iOS.
        /// </summary>
        public const string GoogleMapsApiKeyIOS = "YOUR_GOOGLE_MAPS_IOS_API_KEY";

        /// <summary>
        /// Ключ Google Maps API.
        /// </summary>
        public const string GoogleMapsApiKey = "YOUR_GOOGLE_MAPS_API_KEY";
        
        /// <summary>
        /// Отдельный путь для обработки ссылок.
        /// </summary>
        public const string HandleRedirectPath = "/purchase/payment";

        /// <summary>
        /// ID приложения в App Store.
        /// </summary>
        public const string AppStoreId = "YOUR_APP_STORE_ID";

        /// <summary>
        /// ID приложения в GooglePlay.
        /// </summary>
        public const string GooglePlayId = "YOUR_GOOGLE_PLAY_ID";

        /// <summary>
        /// Почта службы поддержки пользователей.
        /// </summary>
        public const string SupportEmail = "info@ticketing.example";

        /// <summary>
        /// Язык и регион приложения (IETF language tag).
        /// </summary>
        public const string Language = "sq-AL";

        /// <summary>
        /// Параметр, отвечающий за возможность отображения возрастных рейтингов фильмов + 
        /// фильтра для показа сеансов в превышающим информацию о возрастной рейтинг.
        /// </summary>
        public const bool AgeRatingVisible = true;

        /// <summary>
        /// Параметр трехбуквенного кода валюты.
        /// </summary>
        public const string ThreeLetterIsoCode = "RKS";

        /// <summary>
        /// Параметр, отвечающий за возможность покупки билетов на данной сборке.
        /// </summary>
        public const bool PurchaseAvailable = true;

        /// <summary>
        /// Параметр иконки приложения.
        /// </summary>
        public const string AppIcon = "@mipmap/ic_launcher_xxk";

        /// <summary>
        /// Параметр круглой иконки приложения.
        /// </summary>
        public const string AppIconRound = "@mipmap/ic_launcher_xxk_round";

        /// <summary>
        /// Параметр имени хоста Api.
        /// </summary>
        public const string ApiHost = "app.ticketing.example";

        /// <summary>
        /// Параметр имени приложения.
        /// </summary>
        public const string ApplicationName = "@string/ApplicationNameKosovo";
    }
}
