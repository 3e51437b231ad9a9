using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;
using Blazored.LocalStorage;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.Extensions.Configuration;
using Welrodex.Model.Exceptions;

namespace Welrodex.Lib.Helpers;

/// <summary>
/// Calls a service through a named HttpClient whose base address is the configured endpoint. The
/// client's handler adds the user's bearer token unless a request is marked Anonymous, which is
/// done for anonymous:true and for an AuthenticationResult that is not authenticated. A non-2xx
/// answer throws WelrodexException with the body the server sent; an empty JSON body throws
/// JsonException. Query values that are null are left out.
/// </summary>
public abstract class ServiceClientBase
{
    /// <summary>Request option telling the bearer-token handler to send the request without a token.</summary>
    public static readonly HttpRequestOptionsKey<bool> Anonymous = new("Welrodex.Anonymous");

    /// <summary>Request option telling the bearer-token handler to send the request without a token when the user has none.</summary>
    public static readonly HttpRequestOptionsKey<bool> TokenIfAny = new("Welrodex.TokenIfAny");

    private readonly IHttpClientFactory _httpClientFactory;
    private readonly string _clientName;

    protected ServiceClientBase(IHttpClientFactory httpClientFactory, IConfiguration configuration,
        ILocalStorageService localStorage, string clientName, string endpointConfigKey)
    {
        _httpClientFactory = httpClientFactory;
        _clientName = clientName;
        ServiceEndpoint = configuration[endpointConfigKey];
    }

    /// <summary>The absolute base URL of the service, from configuration.</summary>
    public string ServiceEndpoint { get; }

    /// <summary>False after a call found the service unreachable.</summary>
    public bool IsOnline { get; private set; } = true;

    protected void SetOnline() => IsOnline = true;
    protected void SetOffline() => IsOnline = false;

    protected async Task<T> GetJson<T>(string path, AuthenticationResult auth, JsonSerializerOptions options,
        params (string key, string val)[] query)
    {
        var body = await Read(await Send(HttpMethod.Get, path, query, null, IsAnonymous(auth)));
        return JsonSerializer.Deserialize<T>(body, options);
    }

    protected Task<T> GetJson<T>(string path, JsonSerializerOptions options, params (string key, string val)[] query) =>
        GetJson<T>(path, null, options, query);

    /// <summary>Like GetJson, but reads the body whatever the status.</summary>
    protected async Task<T> GetJsonResponse<T>(string path, AuthenticationResult auth, JsonSerializerOptions options,
        params (string key, string val)[] query)
    {
        var response = await Send(HttpMethod.Get, path, query, null, IsAnonymous(auth));
        return JsonSerializer.Deserialize<T>(await response.Content.ReadAsStringAsync(), options);
    }

    protected async Task<string> GetString(string path, AuthenticationResult auth, params (string key, string val)[] query) =>
        await Read(await Send(HttpMethod.Get, path, query, null, IsAnonymous(auth)));

    protected Task<string> GetString(string path, params (string key, string val)[] query) => GetString(path, null, query);

    /// <summary>Posts the body as JSON; true when the service accepted it.</summary>
    protected async Task<bool> Post<T>(string path, T body, JsonSerializerOptions options, params (string key, string val)[] query)
    {
        await Read(await Send(HttpMethod.Post, path, query, JsonContent(body, options), false));
        return true;
    }

    /// <summary>Posts like Post, to a route that needs no user: the user's token goes along only when there is one.</summary>
    protected async Task<bool> PostWithTokenIfAny<T>(string path, T body, JsonSerializerOptions options)
    {
        await Read(await Send(HttpMethod.Post, path, [], JsonContent(body, options), false, tokenIfAny: true));
        return true;
    }

    protected async Task<TRes> PostAndFetch<TReq, TRes>(string path, TReq body, JsonSerializerOptions options, bool anonymous = false)
    {
        var answer = await Read(await Send(HttpMethod.Post, path, [], JsonContent(body, options), anonymous));
        return JsonSerializer.Deserialize<TRes>(answer, options);
    }

    /// <summary>Posts plain text and returns the text answered.</summary>
    protected async Task<string> PostString(string path, string body, params (string key, string val)[] query) =>
        await Read(await Send(HttpMethod.Post, path, query, new StringContent(body ?? string.Empty, Encoding.UTF8, "text/plain"), false));

    /// <summary>Calls an absolute URL of this service (a webhook); the answer is not read.</summary>
    public async Task HttpGet(string absoluteUrl, AuthenticationResult auth)
    {
        await Read(await Send(HttpMethod.Get, absoluteUrl, [], null, IsAnonymous(auth)));
    }

    /// <summary>Posts the chosen file as multipart form data (field "file").</summary>
    public async Task<T> UploadFile<T>(string path, InputFileChangeEventArgs e, AuthenticationResult auth = null)
    {
        var file = new StreamContent(e.File.OpenReadStream(e.File.Size));
        file.Headers.ContentType = new MediaTypeHeaderValue(string.IsNullOrEmpty(e.File.ContentType) ? "application/octet-stream" : e.File.ContentType);
        var content = new MultipartFormDataContent { { file, "file", e.File.Name } };
        var body = await Read(await Send(HttpMethod.Post, path, [], content, IsAnonymous(auth)));
        return JsonSerializer.Deserialize<T>(body);
    }

    private static bool IsAnonymous(AuthenticationResult auth) => auth?.IsAuthenticated == false;

    private static StringContent JsonContent<T>(T body, JsonSerializerOptions options) =>
        new(JsonSerializer.Serialize(body, options), Encoding.UTF8, "application/json");

    private async Task<HttpResponseMessage> Send(HttpMethod method, string path, (string key, string val)[] query,
        HttpContent content, bool anonymous, bool tokenIfAny = false)
    {
        var url = QueryHelpers.AddQueryString(path,
            query.Where(q => q.val != null).Select(q => new KeyValuePair<string, string>(q.key, q.val)));
        var request = new HttpRequestMessage(method, url) { Content = content };
        if (anonymous)
            request.Options.Set(Anonymous, true);
        if (tokenIfAny)
            request.Options.Set(TokenIfAny, true);
        return await _httpClientFactory.CreateClient(_clientName).SendAsync(request);
    }

    private static async Task<string> Read(HttpResponseMessage response)
    {
        var body = await response.Content.ReadAsStringAsync();
        if (!response.IsSuccessStatusCode)
            throw new WelrodexException(string.IsNullOrWhiteSpace(body) ? $"{(int)response.StatusCode} {response.ReasonPhrase}" : body);
        return body;
    }
}
