/*
 * Keeps the signed-in user as a UserSession stored encrypted in local storage under "UserSession".
 * It turns that session into claims for Blazor authorization and into bearer tokens for outgoing
 * calls. Login reuses a stored token while the server still returns a profile. Otherwise it runs
 * the JavaScript login through MyLib.LoginWeb3Auth, verifies the returned token with the service
 * client and saves the new session. Every write goes through UpdateAuthenticationState, which
 * either saves the session or clears it along with the cached return URL and adapter. Missing
 * profile details stop the redirect and are reported in the LoginResult instead.
 */
using System;
using System.Collections.Generic;
using System.Security.Claims;
using System.Threading.Tasks;
using Blazored.LocalStorage;
using Blazored.SessionStorage;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.WebAssembly.Authentication;
using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;
using Welrodex.App.Model;
using Welrodex.Client.Lib.Services;
using Welrodex.Lib.Helpers;
using Welrodex.Model;
using Welrodex.Model.Services;

namespace Welrodex.Client.Lib.Helpers;

/// <summary>
/// Acts as auth state, access token and login provider over one stored session, so a change written
/// through one role is seen by the others on their next read.
/// </summary>
public class Web3AuthenticationStateProvider : AuthenticationStateProvider, IAccessTokenProvider, ILoginProvider
{
    private readonly ISessionStorageService _sessionStorage;
    private readonly ILocalStorageService _localStorageService;
    private readonly ILogger<Web3AuthenticationStateProvider> _log;
    private readonly IJSRuntime _jsRuntime;
    private readonly ServiceClient _client;
    private readonly NavigationManager _navigation;
    /// <summary>
    /// The identity has no authentication type, so IsAuthenticated is false; this principal is
    /// returned whenever there is no usable session.
    /// </summary>
    private readonly ClaimsPrincipal _anonymous = new(new ClaimsIdentity());

    public Web3AuthenticationStateProvider(ISessionStorageService sessionStorage,
        ILocalStorageService localStorageService, ILogger<Web3AuthenticationStateProvider> log, IJSRuntime jsRuntime,
        ServiceClient client, NavigationManager navigation)
    {
        _sessionStorage = sessionStorage;
        _localStorageService = localStorageService;
        _log = log;
        _jsRuntime = jsRuntime;
        _client = client;
        _navigation = navigation;
    }

    /// <summary>
    /// Updates the server flag first, then the JavaScript side, then the stored session. The
    /// parameter is inverted, so disableAa true stores AaEnabled false. The flag is not one of the
    /// claims, so no state change is raised.
    /// </summary>
    public async Task DisableAa(bool disableAa)
    {
        await _client.UpdateGaslessDisabled(disableAa);
        await _jsRuntime.InvokeVoidAsync("MyLib.UpdateAa", !disableAa);

        var userSession = await GetUserSession();
        if (userSession != null)
        {
            userSession.AaEnabled = !disableAa;
            await UpdateAuthenticationState(userSession, false);
        }
    }

    /// <summary>
    /// Clears the JavaScript login and the stored session, raising a state change, then forces a
    /// full reload at url, or at the current page when url is null.
    /// </summary>
    public async Task Logout(string url = null)
    {
        await _jsRuntime.InvokeVoidAsync("MyLib.LogoutWeb3Auth");
        await UpdateAuthenticationState(null);
        _navigation.NavigateTo(url ?? _navigation.Uri, true);
    }

    /// <summary>
    /// True only when a profile is returned and its AaDisabled is false; a null profile gives
    /// false.
    /// </summary>
    public async Task<bool> IsAaEnabled()
    {
        var profile = await _client.GetProfile(null);
        return profile?.AaDisabled == false;
    }

    /// <summary>
    /// Any failure reading or decrypting the stored session yields the anonymous state instead of
    /// an exception. The "Web3Auth" authentication type makes the identity count as authenticated.
    /// </summary>
    public override async Task<AuthenticationState> GetAuthenticationStateAsync()
    {
        try
        {
            var userSession = await GetUserSession();
            if (userSession == null || !userSession.IsAuthenticated)
                return await Task.FromResult(new AuthenticationState(_anonymous));
            var claimsPrincipal = new ClaimsPrincipal(new ClaimsIdentity(GetClaims(userSession), "Web3Auth"));
            return await Task.FromResult(new AuthenticationState(claimsPrincipal));
        }
        catch
        {
            return await Task.FromResult(new AuthenticationState(_anonymous));
        }
    }

    /// <summary>
    /// Reads the same encrypted entry that UpdateAuthenticationState writes.
    /// </summary>
    public async Task<UserSession> GetUserSession()
    {
        return await _localStorageService.ReadEncryptedItemAsync<UserSession>("UserSession");
    }

