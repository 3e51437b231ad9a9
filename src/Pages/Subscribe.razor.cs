/*
 * Redirects a signed-in user to an online Stripe checkout. The route segment `Name` is used as the
 * path of a `buy.stripe.com` link. The authentication result is fetched once in
 * `OnInitializedAsync`, which the framework completes before the first `OnParametersSetAsync`.
 * That method then either stores an error for the page to render, or builds the checkout URL from
 * the user's email and id plus a return address, and navigates there.
 */
using System.Net;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.WebAssembly.Authentication;
using Welrodex.Client.Lib.Shared;
using Welrodex.Lib.Helpers;

namespace Welrodex.Client.Lib.Pages;

[Authorize]
[Layout(typeof(MainLayout))]
[Route("/subscribe/{Name?}")]
public class Subscribe : ComponentBase
{
    #region Injected properties

    [Inject]
    public AuthenticationStateProvider _authStateProvider { get; set; }

    [Parameter]
    public string Name { get; set; }

    [Inject] AuthenticationStateProvider AuthenticationStateProvider { get; set; }
    [Inject] NavigationManager NavigationManager { get; set; }

    #endregion

    /// <summary>The checkout links' base; set from the "CheckoutUrl" setting (client/Registrations.cs).</summary>
    public static string CheckoutUrl { get; set; } = "https://buy.stripe.com/";

    private AuthenticationResult _authState;
    /// <summary>
    /// A non-blank value makes `BuildRenderTree` show it in place of the otherwise empty page.
    /// </summary>
    private string _error;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, "Subscription redirect")));
        builder.CloseComponent();

        if (!string.IsNullOrWhiteSpace(_error))
        {
            builder.OpenElement(3, "section");
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "row");
            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "col col-12");
            builder.AddContent(8, _error);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }
    }

    protected override async Task OnInitializedAsync()
    {
        _authState = await AuthenticationStateProvider.Authenticate();
    }

    protected override async Task OnParametersSetAsync()
    {
        await base.OnParametersSetAsync();
        // An empty segment leaves no checkout link to open, so this throws instead of redirecting.
        if (string.IsNullOrWhiteSpace(Name))
        {
            throw new Exception("Cannot retrieve subscription!");
        }

        // With no authentication result, or an unauthenticated one, the page stops here and
        // renders the message rather than navigating.
        if (_authState == null || _authState.IsAuthenticated == false)
        {
            _error = "Not authenticated";
            return;
        }

        var returnUri = NavigationManager.ToAbsoluteUri("/profile");

        // Every query value is URL-encoded. Before encoding, each `|` in the user id is replaced
        // with `_`, so an id of `a|b` is sent as `a_b` in `client_reference_id`.
        NavigationManager.NavigateTo($"{CheckoutUrl}{Name}" +
                                     $"?prefilled_email={WebUtility.UrlEncode(_authState.Email)}" +
                                     $"&client_reference_id={WebUtility.UrlEncode(_authState.UserId.Replace("|", "_"))}" +
                                     $"&success_url={WebUtility.UrlEncode(returnUri.AbsoluteUri)}");
    }
}
