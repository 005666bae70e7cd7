/*
 * A key-value store that persists strings or objects by key, reads them back as Result values,
 * deletes keys, and can save, clear or erase the store.
 */
using ObroRia.Common;

namespace ObroRia.Services.Interfaces
{
    public interface IPersistenceService
    {
        Result Persist(string key, string value);

        Result Persist<T>(string key, T value);

        Result<string> GetString(string key);

        Result<T> GetObject<T>(string key);

        Result Delete(string key);

        Result Save();

        Result Clear();

        Result Erase();
    }
}