    /// <summary>
    /// The method is chosen from the argument, then the stored session's method, then the
    /// "CachedAdapter" string saved after the last successful login. A working stored token with a
    /// complete profile returns at once with a redirect; otherwise the JavaScript login runs and
    /// its token is verified.
    /// </summary>
    public async Task<LoginResult> Login(LoginMethod? currentMethod, string returnUrl)
    {
        var loginResult = new LoginResult() { Session = await GetUserSession() ?? new UserSession() };
        currentMethod ??= loginResult.Session.Method;

        Console.Out.WriteLine($"Using method {currentMethod}");

        if (currentMethod == null)
        {
            var adapter = await _localStorageService.GetItemAsStringAsync("CachedAdapter");
            Console.Out.WriteLine("Using cached method " + adapter);
            // Any cached value other than "metamask" or "google" maps to Email, including an
            // unknown string.
            if (!string.IsNullOrWhiteSpace(adapter))
                currentMethod = adapter == "metamask"
                    ? LoginMethod.Metamask
                    : adapter == "google"
                        ? LoginMethod.Google
                        : LoginMethod.Email;
        }


        // A returnUrl passed here is cached in session storage, so a later Login or FinishLogin
        // call without one still redirects there.
        if (string.IsNullOrWhiteSpace(returnUrl))
            returnUrl = await _sessionStorage.GetItemAsStringAsync("CachedReturnUrl");
        else
            await _sessionStorage.SetItemAsStringAsync("CachedReturnUrl", returnUrl);


        ProfileMetadata activeProfile = null;

        // A stored token is tested by fetching the profile; a null profile or an exception clears
        // everything through RestartLogin.
        if (!string.IsNullOrWhiteSpace(loginResult.Session.Token))
        {
            try
            {
                Console.Out.WriteLine("Downloading already active profile. Session method: " +
                                      loginResult.Session.Method);
                activeProfile = await _client.GetProfile(null);

                if (activeProfile == null)
                    await RestartLogin();
            }
            catch (Exception ex)
            {
                _log.LogError(ex, "Existing token invalid");
                await RestartLogin();
            }
        }

        // Fast path: same method as the stored session and a live profile. Changed claims or AA
        // flag are copied into the session first, and a profile that needs no more input sends the
        // user on straight away.
        if (currentMethod != null && loginResult.Session.Method == currentMethod && activeProfile != null)
        {
            await ProcessUpdates(activeProfile, loginResult.Session);

            if (!ReadProfileImp(activeProfile, loginResult))
            {
                Console.Out.WriteLine("Finishing login");
                await FinishLogin(returnUrl);
                return loginResult;
            }
        }

        // methodSwitch goes to the JavaScript login and is true only when moving from one stored
        // method to another, not on a first choice.
        var methodSwitch = false;
        var previousMethod = loginResult.Session.Method;

        if (currentMethod != null && loginResult.Session.Method != currentMethod)
        {
            Console.Out.WriteLine("Setting method switch");
            methodSwitch = loginResult.Session.Method != null;
            loginResult.Session.Method = currentMethod;
            // Saved without notification so the new method is stored before the JavaScript login
            // runs; ExceptionProcessor puts previousMethod back if the attempt fails.
            await UpdateAuthenticationState(loginResult.Session, false);
        }

        // Reached when neither the argument, the stored session nor the cached adapter gives a
        // method; the result carries no error.
        if (loginResult.Session.Method == null)
        {
            Console.Out.WriteLine("No method specified");
            return loginResult;
        }

        try
        {
            // The method name is lower-cased, so LoginMethod.Google becomes "google", the same
            // form later saved to "CachedAdapter". Any status other than "connected" skips
            // verification and returns the result unchanged.
            var loginState =
                await _jsRuntime.InvokeAsync<LoginState>("MyLib.LoginWeb3Auth", currentMethod?.ToString()?.ToLower(),
                    methodSwitch);
            if (loginState.status == "connected")
            {
                try
                {
                    // The loaded profile's id, when there is one, is sent along with the new
                    // bearer token and the OAuth id token.
                    var verification = await _client.VerifyToken("Bearer " + loginState.token, loginState.user?.oAuthIdToken,
                        activeProfile?.Id);

                    var profile = verification?.Profile;

                    if (verification == null)
                    {
                        loginResult.Error = "Verification failed";
                        return loginResult;
                    }

                    if (!verification.IsSuccessful)
                    {
                        // Only this exact error string resets the whole login; any other error is
                        // just reported.
                        if (verification.Error == "Token validation failed")
                        {
                            await RestartLogin();
                            return loginResult;
                        }

                        loginResult.Error = verification.Error;
                        return loginResult;
                    }

                    if (profile == null)
                    {
                        loginResult.Error = "No profile returned";
                        return loginResult;
                    }

                    //User session
                    loginResult.Session.UserName = profile.MasterUserId ?? profile.Id;
                    // E-mail falls back to the wallet address. The stored token is the service's
                    // verification token, not the token from the JavaScript login.
                    loginResult.Session.Email = profile.Email ?? loginState.address;
                    loginResult.Session.Token = profile.VerificationToken;
                    loginResult.Session.Wallet = loginState.address;
                    loginResult.Session.ChainId = loginState.chain;
                    loginResult.Session.Expiration = profile.VerificationExpiry;
                    loginResult.Session.AaEnabled = !profile.AaDisabled;
                    loginResult.Session.Claims = profile.Claims;
                    // Saved with notification so components see the new claims, and then the
                    // adapter is cached for a later Login called without a method.
                    await UpdateAuthenticationState(loginResult.Session);
                    await _localStorageService.SetItemAsStringAsync("CachedAdapter",
                        currentMethod?.ToString().ToLower());

                    //Post login checks
                    if (!ReadProfileImp(profile, loginResult))
                    {
                        await FinishLogin(returnUrl);
                        return loginResult;
                    }
                }
                catch (Exception ex)
                {
                    // Wrapping sends inner failures to the outer catch, so the reported error
                    // becomes "Authentication failed".
                    throw new Exception("Authentication failed", ex);
                }
            }
        }
        catch (Exception ex)
        {
            await ExceptionProcessor(previousMethod, ex, loginResult);
        }

        return loginResult;
    }

