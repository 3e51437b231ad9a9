using System.Security.Claims;
using Microsoft.AspNetCore.Components.Authorization;

namespace Welrodex.Model.Services;

/// <summary>Reads the claims the login provider writes (see its GetClaims).</summary>
public static class AuthenticationStateExtensions
{
    /// <summary>False for a null state, i.e. before the state has been loaded.</summary>
    public static bool IsLoggedIn(this AuthenticationState state) => state?.User.Identity?.IsAuthenticated == true;

    public static string GetChainId(this ClaimsPrincipal user) => user.FindFirst(ClaimTypes.Country)?.Value;

    public static bool HasClaim(this ClaimsPrincipal user, ProfileClaims claim) =>
        int.TryParse(user.FindFirst("claims")?.Value, out var claims) && ((ProfileClaims)claims).HasFlag(claim);

    public static bool IsMethod(this ClaimsPrincipal user, LoginMethod method) =>
        user.FindFirst("method")?.Value == method.ToString().ToLower();
}
