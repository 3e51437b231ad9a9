/*
 * Lets the signed-in user take over the token named in the route. Initialization fetches the
 * authentication result once. Each parameter pass then loads the token metadata. If the current
 * user already owns the token, it is saved unchanged and opened. Otherwise the token must be
 * claimable; it is reassigned to the current user, marked unclaimable, saved and opened. When the
 * user is not authenticated, the token is not claimable or the save returns a non-blank answer,
 * the page keeps the token heading and shows an error section beneath it.
 */
#nullable enable
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Welrodex.App.Model;
using Welrodex.Client.Lib.Helpers;
using Welrodex.Client.Lib.Services;
using Welrodex.Client.Lib.Shared;
using Welrodex.Lib.Helpers;

namespace Welrodex.Client.Lib.Pages;

[Authorize]
[Layout(typeof(MainLayout))]
[Route("/transfertoken/{Name?}")]
public class TransferToken : ComponentBase
{
    private TokenMetadata? _token;
    private AuthenticationResult? _authState;
    private string? _error;
    [Inject] AuthenticationStateProvider AuthenticationStateProvider { get; set; }
    [Inject] IJSRuntime JsRuntime { get; set; }
    [Inject] NavigationManager NavigationManager { get; set; }
    [Inject] ServiceClient Client { get; set; }
    [Inject] public AuthenticationStateProvider _authStateProvider { get; set; }
    [Parameter] public string? Name { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Nothing renders until the token has loaded, so the render that happens during the
        // awaited service call is empty.
        if (_token == null)
            return;

        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(titleBuilder =>
        {
            // The title and the heading below both read as the Object value followed by the Symbol
            // in parentheses.
            titleBuilder.AddContent(2, "Transfer of token '");
            titleBuilder.AddContent(3, _token!.Object);
            titleBuilder.AddContent(4, "' (");
            titleBuilder.AddContent(5, _token!.Symbol);
            titleBuilder.AddContent(6, ")");
        }));
        builder.CloseComponent();
        builder.AddMarkupContent(7, "\r\n");

        builder.OpenElement(8, "section");
        builder.AddAttribute(9, "b-byors0td33");
        builder.OpenElement(10, "div");
        builder.AddAttribute(11, "class", "col col-12");
        builder.AddAttribute(12, "b-byors0td33");
        builder.OpenElement(13, "h1");
        builder.AddAttribute(14, "b-byors0td33");
        builder.AddContent(15, _token.Object);
        builder.AddContent(16, " (");
        builder.AddContent(17, _token.Symbol);
        builder.AddContent(18, ")");
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        // _error is filled either by the checks in OnParametersSetAsync or by Save when the
        // service answers with a non-blank response.
        if (!string.IsNullOrWhiteSpace(_error))
        {
            builder.OpenElement(19, "section");
            builder.AddAttribute(20, "b-byors0td33");
            builder.OpenElement(21, "div");
            builder.AddAttribute(22, "class", "row");
            builder.AddAttribute(23, "b-byors0td33");
            builder.OpenElement(24, "div");
            builder.AddAttribute(25, "class", "col col-12");
            builder.AddAttribute(26, "b-byors0td33");
            builder.AddContent(27, _error);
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
        _error = null;

        // A blank or missing name throws instead of showing an error section.
        if (string.IsNullOrWhiteSpace(Name))
            throw new ArgumentException("token");

        // _authState is passed even when authentication produced no result; the null check comes
        // only afterwards.
        _token = await Client.GetTokenMetadata(Name, _authState);
        if (_token == null)
            throw new Exception("Cannot retrieve token!");
        
        if (_authState == null || !_authState.IsAuthenticated)
        {
            _error = "Not authenticated";
            return;
        }
        // For the current owner, the token is saved without changes before opening, so the same
        // Save failure handling applies.
        if (_authState.UserId == _token.User)
        {
            if (!await Save())
                return;
            NavigationManager.OpenToken(_token);
            return;
        }
        if (!_token.IsClaimable)
        {
            _error = "Token not claimable";
            return;
        }
        // Ownership moves and the claim flag is cleared together before a single save, so a
        // successful save leaves the token owned by this user and no longer claimable.
        _token.User = _authState.UserId;
        _token.IsClaimable = false;

        if (!await Save())
            return;
        
        NavigationManager.OpenToken(_token);
    }

    #region Save
    /// <summary>
    /// Returns true only for a null, empty or whitespace answer from SaveToken. A non-blank answer
    /// also sets the "Failed to transfer token" message. An exception is passed to the ShowMessage
    /// script function instead, and the result is false in both failing cases.
    /// </summary>
    private async Task<bool> Save()
    {
        try
        {
            var response = await Client.SaveToken(_token);
            if (!string.IsNullOrWhiteSpace(response))
                _error = "Failed to transfer token";
            return string.IsNullOrWhiteSpace(response);
        }
        catch (Exception e)
        {
            await JsRuntime.InvokeVoidAsync("MyLib.ShowMessage", e.Message);
        }

        return false;
    }
    #endregion
}
