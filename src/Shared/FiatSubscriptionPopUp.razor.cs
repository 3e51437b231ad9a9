/*
 * A Blazor component that shows a credits or "Subscribe" link and two Bootstrap modals: one embeds
 * a pricing page for subscribing, the other offers a one-time payment by Stripe or crypto. On
 * initialization it reads the authentication state and sets the link's visibility from the profile
 * claims. It also acts on "startPlan" and "topUp" in the query, loads credit status, hooks
 * SubscribeHandler and navigation events, and starts a one-minute timer. The modals are opened and
 * closed through JavaScript functions under MyLib, and the script calls SubscriptionFinished back
 * through a reference registered after the first render. Dispose detaches the handlers, drops the
 * timer and releases that reference.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Flurl;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.JSInterop;
using Welrodex.App.Model;
using Welrodex.Client.Lib.Data;
using Welrodex.Client.Lib.Helpers;
using Welrodex.Lib.Helpers;
using Welrodex.Lib.Shared;
using Welrodex.Model;
using Welrodex.Model.Services;
namespace Welrodex.Client.Lib.Shared;

public class FiatSubscriptionPopUp : ComponentBase, IDisposable
{
	[Inject]
	private SubscribeHandler SubscribeHandler { get; set; }
	[Inject]
	private NavigationManager NavigationManager { get; set; }
	[Inject]
	private IJSRuntime _jsRuntime { get; set; }
	[Inject]
	private ServiceClient ServiceClient { get; set; }
	[Inject]
	private ChainServiceClient ChainClient { get; set; }
	[Inject]
	private Web3AuthenticationStateProvider AuthenticationStateProvider { get; set; }
	[Parameter]
	public string Feature { get; set; } = "deployment tools";
	[Parameter]
	public Blockchain Chain { get; set; }
	private bool _approve;
	/// <summary>
	/// Null or false renders the plan list with payment buttons in the buy modal, and true replaces
	/// it with an iframe of _url; StartCryptoPayment sets it to true and SubscriptionFinished
	/// resets it to null.
	/// </summary>
	private bool? _crypto;
	/// <summary>
	/// True unless the profile carries the AllowUnlock claim, and only decides whether the link is
	/// drawn; both modals are always rendered.
	/// </summary>
	private bool _isVisible;

	private AuthenticationResult _authenticationResult;
	private ProfileMetadata Profile;
	private string pricingEmbed;
	private string _url;
	/// <summary>
	/// Stays null until UpdateCredits gets a status; a null value makes "_credits &gt; 0" false, so
	/// the link reads "Subscribe".
	/// </summary>
	private int? _credits;
	/// <summary>
	/// Compared against 120 minutes in ShowSubscribe to decide whether the subscribe prompt is
	/// raised.
	/// </summary>
	private TimeSpan _leaseTime;
	private System.Timers.Timer _timer;
	private bool _hideClose;
	private SubscriptionStatus _status;
	private DotNetObjectReference<FiatSubscriptionPopUp> _dotNetReference;

	[Parameter, SupplyParameterFromQuery(Name = "contractMakerSessionId")]
	public string StripeSessionId { get; set; }

	[Parameter]
	public bool DisableSubscribePopUps { get; set; }
	/// <summary>
	/// Shown above the pricing iframe in the subscribe modal; OnAfterRenderAsync sets it to null
	/// after every render, so the next render drops it.
	/// </summary>
	public string OneTimeMessage { get; set; }

	/// <summary>
	/// The link gets sequence numbers 0–7, and each modal helper sits in its own region (8 and 9)
	/// so the helpers can restart numbering at 0 without clashing.
	/// </summary>
	protected override void BuildRenderTree(RenderTreeBuilder builder)
	{
		if (_isVisible)
		{
			builder.OpenElement(0, "div");
			builder.AddAttribute(1, "class", "frame111-frame126");
			builder.OpenElement(2, "a");
			builder.AddAttribute(3, "href", "javascript:void(0);");
			// Passing null clears OneTimeMessage and opens the subscribe modal without a forced
			// re-render.
			builder.AddAttribute(4, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ExternalSubscribe(null)));
			if (_credits > 0)
			{
				builder.AddContent(5, "Credits: ");
				builder.AddContent(6, _credits);
			}
			else
			{
				builder.AddContent(7, "Subscribe");
			}
			builder.CloseElement();
			builder.CloseElement();
		}

		builder.OpenRegion(8);
		RenderSubscribeModal(builder);
		builder.CloseRegion();

		builder.OpenRegion(9);
		RenderBuyModal(builder);
		builder.CloseRegion();
	}

	/// <summary>
	/// Leaves three nested divs open, so every caller must add its content and then close three
	/// elements; the static backdrop and disabled keyboard mean the modal closes only through its
	/// own buttons or script.
	/// </summary>
	private void OpenModal(RenderTreeBuilder builder, string id)
	{
		builder.OpenElement(0, "div");
		builder.AddAttribute(1, "class", "modal fade");
		builder.AddAttribute(2, "id", id);
		builder.AddAttribute(3, "data-bs-backdrop", "static");
		builder.AddAttribute(4, "data-bs-keyboard", "false");
		builder.AddAttribute(5, "tabindex", "-1");
		builder.AddAttribute(6, "role", "dialog");
		builder.AddAttribute(7, "aria-labelledby", "exampleModalLabel");
		builder.AddAttribute(8, "aria-hidden", "true");
		builder.OpenElement(9, "div");
		builder.AddAttribute(10, "class", "modal-dialog");
		builder.AddAttribute(11, "role", "document");
		builder.OpenElement(12, "div");
		builder.AddAttribute(13, "class", "modal-content");
	}

	private void RenderSubscribeModal(RenderTreeBuilder builder)
	{
		builder.OpenRegion(0);
		OpenModal(builder, "subscribeModal");

		builder.OpenElement(1, "div");
		builder.AddAttribute(2, "class", "modal-header");
		builder.AddMarkupContent(3, "<h5 class=\"modal-title\" id=\"exampleModalLabel\">Subscribe&nbsp;</h5>");
		if (!_hideClose)
		{
			builder.AddMarkupContent(4, "<button type=\"button\" class=\"close\" data-bs-dismiss=\"modal\" aria-label=\"Close\"><span aria-hidden=\"true\">&times;</span></button>");
		}
		builder.CloseElement();

		if (!string.IsNullOrWhiteSpace(OneTimeMessage))
		{
			builder.OpenElement(5, "div");
			builder.AddAttribute(6, "class", "frame111-frame127");
			builder.AddMarkupContent(7, "<img src=\"_content/Welrodex.Client.Lib/assets/icon_info.svg\" alt=\"24generalinfo2761953\" class=\"frame111-image24generalinfo\">");
			builder.OpenElement(8, "span");
			builder.AddAttribute(9, "class", "frame111-text10 smsm-Regular");
			builder.AddContent(10, OneTimeMessage);
			builder.CloseElement();
			builder.CloseElement();
		}

		builder.OpenElement(11, "div");
		builder.AddAttribute(12, "class", "modal-body row");
		builder.OpenElement(13, "div");
		builder.AddAttribute(14, "class", "col col-12");
		builder.OpenElement(15, "iframe");
		// The current page address is percent-encoded and passed as baseUrl. pricingEmbed is reset
		// by SetDefaultUrl and can be extended by ExternalSubscribe.
		builder.AddAttribute(16, "src", pricingEmbed + "/pricingembed?baseUrl=" + Uri.EscapeDataString(NavigationManager.Uri));
		builder.AddAttribute(17, "id", "pricingiframe");
		builder.AddAttribute(18, "scrolling", "no");
		builder.AddAttribute(19, "width", "100%");
		builder.AddAttribute(20, "data-hj-allow-iframe");
		builder.CloseElement();
		builder.CloseElement();
		builder.AddMarkupContent(21, "<div class=\"col col-12\"><p><a href=\"https://www.platform.example/Pricing\" target=\"_blank\">Read more about subscriptions</a>\r\n\t\t\t\t\t\t&bull;\r\n\t\t\t\t\t\t<a href=\"mailto:info@platform.example\">Contact support</a></p></div>");
		builder.CloseElement();

		builder.CloseElement();
		builder.CloseElement();
		builder.CloseElement();
		builder.CloseRegion();
	}

	private void RenderBuyModal(RenderTreeBuilder builder)
	{
		builder.OpenRegion(0);
		OpenModal(builder, "buyModal");

		builder.OpenElement(1, "div");
		builder.AddAttribute(2, "class", "modal-header");
		builder.AddMarkupContent(3, "<h5 class=\"modal-title\" id=\"exampleModalLabel\">One-time payment&nbsp;</h5>");
		builder.OpenElement(4, "button");
		builder.AddAttribute(5, "type", "button");
		builder.AddAttribute(6, "class", "close");
		builder.AddAttribute(7, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseBuy));
		builder.AddAttribute(8, "aria-label", "Close");
		builder.AddMarkupContent(9, "<span aria-hidden=\"true\">&times;</span>");
		builder.CloseElement();
		builder.CloseElement();

		// Only an explicit true shows the crypto iframe; null, the value after
		// SubscriptionFinished, falls to the plan list.
		if (_crypto == true)
		{
			builder.OpenElement(10, "div");
			builder.AddAttribute(11, "class", "modal-body");
			builder.OpenElement(12, "iframe");
			builder.AddAttribute(13, "src", _url);
			builder.AddAttribute(14, "width", "370px");
			builder.AddAttribute(15, "height", "250px");
			builder.AddAttribute(16, "data-hj-allow-iframe");
			builder.CloseElement();
			builder.CloseElement();
			builder.AddMarkupContent(17, "<div class=\"modal-footer buyFooter\"></div>");
		}
		else
		{
			builder.OpenElement(18, "div");
			builder.AddAttribute(19, "class", "modal-body row");

			builder.OpenElement(20, "div");
			builder.AddAttribute(21, "class", "col col-12");
			builder.AddMarkupContent(22, "<h3 class=\"card-title pricing-card-title\">\r\n\t\t\t\t\t\t\tUnlock Contract Maker<span>$180</span></h3>");
			builder.OpenElement(23, "ul");
			builder.AddAttribute(24, "class", "checklist");
			builder.AddMarkupContent(25, "<li><b>Lifetime access</b></li>");
			builder.AddMarkupContent(26, "<li><b>Unlimited deployments</b></li>");
			// Decides both the token text and whether the "Pay with crypto" button is rendered
			// below.
			if (_metamaskSupported)
			{
				builder.AddMarkupContent(27, "<li><b>Earn <span class=\"tixpay\">10 TIX</span> tokens</b><br><span class=\"underling\">limited offer only with crypto payment</span></li>");
			}
			else
			{
				builder.AddMarkupContent(28, "<li><b>Earn 10 TIX tokens</b><br><span class=\"underling\"> only with Metamask login</span></li>");
			}
			builder.AddMarkupContent(29, "<li>Unlimited smart-contract workflows</li>");
			builder.AddMarkupContent(30, "<li>Extract source code</li>");
			builder.AddMarkupContent(31, "<li>Auto-generated documentation</li>");
			builder.AddMarkupContent(32, "<li>Gasless transactions <span class=\"underling\">on select chains</span></li>");
			builder.AddMarkupContent(33, "<li>Pre-verified code</li>");
			builder.AddMarkupContent(34, "<li>Audited OpenZeppelin base contracts</li>");
			builder.CloseElement();
			builder.AddMarkupContent(35, "<h5>Asset dashboard</h5>");
			builder.AddMarkupContent(36, "<ul class=\"checklist\"><li>Test or manage live contract</li>\r\n\t\t\t\t\t\t\t<li>Visual map of asset lifecycle</li>\r\n\t\t\t\t\t\t\t<li>Add roles or update global parameters</li></ul>");
			builder.AddMarkupContent(37, "<h5>Audit marketplace</h5>");
			builder.AddMarkupContent(38, "<ul class=\"checklist\"><li>Browse pre-approved auditors</li>\r\n\t\t\t\t\t\t\t<li>NDA protection</li>\r\n\t\t\t\t\t\t\t<li>Instant audit pricing</li></ul>");
			builder.CloseElement();

			builder.OpenElement(39, "div");
			builder.AddAttribute(40, "class", "col col-12");
			builder.OpenComponent<Checkbox>(41);
			builder.AddAttribute(42, "IsChecked", _approve);
			// Two-way binding of the terms checkbox; both StartFiatPayment and StartCryptoPayment
			// return without action while _approve is false.
			builder.AddAttribute(43, "IsCheckedChanged", EventCallback.Factory.Create<bool>(this, value => _approve = value));
			builder.AddAttribute(44, "ChildContent", (RenderFragment)(content =>
			{
				content.AddMarkupContent(0, "\r\n\t\t\t\t\t\t\tI agree to ");
				content.AddMarkupContent(1, "<a href=\"https://www.platform.example/Terms\" target=\"_blank\">terms of service</a>");
			}));
			builder.CloseComponent();
			builder.CloseElement();

			builder.CloseElement();

			builder.OpenElement(45, "div");
			builder.AddAttribute(46, "class", "modal-footer");
			builder.OpenElement(47, "button");
			builder.AddAttribute(48, "class", "btnPrimary");
			builder.AddAttribute(49, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, StartFiatPayment));
			builder.AddMarkupContent(50, "Pay with \r\n\t\t\t\t\t\t<img src=\"_content/Welrodex.Client.Lib/assets/stripe.png\" class=\"stripepay\" alt=\"Stripe logo\">");
			builder.CloseElement();
			if (_metamaskSupported)
			{
				builder.OpenElement(51, "button");
				builder.AddAttribute(52, "class", "btnPrimary");
				builder.AddAttribute(53, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, StartCryptoPayment));
				builder.AddContent(54, "Pay with crypto");
				builder.CloseElement();
			}
			builder.CloseElement();
		}

		builder.CloseElement();
		builder.CloseElement();
		builder.CloseElement();
		builder.CloseRegion();
	}

	/// <summary>
	/// Registered with the script under this name in OnAfterRenderAsync; resetting _crypto makes
	/// the buy modal show the plan list again, then the credits are reloaded.
	/// </summary>
	[JSInvokable("SubscriptionFinished")]
	public async Task SubscriptionFinished()
	{
		_crypto = null;

		await UpdateCredits();
		StateHasChanged();
	}

	private bool _metamaskSupported;

	/// <summary>
	/// Does nothing when unauthenticated or when CreditStatus returns null. The balance is one-time
	/// plus subscription credits minus used, floored at zero: 5 + 10 − 18 = −3 becomes 0. A
	/// re-render is requested only when the balance changed, but lease time and status are stored
	/// on every successful call.
	/// </summary>
	private async Task UpdateCredits()
	{
		if (_authenticationResult == null || !_authenticationResult.IsAuthenticated)
		{
			return;
		}

		var value = await ServiceClient.CreditStatus(_authenticationResult);
		if (value == null) return;

		var credits = value.OneTimeCredits + value.SubscriptionCredits - value.UsedCredits;
		if (credits <= 0) credits = 0;

		if (credits != _credits)
		{
			_credits = credits;
			StateHasChanged();
		}

		_leaseTime = value.LeaseTime;
		_status = value.Status;
	}

	/// <summary>
	/// JavaScript interop can run only after rendering, so the close-callback registration for
	/// "buyModal" happens on the first render; the reference is kept for Dispose.
	/// </summary>
	protected override async Task OnAfterRenderAsync(bool firstRender)
	{
		if (firstRender)
		{
			await _jsRuntime.InvokeVoidAsync("MyLib.OnPopupClose", "buyModal", _dotNetReference = DotNetObjectReference.Create(this), nameof(SubscriptionFinished));
		}

		// Runs after every render, so a message from ExternalSubscribe survives only until the
		// component renders again.
		OneTimeMessage = null;

		await base.OnAfterRenderAsync(firstRender);
	}

	/// <summary>Where the pricing pages are embedded from; set from the "PricingUrl" setting (client/Registrations.cs).</summary>
	public static string PricingUrl { get; set; } = "https://www.platform.example";

	/// <summary>
	/// Restores the base address, undoing any "/CustomSolution?embed=true" suffix added by
	/// ExternalSubscribe.
	/// </summary>
	private void SetDefaultUrl()
	{
		pricingEmbed = PricingUrl;
	}

	/// <summary>
	/// The order matters. Authenticate must run before UpdateVisibility and UpdateCredits, which
	/// both use _authenticationResult. Event handlers are attached only after those awaits.
	/// DisposeTimer runs before a new timer is created, so no second timer keeps ticking.
	/// </summary>
	protected override async Task OnInitializedAsync()
	{
		SetDefaultUrl();
		var state = await AuthenticationStateProvider.GetAuthenticationStateAsync();
		_state = state;
		_metamaskSupported = _state?.User.IsMethod(LoginMethod.Metamask) ?? false;

		_authenticationResult = await _state?.Authenticate();
		await UpdateVisibility();
		await UpdateCredits();
		SubscribeHandler.OnSubscribeCalled += ExternalSubscribe;
		SubscribeHandler.OneTimeCalled += ExternalOneTime;
		NavigationManager.LocationChanged += LocationChanged;

		await base.OnInitializedAsync();

		ProcessTopUp();

		DisposeTimer();
		// Fires every 60 000 ms until stopped.
		_timer = new System.Timers.Timer(60000) { AutoReset = true };
		_timer.Elapsed += TimerOnElapsed;
		_timer.Start();
	}

	/// <summary>
	/// Starting at MinValue makes the first tick always refresh the credits.
	/// </summary>
	private DateTimeOffset _lastCheck = DateTimeOffset.MinValue;

	/// <summary>
	/// The 59-second guard skips a refresh when the last one finished within that window;
	/// ShowSubscribe runs on every tick regardless.
	/// </summary>
	private async void TimerOnElapsed(object sender, System.Timers.ElapsedEventArgs e)
	{
		if (DateTimeOffset.UtcNow - _lastCheck > TimeSpan.FromSeconds(59))
		{
			await UpdateCredits();
			_lastCheck = DateTimeOffset.UtcNow;
		}
		ShowSubscribe();
	}

	/// <summary>
	/// Raises the prompt only when the lease time is over 120 minutes and the
	/// DisableSubscribePopUps parameter is false; for example, 121 minutes prompts and exactly 120
	/// does not.
	/// </summary>
	private void ShowSubscribe()
	{
		if (_leaseTime > TimeSpan.FromMinutes(120) && !DisableSubscribePopUps)
		{
			SubscribeHandler.Subscribe($"Smart-contract limit exceeded. Please subscribe or upgrade to create more!");
		}
	}

	/// <summary>
	/// Returns whether the link's visibility flipped. A "startPlan" value from the fixed list
	/// starts a subscription only when the profile has no plan name or a different one. Any "topUp"
	/// key, whatever its value, opens the buy modal.
	/// </summary>
	private async Task<bool> UpdateVisibility()
	{
		Profile = await AuthenticationStateProvider.GetProfile(_authenticationResult);
		var wasVisible = _isVisible;
		// A null profile or null claims yields "!= true", so the link is shown.
		_isVisible = Profile?.Claims.HasFlag(ProfileClaims.AllowUnlock) != true;

		var uri = NavigationManager.ToAbsoluteUri(NavigationManager.Uri);

		var query = QueryHelpers.ParseQuery(uri.Query);
		if (query.TryGetValue("startPlan", out var plan))
		{
			if ((new[] { "Agency", "StartUp", "ScaleUp", "Basic", "Basic2", "Basic3", "Starter", "Starter2", "Starter3", "Professional", "Enterprise"
			}).Contains(plan.ToString()))
			{
				if (string.IsNullOrWhiteSpace(Profile?.PlanName) || Profile.PlanName != plan)
				{
					await Subscribe(plan);
				}
			}
		}

		if (query.ContainsKey("topUp"))
		{
			await Buy();
		}

		return wasVisible != _isVisible;
	}

	[Authorize]
	private async Task Subscribe(string tier)
	{
		// Strips "startPlan" from the address handed to GenerateSubscribeUrl before navigating to
		// the returned URL.
		var url = RemoveQueryStringByKey(NavigationManager.Uri, "startPlan");
		var redirectUrl = await ServiceClient.GenerateSubscribeUrl(_authenticationResult, url, tier);
		NavigationManager.NavigateTo(redirectUrl, forceLoad: false);
	}

	[Authorize]
	private async Task Buy()
	{
		await _jsRuntime.InvokeVoidAsync("MyLib.ShowBuy");
	}

	public static string RemoveQueryStringByKey(string url, string key)
	{
		var uri = new Uri(url);
		var newQueryString = System.Web.HttpUtility.ParseQueryString(uri.Query);
		newQueryString.Remove(key);
		var pagePathWithoutQueryString = uri.GetLeftPart(UriPartial.Path);
		return newQueryString.Count > 0 ? $"{pagePathWithoutQueryString}?{newQueryString}" : pagePathWithoutQueryString;
	}

	/// <summary>
	/// The message is ignored and Buy is started without being awaited.
	/// </summary>
	public void ExternalOneTime(string message)
	{
		Buy(); //Disabled Crypto for CM
	}

	/// <summary>
	/// Exactly "/CustomSolution?embed=true" extends the embed address; any other value, null
	/// included, replaces OneTimeMessage. A re-render is forced only for non-blank messages, and
	/// the modal-opening script call is not awaited.
	/// </summary>
	public void ExternalSubscribe(string message)
	{
		SetDefaultUrl();
		if (message == "/CustomSolution?embed=true")
		{
			pricingEmbed += "/CustomSolution?embed=true";
		}
		else
		{
			OneTimeMessage = message;
		}

		if (!string.IsNullOrWhiteSpace(message))
		{
			StateHasChanged();
		}

		_jsRuntime.InvokeVoidAsync("MyLib.ShowSubscribe");
	}

	/// <summary>
	/// Each navigation rechecks for the "#topUp" fragment and re-renders so the iframe's baseUrl
	/// follows the new address.
	/// </summary>
	private void LocationChanged(object sender, LocationChangedEventArgs e)
	{
		ProcessTopUp();
		StateHasChanged();
	}

	/// <summary>
	/// On a "#topUp" fragment it waits 500 ms on the renderer's dispatcher, navigates to the same
	/// address without the fragment and then opens the buy modal. The returned task is discarded,
	/// so failures are not observed here.
	/// </summary>
	private void ProcessTopUp()
	{
		var uri = new Uri(NavigationManager.Uri, UriKind.Absolute);
		if (uri.Fragment == "#topUp")
		{
			_ = InvokeAsync(async () =>
			{
				await Task.Delay(500);
				var url = NavigationManager.Uri;
				url = url.RemoveFragment(); //Prevent event from firing multiple times
				NavigationManager.NavigateTo(url);
				await Buy();
			});
		}
	}

	/// <summary>
	/// The null checks allow Dispose to run even if injection never completed; the handlers removed
	/// here are the ones added in OnInitializedAsync.
	/// </summary>
	public void Dispose()
	{
		if (SubscribeHandler != null)
		{
			SubscribeHandler.OnSubscribeCalled -= ExternalSubscribe;
			SubscribeHandler.OneTimeCalled -= ExternalOneTime;
		}

		if (NavigationManager != null)
		{
			NavigationManager.LocationChanged -= LocationChanged;
		}

		DisposeTimer();
		_dotNetReference?.Dispose();
	}

	/// <summary>
	/// A failure in Stop is swallowed so unhooking and clearing the field still happen; calling it
	/// again after _timer is null does nothing.
	/// </summary>
	private void DisposeTimer()
	{
		if (_timer != null)
		{
			try
			{
				_timer.Stop();
			}
			catch
			{
			}

			_timer.Elapsed -= TimerOnElapsed;
			_timer = null;
		}
	}

	private AuthenticationState _state;

	/// <summary>The crypto payment page the unlock modal embeds; set from the "PaymentDappUrl" setting (client/Registrations.cs).</summary>
	public static string PaymentDappUrl { get; set; } = "https://app.platform.example/dapp/payment_dapp";

	/// <summary>
	/// Fetches a payment name from PreparePayment, builds the dapp address with it and a fixed
	/// amount, then sets _crypto so the next render shows the iframe.
	/// </summary>
	private async Task StartCryptoPayment()
	{
		if (!_approve) return;

		_url = PaymentDappUrl +
			   "?contract_maker_payment__name=" + await ServiceClient.PreparePayment(_authenticationResult) +
			   "&contract_maker_payment__amount=180000000&nochrome=nochrome";
		_crypto = true;
	}

	/// <summary>
	/// Leaves the app for the URL PrepareStripePaymentUrl returns for the current address.
	/// </summary>
	private async Task StartFiatPayment()
	{
		if (!_approve) return;
		var url = await ServiceClient.PrepareStripePaymentUrl(_authenticationResult, NavigationManager.Uri);
		NavigationManager.NavigateTo(url);
	}

	/// <summary>
	/// Closes every modal, waits 500 ms, then may reopen the subscribe prompt through ShowSubscribe
	/// if the lease time is over 120 minutes.
	/// </summary>
	private async Task CloseBuy()
	{
		await _jsRuntime.InvokeVoidAsync("MyLib.CloseAllModals");
		await Task.Delay(500);
		ShowSubscribe();
	}
}
