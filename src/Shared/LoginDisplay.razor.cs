/*
 * Renders the login widget and its drop-down account menu, and once per component sets up the
 * browser-side account-abstraction wallet. Clicking the widget or the menu's arrow runs
 * OpenLoginInfo, which flips collapseNavMenu and so shows or hides the menu. The first
 * OnAfterRenderAsync loads the authentication state and asks for a re-render. Once that state
 * exists, a single MyLib.ConfigureAA call hands JS a .NET reference, so JS can later call
 * ChainUpdated and GetAaJwt back. Dispose releases that reference.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.JSInterop;
using Welrodex.Client.Lib.Data;
using Welrodex.Client.Lib.Helpers;
using Welrodex.Model;
using Welrodex.Model.Services;

namespace Welrodex.Client.Lib.Shared;

public class LoginDisplay : ComponentBase, IDisposable
{
    /// <summary>
    /// Added as a bare attribute on each element and written inside the literal markup strings, so
    /// the component's scoped CSS selectors match; both places must change together.
    /// </summary>
    private const string ScopeId = "b-mghjda6oao";

    [Inject]
    private ServiceClient Client { get; set; }
    [Inject]
    private Welrodex.Lib.Services.WalletUpdateHandler WalletUpdateHandler { get; set; }
    [Inject]
    private Web3AuthenticationStateProvider AuthenticationStateProvider { get; set; }
    [Inject]
    private SubscribeHandler SubscribeHandler { get; set; }
    [Inject]
    private IJSRuntime JsRuntime { get; set; }
    [Inject]
    private NavigationManager Navigation { get; set; }
    [Inject]
    private NetworkService NetworkService { get; set; }
    [Parameter]
    public bool Branded { get; set; }
    [Parameter]
    public bool DisableSubscribePopUps { get; set; }
    
    /// <summary>
    /// Null until the first OnAfterRenderAsync fetches it; the menu render and the wallet setup
    /// both read it from here.
    /// </summary>
    private AuthenticationState _authorizationState;
    /// <summary>
    /// Guards the one-time ConfigureAA call. It is set before any await, so the re-render requested
    /// on first render cannot start a second configuration while the first is pending. ChainUpdated
    /// also sets it when JS reports a wallet.
    /// </summary>
    private bool _aaWalletRegistered;
    /// <summary>
    /// Kept only so Dispose can release the reference that JS holds for its callbacks.
    /// </summary>
    private DotNetObjectReference<LoginDisplay> _dotNetReference;
    
    private bool collapseNavMenu = true;
    /// <summary>
    /// Null until OnParametersSetAsync reads the query. The subscription pop-up is rendered only
    /// when this is explicitly false, meaning no nochrome key is present.
    /// </summary>
    private bool? _nochrome;

    /// <summary>
    /// When collapsed this returns "collapse". When expanded it returns null, which the render's
    /// string concatenation treats as empty, leaving the class "loginMenu ".
    /// </summary>
    private string NavMenuCssClass
    {
        get
        {
            if (!collapseNavMenu) return null;
            return "collapse";
        }
    }

    /// <summary>
    /// A name containing "@", such as "user@host", is shown unchanged; any other name goes through
    /// WalletHelpers.FormatAddress.
    /// </summary>
    private string DisplayName
    {
        get
        {
            var name = _authorizationState.User.Identity?.Name;
            var isEmail = _authorizationState.User.Identity != null && name?.Contains("@") == true;
            return isEmail ? name : WalletHelpers.FormatAddress(name);
        }
    }

    /// <summary>
    /// Sequence numbers are fixed per source position so the renderer's diff matches elements
    /// across renders; any new element needs its own unused number. The widget and the header arrow
    /// both call OpenLoginInfo, so either one toggles the menu.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "createnew-frame2");
        builder.AddAttribute(2, ScopeId);
        if (_nochrome == false)
        {
            builder.OpenComponent<FiatSubscriptionPopUp>(3);
            builder.AddAttribute(4, "DisableSubscribePopUps", DisableSubscribePopUps);
            builder.AddAttribute(5, "Feature", "public access to dApps");
            builder.CloseComponent();
        }
        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "class", "loginwidget");
        builder.AddAttribute(8, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenLoginInfo));
        builder.AddAttribute(9, ScopeId);
        builder.OpenComponent<Welrodex.Lib.Shared.TinyWallet>(10);
        builder.AddAttribute(11, "Mode", "Widget");
        builder.CloseComponent();
        builder.AddMarkupContent(12, "\r\n\t\t");
        builder.AddMarkupContent(13, "<div class=\"createnew-frame1\" b-mghjda6oao><img src=\"_content/Welrodex.Client.Lib/assets/login_arrow_down.svg\" b-mghjda6oao></div>");
        builder.CloseElement();
        builder.CloseElement();

        builder.AddMarkupContent(14, "\r\n");
        builder.OpenElement(15, "div");
        builder.AddAttribute(16, "class", "loginMenu " + NavMenuCssClass);
        builder.AddAttribute(17, ScopeId);

        builder.OpenElement(18, "div");
        builder.AddAttribute(19, "class", "menuHeader");
        builder.AddAttribute(20, ScopeId);
        builder.OpenComponent<Welrodex.Lib.Shared.TinyWallet>(21);
        builder.AddAttribute(22, "Rounded", Branded);
        builder.CloseComponent();
        builder.AddMarkupContent(23, "\r\n\t\t");
        builder.OpenElement(24, "span");
        builder.AddAttribute(25, "class", "rightHeader");
        builder.AddAttribute(26, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenLoginInfo));
        builder.AddAttribute(27, ScopeId);
        builder.AddMarkupContent(28, "<img src=\"_content/Welrodex.Client.Lib/assets/login_arrow_up.svg\" b-mghjda6oao>");
        builder.CloseElement();
        builder.CloseElement();

        // The link list appears only for a signed-in user on a branded page. A signed-in user on
        // an unbranded page gets an empty menu div.
        if (_authorizationState.IsLoggedIn())
        {
            builder.OpenElement(29, "div");
            builder.AddAttribute(30, "class", "menu");
            builder.AddAttribute(31, ScopeId);
            if (Branded)
            {
                builder.OpenElement(32, "span");
                builder.AddAttribute(33, "class", "username");
                builder.AddAttribute(34, ScopeId);
                builder.AddContent(35, DisplayName);
                builder.CloseElement();

                builder.OpenElement(36, "button");
                builder.AddAttribute(37, "class", "nav-link btn btn-link");
                builder.AddAttribute(38, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, BeginSignOut));
                builder.AddAttribute(39, ScopeId);
                builder.AddContent(40, "Log out");
                builder.CloseElement();

                builder.AddMarkupContent(41, "\r\n\t\t\t\t");
                builder.OpenElement(42, "a");
                builder.AddAttribute(43, "href", "/");
                // Following a link also collapses the menu, so it is closed when the next page
                // renders.
                builder.AddAttribute(44, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => collapseNavMenu = true));
                builder.AddAttribute(45, "class", "nav-link btn-link");
                builder.AddAttribute(46, ScopeId);
                builder.AddContent(47, "Home");
                builder.CloseElement();

                builder.AddMarkupContent(48, "\r\n\t\t\t\t");
                builder.OpenElement(49, "a");
                builder.AddAttribute(50, "href", "/profile");
                builder.AddAttribute(51, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => collapseNavMenu = true));
                builder.AddAttribute(52, "class", "nav-link btn-link");
                builder.AddAttribute(53, ScopeId);
                builder.AddContent(54, "Profile");
                builder.CloseElement();

                builder.AddMarkupContent(55, "\r\n\t\t\t\t");
                builder.AddMarkupContent(56, "<a href=\"https://www.vendor.example\" class=\"nav-link btn-link\" b-mghjda6oao>What is Welrodex?</a>\r\n\t\t\t\t");
                builder.AddMarkupContent(57, "<a href=\"https://youtu.be/zriA9frJjts\" target=\"_blank\" class=\"nav-link btn-link\" b-mghjda6oao>Video walkthrough</a>\r\n\t\t\t\t");

                builder.OpenElement(58, "a");
                // The href does nothing, so a click only runs SubscribeHandler.Subscribe with the
                // embedded request page path and does not navigate.
                builder.AddAttribute(59, "href", "javascript:void(0)");
                builder.AddAttribute(60, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SubscribeHandler.Subscribe("/CustomSolution?embed=true")));
                builder.AddAttribute(61, "class", "nav-link btn-link");
                builder.AddAttribute(62, ScopeId);
                builder.AddContent(63, "Request demo");
                builder.CloseElement();

                builder.AddMarkupContent(64, "\r\n\t\t\t\t");
                builder.AddMarkupContent(65, "<a href=\"https://academy.vendor.example\" target=\"_blank\" class=\"nav-link btn-link\" b-mghjda6oao>Documentation</a>");
                builder.AddMarkupContent(66, "<a href=\"https://bubble.io/contributor/CONTRIBUTOR_ID\" target=\"_blank\" class=\"nav-link btn-link\" b-mghjda6oao>Bubble™ templates</a>");
            }
            builder.CloseElement();
        }
        builder.CloseElement();
    }

    /// <summary>
    /// JS calls this by the identifier in the attribute, while ConfigureAA is given
    /// nameof(ChainUpdated); renaming the method without changing the attribute string would break
    /// the callback. Every call updates the wallet handler. Only a non-blank wallet is registered,
    /// on the thread pool and without awaiting, so JS gets control back at once.
    /// </summary>
    [JSInvokable("ChainUpdated")]
    public void ChainUpdated(string chainId, string aaWallet)
    {
        WalletUpdateHandler.Update(chainId, aaWallet);
        if (string.IsNullOrWhiteSpace(aaWallet)) return;
        _aaWalletRegistered = true;
        _ = Task.Run(async () => { await Client.RegisterAaWallet(aaWallet); });
    }

    /// <summary>
    /// JS callback that passes the island value to Client.GetAlchemyTempKey and returns its result.
    /// Its name reaches JS in the same way as ChainUpdated.
    /// </summary>
    [JSInvokable("GetAaJwt")]
    public async Task<string> GetAaJwt(string island)
    {
        return await Client.GetAlchemyTempKey(island);
    }
    
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender) {
            _authorizationState = await AuthenticationStateProvider.GetAuthenticationStateAsync();
            // The first render ran without the state; show the signed-in menu now.
            StateHasChanged();
        }

        if (_authorizationState is not null)
        {
            if (!_aaWalletRegistered)
            {
                _aaWalletRegistered = true;
                var chainId = _authorizationState.User.GetChainId();
                // The handler's current network wins if it has one; otherwise the network is
                // looked up from the user's chain id claim.
                var network = WalletUpdateHandler.Network ?? NetworkService.GetNetworkById(chainId);
                var aaEnabled = await AuthenticationStateProvider.IsAaEnabled();
                // The call is not awaited. The new reference is stored for Dispose and lets JS
                // call both callbacks by name; the AA flag, admin claim and network are passed
                // along as settings.
                _ = JsRuntime.InvokeVoidAsync("MyLib.ConfigureAA", _dotNetReference = DotNetObjectReference.Create(this), nameof(ChainUpdated), nameof(GetAaJwt),
                    aaEnabled,
                    _authorizationState.User.HasClaim(ProfileClaims.Admin), network);
            }
        }
        
        await base.OnAfterRenderAsync(firstRender);
    }
    
    protected override async Task OnParametersSetAsync()
    {
        await base.OnParametersSetAsync();
        // Only the presence of the key counts: "?nochrome=1" and "?nochrome=0" both set the flag
        // to true.
        var queryStrings = QueryHelpers.ParseQuery(Navigation.ToAbsoluteUri(Navigation.Uri).Query);

        _nochrome = queryStrings.ContainsKey("nochrome");
    }
    
    private void OpenLoginInfo()
    {
        collapseNavMenu = !collapseNavMenu;
    }
    
    /// <summary>
    /// Hands sign-out to the authentication provider, together with a fixed site address.
    /// </summary>
    private async Task BeginSignOut(MouseEventArgs args)
    {
        await AuthenticationStateProvider.Logout("https://www.vendor.example");
    }

    /// <summary>
    /// Null-conditional because the reference exists only after ConfigureAA has run.
    /// </summary>
    public void Dispose() => _dotNetReference?.Dispose();
}
