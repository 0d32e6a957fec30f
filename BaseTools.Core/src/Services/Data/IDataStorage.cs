/*
 * Asynchronous store that reads and writes typed values by string key.
 */
using System.Threading.Tasks;

namespace BaseTools.Core.Services.Data
{
    public interface IDataStorage
    {
        Task<T> ReadAsync<T>(string key);

        Task WriteAsync<T>(string key, T value);
    }
}
