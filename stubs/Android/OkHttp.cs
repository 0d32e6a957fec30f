// Stand-in for the Android device/SDK surface (OkHttp 3: Square.OkHttp3): a call really sends its GET request
// with its headers over HTTP and gives the response body's content type and bytes.
using System.IO;
using System.Net.Http;

namespace Square.OkHttp3
{
    public class OkHttpClient : Java.Lang.Object
    {
        private static readonly HttpClient Http = new HttpClient();

        public ICall NewCall(Request request)
        {
            return new RealCall(request);
        }

        private sealed class RealCall : Java.Lang.Object, ICall
        {
            private readonly Request _request;

            public RealCall(Request request)
            {
                _request = request;
            }

            public Response Execute()
            {
                // The Request holds a single HttpRequestMessage, which HttpClient refuses to send
                // twice, so a second call for the same Request throws InvalidOperationException,
                // unlike OkHttp; network failures surface as HttpRequestException, not
                // IOException.
                return new Response(Http.Send(_request.Message));
            }
        }
    }

    public interface ICall : global::Android.Runtime.IJavaObject
    {
        Response Execute();
    }

    public class Request : Java.Lang.Object
    {
        private Request(HttpRequestMessage message)
        {
            Message = message;
        }

        internal HttpRequestMessage Message { get; }

        public class Builder : Java.Lang.Object
        {
            private readonly HttpRequestMessage _message = new HttpRequestMessage(HttpMethod.Get, (string)null);

            public Builder Url(string url)
            {
                _message.RequestUri = new System.Uri(url);
                return this;
            }

            public Builder AddHeader(string name, string value)
            {
                _message.Headers.TryAddWithoutValidation(name, value);
                return this;
            }

            public Request Build()
            {
                return new Request(_message);
            }
        }
    }

    public class Response : Java.Lang.Object
    {
        private readonly ResponseBody _body;

        internal Response(HttpResponseMessage message)
        {
            _body = new ResponseBody(message.Content);
        }

        public ResponseBody Body()
        {
            return _body;
        }
    }

    public class ResponseBody : Java.Lang.Object
    {
        private readonly HttpContent _content;

        internal ResponseBody(HttpContent content)
        {
            _content = content;
        }

        public MediaType ContentType()
        {
            var mediaType = _content.Headers.ContentType?.MediaType;
            return mediaType == null ? null : new MediaType(mediaType);
        }

        public Stream ByteStream()
        {
            return _content.ReadAsStream();
        }
    }

    public class MediaType : Java.Lang.Object
    {
        private readonly string _type;
        private readonly string _subtype;

        internal MediaType(string mediaType)
        {
            var slash = mediaType.IndexOf('/');
            _type = slash < 0 ? mediaType : mediaType.Substring(0, slash);
            _subtype = slash < 0 ? string.Empty : mediaType.Substring(slash + 1);
        }

        public string Type()
        {
            return _type;
        }

        public string Subtype()
        {
            return _subtype;
        }
    }
}
