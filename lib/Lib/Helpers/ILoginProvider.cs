using Microsoft.AspNetCore.Components.Authorization;

namespace Welrodex.Lib.Helpers;

/// <summary>The login provider as library components see it: they follow sign-in and sign-out through its event.</summary>
public interface ILoginProvider
{
    event AuthenticationStateChangedHandler AuthenticationStateChanged;
}
