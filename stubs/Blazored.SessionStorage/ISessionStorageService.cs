// Stands in for the Blazored.SessionStorage package (not available here): the members the code uses.
namespace Blazored.SessionStorage;

public interface ISessionStorageService
{
    ValueTask<T> GetItemAsync<T>(string key, CancellationToken cancellationToken = default);
    ValueTask SetItemAsync<T>(string key, T data, CancellationToken cancellationToken = default);
    ValueTask<string> GetItemAsStringAsync(string key, CancellationToken cancellationToken = default);
    ValueTask SetItemAsStringAsync(string key, string data, CancellationToken cancellationToken = default);
    ValueTask RemoveItemAsync(string key, CancellationToken cancellationToken = default);
}
