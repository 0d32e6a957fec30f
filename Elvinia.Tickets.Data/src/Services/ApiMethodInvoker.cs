using System;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Elvinia.Tickets.Data.Exceptions;
using Elvinia.Tickets.Data.Helpers;
using Elvinia.Tickets.Data.Models;

namespace Elvinia.Tickets.Data.Services
{
    public static class ApiMethodInvoker
    {
        /// <summary>
        /// Runs the call and turns every failure into an ApiException: 401 as Unauthorized, other
        /// failed statuses with the server's error body, network failures as
        /// NoInternetConnection and time-outs as Cancelled.
        /// </summary>
        public static async Task<T> InvokeApiMethod<T>(this Func<Task<T>> apiFunc, RestServiceConfig config)
        {
            try
            {
                return await apiFunc();
            }
            catch (Refit.ApiException e) when (e.StatusCode == HttpStatusCode.Unauthorized)
            {
                throw new ApiException(e.Message, HttpStatusCode.Unauthorized, ErrorKind.Unauthorized, e);
            }
            catch (Refit.ApiException e) when ((int)e.StatusCode >= 400)
            {
                var apiError = JsonHelper.DeserializeOrDefault<ApiError>(e.Content, null)
                    ?? new ApiError { Code = (int)e.StatusCode, Message = e.Message };
                throw new ApiException(apiError, e.StatusCode);
            }
            catch (Refit.ApiException e)
            {
                throw new ApiException(e.Message, ErrorKind.Unknown, e);
            }
            catch (Refit.ApiRequestException e)
            {
                // Refit wraps a request that could not be sent: a network failure or a time-out.
                throw new ApiException(e.Message, e.InnerException is TaskCanceledException ? ErrorKind.Cancelled : ErrorKind.NoInternetConnection, e);
            }
            catch (HttpRequestException e)
            {
                throw new ApiException(e.Message, ErrorKind.NoInternetConnection, e);
            }
            catch (TaskCanceledException e)
            {
                throw new ApiException(e.Message, ErrorKind.Cancelled, e);
            }
        }
    }
}
