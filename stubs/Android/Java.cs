// Stand-in for the Android device/SDK surface (Java.Lang, Java.IO, Java.Net, Java.Util, Org.Xml.Sax,
// Android.Runtime): Java objects are plain .NET objects (disposable, as bound objects are), Java.IO.File wraps a
// real file, a URL connection really fetches its URL over HTTP and a regex pattern is a .NET regex.
using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;

namespace Java.Lang
{
    public class Object : Android.Runtime.IJavaObject, IDisposable
    {
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
        }
    }

    public interface ICharSequence : Android.Runtime.IJavaObject
    {
        char CharAt(int index);

        int Length();
    }

    public sealed class String : Object, ICharSequence
    {
        private readonly string _value;

        public String(string value)
        {
            _value = value;
        }

        public char CharAt(int index)
        {
            return _value[index];
        }

        public int Length()
        {
            return _value.Length;
        }

        public override string ToString()
        {
            return _value;
        }
    }

    public static class ICharSequenceExtensions
    {
        public static string SubSequence(this ICharSequence self, int start, int end)
        {
            return self.ToString().Substring(start, end - start);
        }
    }

    public sealed class Class : Object
    {
        private Class(Type type)
        {
            Type = type;
        }

        internal Type Type { get; }

        public static Class FromType(Type type)
        {
            return new Class(type);
        }
    }

    public class Throwable : System.Exception, Android.Runtime.IJavaObject
    {
        public Throwable(string message = null, Throwable cause = null)
            : base(message, cause)
        {
        }

        public Throwable Cause => InnerException as Throwable;
    }

    public class Exception : Throwable
    {
        public Exception(string message = null, Throwable cause = null)
            : base(message, cause)
        {
        }
    }
}

namespace Java.IO
{
    public class File : Java.Lang.Object
    {
        public File(string pathname)
        {
            AbsolutePath = System.IO.Path.GetFullPath(pathname);
        }

        public string AbsolutePath { get; }

        public bool Exists()
        {
            return System.IO.File.Exists(AbsolutePath) || System.IO.Directory.Exists(AbsolutePath);
        }

        public void DeleteOnExit()
        {
            AppDomain.CurrentDomain.ProcessExit += (s, e) => System.IO.File.Delete(AbsolutePath);
        }
    }

    public class IOException : Java.Lang.Exception
    {
        public IOException(string message = null, Java.Lang.Throwable cause = null)
            : base(message, cause)
        {
        }
    }
}

namespace Java.Net
{
    public class URL : Java.Lang.Object
    {
        private readonly Uri _uri;

        public URL(string spec)
        {
            _uri = new Uri(spec);
        }

        public URLConnection OpenConnection()
        {
            return new HttpURLConnection(_uri);
        }
    }

    public class URLConnection : Java.Lang.Object
    {
        private static readonly HttpClient Http = new HttpClient();

        private readonly Uri _uri;
        private HttpResponseMessage _response;

        internal URLConnection(Uri uri)
        {
            _uri = uri;
        }

        /// <summary>
        /// Kept but never read: the connection always sends a GET and reads the body.
        /// </summary>
        public bool DoInput { get; set; }

        public Stream InputStream => _response.Content.ReadAsStream();

        public async Task ConnectAsync()
        {
            _response = await Http.GetAsync(_uri, HttpCompletionOption.ResponseHeadersRead);
            if (!_response.IsSuccessStatusCode)
            {
                // A non-success status throws here, at connect time; Java's HttpURLConnection
                // connects for any status and throws only when an error response's input stream is
                // read.
                throw new Java.IO.IOException($"{(int)_response.StatusCode} {_response.ReasonPhrase}");
            }
        }

        internal void Close()
        {
            _response?.Dispose();
        }
    }

    public class HttpURLConnection : URLConnection
    {
        internal HttpURLConnection(Uri uri)
            : base(uri)
        {
        }

        public void Disconnect()
        {
            Close();
        }
    }
}

namespace Java.Util
{
    // Months count from 0, as in Java; the time is local midnight of that day.
    public class GregorianCalendar : Java.Lang.Object
    {
        public GregorianCalendar(int year, int month, int dayOfMonth)
        {
            // Out-of-range fields throw ArgumentOutOfRangeException: month 12 becomes 13 here,
            // whereas Java's lenient calendar rolls it to January of the next year.
            TimeInMillis = new DateTimeOffset(new DateTime(year, month + 1, dayOfMonth, 0, 0, 0, DateTimeKind.Local)).ToUnixTimeMilliseconds();
        }

        public long TimeInMillis { get; set; }
    }
}

namespace Java.Util.Regex
{
    public sealed class Pattern : Java.Lang.Object
    {
        private Pattern(string regex)
        {
            // Uses .NET regex syntax, which differs from java.util.regex in places; for example,
            // possessive quantifiers such as a*+ are rejected here.
            Regex = new System.Text.RegularExpressions.Regex(regex);
        }

        internal System.Text.RegularExpressions.Regex Regex { get; }

        public static Pattern Compile(string regex)
        {
            return new Pattern(regex);
        }
    }
}

namespace Org.Xml.Sax
{
    public interface IXMLReader : Android.Runtime.IJavaObject
    {
    }
}

namespace Android.Runtime
{
    public interface IJavaObject
    {
    }

    public static class Extensions
    {
        public static TResult JavaCast<TResult>(this IJavaObject instance) where TResult : class, IJavaObject
        {
            // This is a plain .NET cast of the same object, so it throws InvalidCastException
            // unless the object already is a TResult; Xamarin checks the Java type instead.
            return (TResult)instance;
        }
    }

    public enum JniHandleOwnership
    {
        DoNotTransfer = 0,
        TransferLocalRef = 1
    }

    [AttributeUsage(AttributeTargets.All)]
    public sealed class PreserveAttribute : Attribute
    {
        public bool AllMembers;
    }

    public static class ResourceIdManager
    {
        // Resource ids here are the designers' own numbers; there is no app resource table to rewrite them from.
        public static void UpdateIdValues()
        {
        }
    }
}
