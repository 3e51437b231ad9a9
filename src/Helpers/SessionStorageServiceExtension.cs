/*
 * Saves values to local storage as the Base64 text of their UTF-8 JSON, and reverses those steps
 * on read. Both methods must therefore be used as a pair for any key.
 */
using System.Text;
using Blazored.LocalStorage;
using System.Text.Json;

namespace Welrodex.Client.Lib.Helpers;

public static class SessionStorageServiceExtension
{
    public static async Task SaveItemEncryptedAsync<T>(this ILocalStorageService localStorageService, string key, T item)
    {
        var serializedData = JsonSerializer.Serialize(item);
        var bytes = Encoding.UTF8.GetBytes(serializedData);
        var bytesBase64 = Convert.ToBase64String(bytes);
        await localStorageService.SetItemAsync(key, bytesBase64);
    }
 
    public static async Task<T> ReadEncryptedItemAsync<T>(this ILocalStorageService localStorageService, string key) where T : class
    {
        var bytesBase64 = await localStorageService.GetItemAsync<string>(key);
        // A missing or blank entry returns null instead of throwing, which is why T is limited to
        // reference types.
        if (string.IsNullOrWhiteSpace(bytesBase64))
            return null;
        // Each step undoes one step of SaveItemEncryptedAsync in reverse order: Base64 to bytes,
        // bytes to UTF-8 text, then text to T.
        var unencryptedData = Convert.FromBase64String(bytesBase64);
        var decodedString = Encoding.UTF8.GetString(unencryptedData);
        return JsonSerializer.Deserialize<T>(decodedString);
    }
}
