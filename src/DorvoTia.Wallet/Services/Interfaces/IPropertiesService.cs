/*
 * Declares a typed key-value store with get, store, remove-one and clear-all.
 */
namespace DorvoTia.Wallet.Services.Interfaces
{
    public interface IPropertiesService
    {
        T Get<T>(string key);

        void Store<T>(T obj, string key);

        void Remove(string key);

        void Clear();
    }
}
