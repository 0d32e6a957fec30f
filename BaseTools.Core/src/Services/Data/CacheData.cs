/*
 * Holds a cached value with its flags; IsActual is true only when the entry exists and has not
 * expired.
 */
namespace BaseTools.Core.Services.Data
{
    public class CacheData<T>
    {
        public T Data { get; set; }
      
        public bool IsActual { get => IsExist && !IsExpired; }

        public bool IsExpired { get; set; }

        public bool IsExist { get; set; }
    }
}
