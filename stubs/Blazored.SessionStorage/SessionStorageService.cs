// Stands in for the Blazored.SessionStorage package (not available here): window.sessionStorage
// through IJSRuntime, items as System.Text.Json text, the *AsString members raw.
using System.Text.Json;
using Microsoft.JSInterop;

namespace Blazored.SessionStorage;

public class SessionStorageService : ISessionStorageService
{
    private readonly IJSRuntime _jsRuntime;

    public SessionStorageService(IJSRuntime jsRuntime)
    {
        _jsRuntime = jsRuntime;
    }

    public async ValueTask<T> GetItemAsync<T>(string key, CancellationToken cancellationToken = default)
    {
        var json = await GetItemAsStringAsync(key, cancellationToken);
        // Text that is not JSON makes Deserialize throw here even when T is string, while the
        // package returns such text unchanged for a string T.
        return string.IsNullOrEmpty(json) ? default : JsonSerializer.Deserialize<T>(json);
    }

    public ValueTask SetItemAsync<T>(string key, T data, CancellationToken cancellationToken = default) =>
        SetItemAsStringAsync(key, JsonSerializer.Serialize(data), cancellationToken);

    public ValueTask<string> GetItemAsStringAsync(string key, CancellationToken cancellationToken = default) =>
        _jsRuntime.InvokeAsync<string>("sessionStorage.getItem", cancellationToken, key);

    public ValueTask SetItemAsStringAsync(string key, string data, CancellationToken cancellationToken = default) =>
        _jsRuntime.InvokeVoidAsync("sessionStorage.setItem", cancellationToken, key, data);

    public ValueTask RemoveItemAsync(string key, CancellationToken cancellationToken = default) =>
        _jsRuntime.InvokeVoidAsync("sessionStorage.removeItem", cancellationToken, key);
}
