using System.Security.Claims;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;

namespace Welrodex.Lib.Helpers;

public static class AuthenticationExtensions
{
    /// <summary>Reads the current state from the provider; never returns null.</summary>
    public static async Task<AuthenticationResult> Authenticate(this AuthenticationStateProvider provider)
    {
        return await (await provider.GetAuthenticationStateAsync()).Authenticate();
    }

    /// <summary>Maps the claims the login provider writes onto an AuthenticationResult; never returns null.</summary>
    public static Task<AuthenticationResult> Authenticate(this AuthenticationState state)
    {
        var user = state?.User;
        if (user?.Identity?.IsAuthenticated != true)
            return Task.FromResult(new AuthenticationResult { IsAuthenticated = false });

        return Task.FromResult(new AuthenticationResult
        {
            IsAuthenticated = true,
            UserId = user.FindFirst("sub")?.Value ?? user.FindFirst(ClaimTypes.NameIdentifier)?.Value,
            Email = user.FindFirst(ClaimTypes.Name)?.Value,
        });
    }

    /// <summary>Sends the user to the login page, coming back to the current page afterwards.</summary>
    public static void LogIn(this NavigationManager navigation)
    {
        navigation.NavigateTo($"login?returnUrl={Uri.EscapeDataString(navigation.Uri)}");
    }
}
