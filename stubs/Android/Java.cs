// Stand-in for the Android device/SDK surface (Java.Lang, Java.IO, Android.Runtime): Java objects are plain
// .NET objects (disposable, as bound objects are) and Java.IO.File wraps a real file.
using System;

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
