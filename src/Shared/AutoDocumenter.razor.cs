using System;
using System.Threading.Tasks;
using MarkdownSharp;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Welrodex.App.Model;
using Welrodex.Client.Lib.Data;
using Welrodex.Client.Lib.Helpers;
using Welrodex.Lib.Helpers;

namespace Welrodex.Client.Lib.Shared;

public class AutoDocumenter : ComponentBase
{
    private const string ScopeAttribute = "b-bx6ned0qqz";

    private string _markdown = string.Empty;
    private Transition _previousTransition;

    [Inject]
    public Web3AuthenticationStateProvider _authStateProvider { get; set; }

    [Inject]
    private SubscribeHandler SubscribeHandler { get; set; }

    [Inject]
    private ServiceClient Client { get; set; }

    [Inject]
    private IJSRuntime JsRuntime { get; set; }

    public bool IsVisible => !string.IsNullOrWhiteSpace(_markdown);

    public bool CanViewFullDocs { get; private set; }

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        if (string.IsNullOrWhiteSpace(_markdown))
        {
            return;
        }

        __builder.AddMarkupContent(0, "<div " + ScopeAttribute + "><a name=\"documentationtop\" " + ScopeAttribute + "></a></div>\r\n");
        __builder.OpenElement(1, "p");
        __builder.AddAttribute(2, "class", "copylink");
        __builder.AddAttribute(3, ScopeAttribute);
        __builder.OpenElement(4, "a");
        __builder.AddAttribute(5, "href", "javascript:void(0)");
        __builder.AddAttribute(6, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Copy));
        __builder.AddAttribute(7, ScopeAttribute);
        __builder.AddContent(8, "Copy markdown");
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.AddMarkupContent(9, "\r\n");
        __builder.AddContent(10, (MarkupString)new Markdown().Transform(GetEligibleMarkdown()));

        if (!CanViewFullDocs)
        {
            __builder.OpenElement(11, "div");
            __builder.AddAttribute(12, "class", "fulldocs");
            __builder.AddAttribute(13, ScopeAttribute);
            __builder.OpenElement(14, "p");
            __builder.AddAttribute(15, ScopeAttribute);
            __builder.AddMarkupContent(16, "Subscribe to view the full auto-generated documentation.<br " + ScopeAttribute + ">");
            __builder.OpenElement(17, "button");
            __builder.AddAttribute(18, "class", "btnSecondary btnSmall");
            __builder.AddAttribute(19, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () =>
            {
                SubscribeHandler.Subscribe(null);
            }));
            __builder.AddAttribute(20, ScopeAttribute);
            __builder.AddMarkupContent(21, "Subscribe &#128274;");
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
        }
    }

    protected override async Task OnInitializedAsync()
    {
        await base.OnInitializedAsync();
        var authenticate = await _authStateProvider.Authenticate();
        var authenticationState = await _authStateProvider.GetProfile(authenticate);
        
        // Can view the full docs
        CanViewFullDocs = authenticationState?.SubscriptionStatus != SubscriptionStatus.Free;
    }

    private async Task Copy()
    {
        await JsRuntime.InvokeVoidAsync("navigator.clipboard.writeText", GetEligibleMarkdown());
        await JsRuntime.InvokeVoidAsync("MyLib.ShowMessage", "Copied to clipboard!");
    }

    private string GetEligibleMarkdown()
    {
        if (!CanViewFullDocs)
        {
            return _markdown[..Math.Min(_markdown.Length, 800)];
        }

        return _markdown;
    }
}
