/*
 * Code-behind for a login page that reads the login method and return URL from the query string
 * and has the authentication state provider run the login. Each time parameters are set, it asks
 * JavaScript whether MetaMask is installed, then calls ProcessLogin, which stores the login result
 * and prefills the email form. The email, newsletter and resend handlers each finish by calling
 * FinishLogin with the same return URL.
 */
using Welrodex.Lib.Shared;
using Welrodex.Model;
using Welrodex.Model.Services;
using Welrodex.Client.Lib.Helpers;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using System.ComponentModel.DataAnnotations;

namespace Welrodex.Client.Lib.Pages;

public partial class Login
{
	[Inject] IJSRuntime? JsRuntime { get; set; }
	[Inject] ServiceClient? Client { get; set; }
	[Inject] Web3AuthenticationStateProvider? AuthenticationStateProvider { get; set; }
	[Inject] NavigationManager? Navigation { get; set; }
	[SupplyParameterFromQuery(Name = "method")] [Parameter] public string? Method { get; set; }
	[SupplyParameterFromQuery(Name = "returnUrl")] [Parameter] public string? ReturnUrl { get; set; }

	private class EmailForm
	{
		[Required(AllowEmptyStrings = false)]
		[EmailAddress]
		public string? Email { get; set; }

		public bool Newsletter { get; set; }
	}

	private EmailForm _emailForm = new();
	private LoginResult _loginResult = new();
	private bool _metamaskSupported;
	private bool _initialized;
	/// <summary>
	/// A missing or unparseable query value gives null instead of throwing.
	/// </summary>
	LoginMethod? GetMethod() { return Enum.TryParse<LoginMethod>(Method ?? string.Empty, out var method) ? method : null; }

	protected override async Task OnParametersSetAsync()
	{
		await base.OnParametersSetAsync();
		_metamaskSupported = await JsRuntime.InvokeAsync<bool>("MyLib.IsMetamaskInstalled");
		await ProcessLogin();
		_initialized = true;
	}

	async Task SetMethod(LoginMethod? method)
	{
		// A null method becomes an empty string, which GetMethod turns back into null.
		Method = method.ToString();
		await ProcessLogin();
	}

	async Task ProcessLogin()
	{
		try
		{
			// The flag is false while the provider works, and the finally block sets it back even
			// if Login throws.
			_initialized = false;
			_loginResult = await AuthenticationStateProvider.Login(GetMethod(), ReturnUrl);
			// A method from the query wins; otherwise the one recorded in the session is kept.
			Method ??= _loginResult?.Session?.Method?.ToString();
			_emailForm.Email = _loginResult?.Email ?? string.Empty;
		}
		finally
		{
			_initialized = true;
		}
	}

	async Task ReSendVerification() { await AuthenticationStateProvider.FinishLogin(ReturnUrl); }
	async Task Newsletter(bool signUp)
	{
		await Client.UpdateNewsletter(signUp);
		await AuthenticationStateProvider.FinishLogin(ReturnUrl);
	}

	async Task RestartLogin() { await AuthenticationStateProvider.RestartLogin(); }

	async Task SetEmail()
	{
		// The email is lowercased once, so the server and the session get the same value.
		var email = _emailForm.Email.ToLower();
		var profileResult = await Client.UpdateNewsletter(email, _emailForm.Newsletter);
		var session = await AuthenticationStateProvider.GetUserSession();
		session.Email = email;
		// The session takes the verification token and expiry from the returned profile, and the
		// state is updated before login finishes.
		session.Token = profileResult.Profile.VerificationToken!;
		session.Expiration = profileResult.Profile.VerificationExpiry;
		await AuthenticationStateProvider.UpdateAuthenticationState(session);
		await AuthenticationStateProvider.FinishLogin(ReturnUrl);
	}
}
