namespace Elvinia.Tickets.Data.Exceptions
{
    /// <summary>
    /// Kinds of API failure. Numeric values follow member order, so inserting or reordering members
    /// changes them.
    /// </summary>
    public enum ErrorKind
    {
        Unknown,
        NetworkError,
        NoNetworkConnection,
        NoInternetConnection,
        Unauthorized,
        Cancelled,

        // Login errors
        Login_AccountIsNotActivated,

        // Authentication errors
        Authentication_SessionExpired,

        // The server answered with an error body (ApiException.ApiError)
        ApiErrored,

        // The names the app reads for the kinds above
        NoInternet = NoInternetConnection,
        Communication = NetworkError,
        Timeout = Cancelled,
        UserNotActivated = Login_AccountIsNotActivated,
        WrongCredentials = Unauthorized,
        PasswordMismatch = Unauthorized,
        RemoteError = ApiErrored,

        // If error code will not present in both enums server and client they will be declared in order they have 
        // come in enums
    }
}
