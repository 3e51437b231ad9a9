using System.Net.Http.Headers;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.WebAssembly.Authentication;
using Welrodex.Lib.Helpers;

namespace Welrodex.Client;

/// <summary>
/// Handler of the "WebAPI" client: adds the signed-in user's token as the bearer token. Without a
/// usable token it throws AccessTokenNotAvailableException, which the service clients take for
/// "offline". Requests marked ServiceClientBase.Anonymous go as they are, and so do those marked
/// ServiceClientBase.TokenIfAny when there is no token.
/// </summary>
public class BearerTokenHandler : DelegatingHandler
{
    private readonly IAccessTokenProvider _tokenProvider;
    private readonly NavigationManager _navigation;

    public BearerTokenHandler(IAccessTokenProvider tokenProvider, NavigationManager navigation)
    {
        _tokenProvider = tokenProvider;
        _navigation = navigation;
    }

    protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
    {
        if (!request.Options.TryGetValue(ServiceClientBase.Anonymous, out var anonymous) || !anonymous)
        {
            var result = await _tokenProvider.RequestAccessToken();
            if (result.TryGetToken(out var token))
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token.Value);
            else if (!request.Options.TryGetValue(ServiceClientBase.TokenIfAny, out var optional) || !optional)
                throw new AccessTokenNotAvailableException(_navigation, result, null);
        }
        return await base.SendAsync(request, cancellationToken);
    }
}
