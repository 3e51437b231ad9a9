/*
 * Renders one two-column card per entry in Tokens. Each card is built by RenderPoster, which adds
 * a linked heading and the symbol, and then by RenderPosterMetadata, which adds a DeploymentInfo
 * child component. The render tree is written by hand, so every element that is opened must be
 * closed in nesting order. When the component initializes, it fills _authState once.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Welrodex.App.Model;
using Welrodex.Lib.Helpers;

namespace Welrodex.Client.Lib.Shared;
public class TokenList : ComponentBase
{
    /// <summary>
    /// Added as a valueless attribute to every element so that rules from the component's isolated
    /// stylesheet match only this markup.
    /// </summary>
    private const string CssScope = "b-u59dclf0m7";

    [Inject] private AuthenticationStateProvider AuthenticationStateProvider { get; set; } = null!;
    [Inject] private NavigationManager NavigationManager { get; set; } = null!;
    [Parameter] public TokenMetadata[] Tokens { get; set; } = null!;
    
    private AuthenticationResult _authState = new()!;

    protected override async Task OnInitializedAsync()
    {
        _authState = await AuthenticationStateProvider.Authenticate();
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // If the parameter is not set yet, nothing is emitted, not even the outer row.
        if (Tokens == null)
        {
            return;
        }

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "row");
        builder.AddAttribute(2, CssScope);
        // Every iteration reuses sequence numbers 3 to 23. Blazor diffs by these numbers, so the
        // literals must stay fixed and increasing across the helpers, which continue from 6 and
        // from 24.
        foreach (var token in Tokens)
        {
            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "col col-6 two-pane");
            builder.AddAttribute(5, CssScope);
            RenderPoster(builder, token);
            builder.AddMarkupContent(23, "\r\n\t        ");
            RenderPosterMetadata(builder, token);
            builder.CloseElement();
        }
        builder.CloseElement();
    }

    private static void RenderPoster(RenderTreeBuilder builder, TokenMetadata token)
    {
        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "class", "row poster");
        builder.AddAttribute(8, CssScope);
        builder.AddMarkupContent(9, "<div class=\"mirage\" " + CssScope + "></div>\r\n                ");

        builder.OpenElement(10, "div");
        builder.AddAttribute(11, "class", "col col-12");
        builder.AddAttribute(12, CssScope);

        builder.OpenElement(13, "a");
        // The link target is built from Id; for example, Id 7 gives /token/7.
        builder.AddAttribute(14, "href", "/token/" + token.Id);
        builder.AddAttribute(15, CssScope);
        builder.OpenElement(16, "h2");
        builder.AddAttribute(17, CssScope);
        builder.AddContent(18, token.Object);
        builder.CloseElement();
        builder.CloseElement();

        // Closes the col-12 wrapper, so the h3 symbol sits directly inside the poster row.
        builder.CloseElement();
        builder.AddMarkupContent(19, "\r\n\t            ");

        builder.OpenElement(20, "h3");
        builder.AddAttribute(21, CssScope);
        builder.AddContent(22, token.Symbol);
        builder.CloseElement();

        builder.CloseElement();
    }

    private static void RenderPosterMetadata(RenderTreeBuilder builder, TokenMetadata token)
    {
        builder.OpenElement(24, "div");
        builder.AddAttribute(25, "class", "row posterMetadata");
        builder.AddAttribute(26, CssScope);

        builder.OpenElement(27, "div");
        builder.AddAttribute(28, "class", "col col-12");
        builder.AddAttribute(29, CssScope);
        builder.OpenComponent<DeploymentInfo>(30);
        // Passes the whole token as DeploymentInfo's Deployment parameter.
        builder.AddAttribute(31, "Deployment", token);
        builder.CloseComponent();
        builder.CloseElement();

        builder.CloseElement();
    }
}