    /// <summary>
    /// Errors mentioning an unconnected or not-ready wallet are logged but not shown. The profile
    /// flags are cleared so no detail prompts appear. A method set just before the failed attempt
    /// is rolled back to previousMethod without notification, but only when previousMethod is not
    /// null.
    /// </summary>
    private async Task ExceptionProcessor(LoginMethod? previousMethod, Exception ex, LoginResult loginResult)
    {
        if (!ex.Message.Contains("Wallet is not connected.") && !ex.Message.Contains("not ready yet"))
            loginResult.Error = ex.Message;
        loginResult.SetEmail = false;
        loginResult.SetNewsletter = false;
        loginResult.EmailNotVerified = false;

        if (previousMethod != null && loginResult.Session.Method != previousMethod)
        {
            loginResult.Session.Method = previousMethod;
            await UpdateAuthenticationState(loginResult.Session, false);
        }

        _log.LogError(ex, "Error occured");
    }

    /// <summary>
    /// Copies claims and the AA flag into the stored session only when HasUpdates reports a
    /// difference, without raising a state change.
    /// </summary>
    private async Task ProcessUpdates(ProfileMetadata activeProfile, UserSession userSession)
    {
        if (activeProfile == null || userSession == null)
            return;

        if (activeProfile.HasUpdates(userSession))
        {
            userSession.Claims = activeProfile.Claims;
            userSession.AaEnabled = !activeProfile.AaDisabled;
            await UpdateAuthenticationState(userSession, false);
        }
    }


    /// <summary>
    /// Returns true when the profile still needs input: a blank e-mail, no newsletter answer, or an
    /// unverified e-mail. Each flag is set on its own; for example, an e-mail that is present but
    /// unverified gives SetEmail false and EmailNotVerified true. A false result lets the caller
    /// finish login.
    /// </summary>
    private static bool ReadProfileImp(ProfileMetadata profile, LoginResult loginResult)
    {
        if (string.IsNullOrWhiteSpace(profile.Email) || profile.Newsletter == null || (!profile.EmailVerified))
        {
            loginResult.SetEmail = string.IsNullOrWhiteSpace(profile.Email);
            loginResult.SetNewsletter = profile.Newsletter == null;
            loginResult.EmailNotVerified = !profile.EmailVerified;
            loginResult.Email = profile.Email ?? string.Empty;
            return true;
        }

        return false;
    }


    /// <summary>
    /// Falls back to the cached return URL, always removes it, and reloads the page at that URL or
    /// at the root.
    /// </summary>
    public async Task FinishLogin(string returnUrl)
    {
        if (string.IsNullOrWhiteSpace(returnUrl))
            returnUrl = await _sessionStorage.GetItemAsStringAsync("CachedReturnUrl");

        await _sessionStorage.RemoveItemAsync("CachedReturnUrl");
        _navigation.NavigateTo(string.IsNullOrWhiteSpace(returnUrl) ? "/" : returnUrl, true);
    }

