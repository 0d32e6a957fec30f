/*
 * Checks how InvokeApiMethod turns failures of a Refit call into the data layer's ApiException.
 * Each test passes a delegate that throws what Refit would throw, then reads ErrorKind, HttpCode
 * and ApiError from the exception that comes out. The using alias makes ApiException mean the data
 * layer's type; Refit's own type is written out in full.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Elvinia.Tickets.Data.Exceptions;
using Elvinia.Tickets.Data.Services;
using Refit;
using Xunit;
using ApiException = Elvinia.Tickets.Data.Exceptions.ApiException;

namespace Elvinia.Tickets.Data.Tests
{
    public class ApiErrorMappingTests
    {
        /// <summary>
        /// Builds a delegate that fails like a Refit call receiving the given status and JSON body;
        /// a null body is sent as empty content.
        /// </summary>
        private static Func<Task<string>> Failing(HttpStatusCode status, string body)
        {
            return async () =>
            {
                var request = new HttpRequestMessage(HttpMethod.Get, "http://127.0.0.1/api/v1/users");
                var response = new HttpResponseMessage(status)
                {
                    RequestMessage = request,
                    Content = new StringContent(body ?? string.Empty, Encoding.UTF8, "application/json"),
                };
                // Refit.ApiException.Create is asynchronous, so its exception is awaited and then
                // thrown; the response carries the request, so the exception holds both.
                throw await Refit.ApiException.Create(request, HttpMethod.Get, response, new RefitSettings());
            };
        }

        [Fact]
        public async Task Unauthorized_IsMappedToItsKind()
        {
            // A 401 with no body maps to ErrorKind.Unauthorized and keeps the status.
            var e = await Assert.ThrowsAsync<ApiException>(() => Failing(HttpStatusCode.Unauthorized, null).InvokeApiMethod(new RestServiceConfig()));
            Assert.Equal(ErrorKind.Unauthorized, e.ErrorKind);
            Assert.Equal(HttpStatusCode.Unauthorized, e.HttpCode);
        }

        [Fact]
        public async Task ErrorBody_IsKeptWithItsStatus()
        {
            // A JSON error body is parsed into ApiError, so the code 400 and the message come from
            // the body.
            var e = await Assert.ThrowsAsync<ApiException>(() =>
                Failing(HttpStatusCode.BadRequest, "{\"code\":400,\"message\":\"Invalid credentials.\"}").InvokeApiMethod(new RestServiceConfig()));
            Assert.Equal(400, e.ApiError.Code);
            Assert.Equal("Invalid credentials.", e.ApiError.Message);
            Assert.Equal(HttpStatusCode.BadRequest, e.HttpCode);
        }

        [Fact]
        public async Task StatusWithoutBody_StillCarriesTheCode()
        {
            // With an empty body, ApiError is still filled, its Code taken from the status, here
            // 503.
            var e = await Assert.ThrowsAsync<ApiException>(() => Failing(HttpStatusCode.ServiceUnavailable, "").InvokeApiMethod(new RestServiceConfig()));
            Assert.Equal(503, e.ApiError.Code);
            Assert.Equal(HttpStatusCode.ServiceUnavailable, e.HttpCode);
        }

        [Fact]
        public async Task NetworkFailure_IsNoInternetConnection()
        {
            var request = new HttpRequestMessage(HttpMethod.Get, "http://127.0.0.1/api/v1/users");
            // A failed connection arrives as an ApiRequestException wrapping an
            // HttpRequestException; it must map to NoInternetConnection.
            Func<Task<string>> call = () => throw new Refit.ApiRequestException(request, HttpMethod.Get, new RefitSettings(), new HttpRequestException("Connection refused"));
            var e = await Assert.ThrowsAsync<ApiException>(() => call.InvokeApiMethod(new RestServiceConfig()));
            Assert.Equal(ErrorKind.NoInternetConnection, e.ErrorKind);
        }

        [Fact]
        public async Task Success_ReturnsTheResult()
        {
            // When the call succeeds, its result passes through unchanged.
            Func<Task<string>> call = () => Task.FromResult("ok");
            Assert.Equal("ok", await call.InvokeApiMethod(new RestServiceConfig()));
        }
    }
}
