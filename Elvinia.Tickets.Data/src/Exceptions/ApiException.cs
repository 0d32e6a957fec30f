using Elvinia.Tickets.Data.Models;
using System;
using System.Net;

namespace Elvinia.Tickets.Data.Exceptions
{
    /// <summary>
    /// Ошибка при работе с REST API Elvinia.
    /// </summary>
    public class ApiException : Exception
    {
        /// <summary>
        /// Данные об ошибке.
        /// </summary>
        public ApiError ApiError { get; }

        /// <summary>
        /// Код ответа сервера.
        /// </summary>
        public HttpStatusCode? HttpCode { get; }

        /// <summary>
        /// Вид ошибки.
        /// </summary>
        public ErrorKind ErrorKind { get; }

        /// <summary>
        /// Инициализирует новый экземпляр класса <see cref="T:ApiException"/>.
        /// </summary>
        /// <param name="apiError"> Данные об ошибке. </param>
        public ApiException(ApiError apiError)
        {
            // Only ApiError is set here, so HttpCode stays null; the kind says the server answered
            // with an error.
            this.ApiError = apiError;
            ErrorKind = ErrorKind.ApiErrored;
        }

        /// <summary>
        /// Инициализирует новый экземпляр класса <see cref="T:ApiException"/>.
        /// </summary>
        /// <param name="apiError"> Данные об ошибке. </param>
        /// <param name="httpCode"> Код ответа сервера. </param>
        public ApiException(ApiError apiError, HttpStatusCode httpCode)
        {
            this.ApiError = apiError;
            ErrorKind = ErrorKind.ApiErrored;
            this.HttpCode = httpCode;
        }



        /// <summary>
        /// Инициализирует новый экземпляр класса <see cref="T:ApiException"/>.
        /// </summary>
        /// <param name="message"> Сообщение об ошибке. </param>
        /// <param name="kind"> Вид ошибки. </param>
        public ApiException(string message, ErrorKind kind) : this (message, kind, null) { }

        public ApiException(string message) : this (message, ErrorKind.Unknown, null) { }

        /// <summary>
        /// Инициализирует новый экземпляр класса <see cref="T:ApiException"/>.
        /// </summary>
        /// <param name="message"> Сообщение об ошибке. </param>
        /// <param name="kind"> Вид ошибки. </param>
        /// <param name="inner">  Исключение, приведшее к текущему исключению. </param>
        public ApiException(string message, ErrorKind kind, Exception inner) : base (message, inner)
        {
            // Message and inner exception go to the base class, and ApiError stays null.
            ErrorKind = kind;
        }

        /// <summary>
        /// Инициализирует новый экземпляр класса <see cref="T:ApiException"/>.
        /// </summary>
        /// <param name="message"> Сообщение об ошибке. </param>
        /// <param name="httpCode"> Код ответа сервера. </param>
        /// <param name="kind"> Вид ошибки. </param>
        /// <param name="inner">  Исключение, приведшее к текущему исключению. </param>
        public ApiException(string message, HttpStatusCode httpCode, ErrorKind kind, Exception inner = null)
            : this(message, ErrorKind.Unknown, inner)
        {
            // The chained constructor first sets Unknown. The kind is assigned here afterwards, so
            // the passed kind is the one kept.
            this.HttpCode = httpCode;
            ErrorKind = kind;
        }
    }
}