    /// <summary>
    /// Clears the stored session and then the JavaScript login, and reloads the page at the cached
    /// return URL or at the root.
    /// </summary>
    public async Task RestartLogin()
    {
        // Read before UpdateAuthenticationState(null), which removes it.
        var returnUrl = await _sessionStorage.GetItemAsStringAsync("CachedReturnUrl");
        await UpdateAuthenticationState(null);
        await _jsRuntime.InvokeVoidAsync("MyLib.LogoutWeb3Auth");

        await _sessionStorage.RemoveItemAsync("CachedReturnUrl");
        _navigation.NavigateTo(string.IsNullOrWhiteSpace(returnUrl) ? "/" : returnUrl, true);
    }


    /// <summary>
    /// The one writer of the stored session. A session is saved encrypted, while null removes it
    /// along with the cached return URL and adapter. With notify false nothing is raised, which
    /// internal updates rely on.
    /// </summary>
    public async Task<AuthenticationState> UpdateAuthenticationState(UserSession userSession, bool notify = true)
    {
        ClaimsPrincipal claimsPrincipal;

        if (userSession != null)
        {
            claimsPrincipal = new ClaimsPrincipal(new ClaimsIdentity(GetClaims(userSession), "Web3Auth"));
            Console.Out.WriteLine("Saving to session");
            await _localStorageService.SaveItemEncryptedAsync("UserSession", userSession);
        }
        else
        {
            Console.Out.WriteLine("Removing session");
            claimsPrincipal = _anonymous;
            await _localStorageService.RemoveItemAsync("UserSession");
            await _sessionStorage.RemoveItemAsync("CachedReturnUrl");
            await _localStorageService.RemoveItemAsync("CachedAdapter");
        }

        var authState = new AuthenticationState(claimsPrincipal);
        if (notify)
            NotifyAuthenticationStateChanged(Task.FromResult(authState));
        return authState;
    }

    /// <summary>
    /// Missing values become empty strings. The wallet goes in the Authentication claim and the
    /// chain id in Country, and the Claims value is cast to int and stored as text.
    /// </summary>
    private static List<Claim> GetClaims(UserSession userSession)
    {
        return new List<Claim>
        {
            new(ClaimTypes.Name, userSession.Email ?? string.Empty), //Default to email
            new("sub", userSession.UserName ?? string.Empty),
            new(ClaimTypes.NameIdentifier, userSession.UserName ?? string.Empty),
            //Meta properties
            new(ClaimTypes.Authentication, userSession.Wallet ?? string.Empty),
            new(ClaimTypes.Country, userSession.ChainId ?? string.Empty),
            new("method", userSession.Method?.ToString().ToLower() ?? string.Empty),
            new("claims", ((int)userSession.Claims).ToString()),
        };
    }

    /// <summary>
    /// Starts as RequiresRedirect and becomes Success only when a stored token exists and its
    /// expiry is later than the current UTC time. A missing expiry or a failed read keeps the
    /// redirect result.
    /// </summary>
    public async ValueTask<AccessTokenResult> RequestAccessToken()
    {
        var result = new AccessTokenResult(AccessTokenResultStatus.RequiresRedirect, new AccessToken(), null);

        try
        {
            var userSession = await _localStorageService.ReadEncryptedItemAsync<UserSession>("UserSession");
            if (userSession != null && !string.IsNullOrWhiteSpace(userSession.Token))
            {
                var currentTime = DateTime.UtcNow;
                if (userSession.Expiration != null && currentTime < userSession.Expiration)
                {
                    var token = userSession.Token ?? "";
                    result = new AccessTokenResult(AccessTokenResultStatus.Success,
                        new AccessToken { Value = token, Expires = userSession.Expiration.Value }, null);
                }
            }
        }
        catch
        {
            //ignored
        }

        return result;
    }

    /// <summary>
    /// The options are ignored, so the result matches the parameterless overload.
    /// </summary>
    public async ValueTask<AccessTokenResult> RequestAccessToken(AccessTokenRequestOptions options)
    {
        return await RequestAccessToken();
    }

    /// <summary>
    /// Fetches the profile for the given auth result and syncs changed claims and AA flag into the
    /// stored session before returning it.
    /// </summary>
    public async Task<ProfileMetadata> GetProfile(AuthenticationResult authState)
    {
        var profile = await _client.GetProfile(authState);
        var userSession = await GetUserSession();
        await ProcessUpdates(profile, userSession);
        return profile;
    }

    /// <summary>
    /// Forwards to the base event, so ILoginProvider subscribers get the same notifications that
    /// NotifyAuthenticationStateChanged raises.
    /// </summary>
    event AuthenticationStateChangedHandler ILoginProvider.AuthenticationStateChanged
    {
        add => base.AuthenticationStateChanged += value;
        remove => base.AuthenticationStateChanged -= value;
    }
}
