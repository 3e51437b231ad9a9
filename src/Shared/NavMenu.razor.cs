/*
 * Renders the top bar: a toggle button, a logo linking to the home page, and a LoginDisplay. The
 * Theme parameter drives the home link, the logo source and whether LoginDisplay is rendered as
 * branded. ToggleNavMenu flips collapseNavMenu, which only changes the bar's CSS class.
 */
using System.Net.Http;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Configuration;
using Welrodex.Client.Lib.Data;
using Welrodex.Client.Lib.Helpers;
using Welrodex.Client.Lib.Services;
using Welrodex.Model;
using Welrodex.Model.Services;

namespace Welrodex.Client.Lib.Shared;

public class NavMenu : ComponentBase
{
    private const string ScopeId = "b-wr0yjjh4gg";

    [Parameter]
    public PageTheme Theme { get; set; }
    [Parameter]
    public bool HideWelrodexLogo { get; set; }
    
    /// <summary>
    /// When collapsed this returns "collapse", giving the class "top-row-collapse". When expanded
    /// it returns null, so the class ends in a bare "top-row-".
    /// </summary>
    private string NavMenuCssClass
    {
        get
        {
            if (!collapseNavMenu) return null;
            return "collapse";
        }
    }

    private bool collapseNavMenu = true;

    void ToggleNavMenu()
    {
        collapseNavMenu = !collapseNavMenu;
    }

    [Inject]
    private HttpClient Http { get; set; }
    
    [Inject] 
    private NavigationManager NavigationManager { get; set; }

    /// <summary>
    /// A theme group with Url "abc" gives "/dapp/abc"; with no group, or a null Theme, the link is
    /// "/".
    /// </summary>
    private string HomeLink => "/" + (Theme?.Group == null ? string.Empty : "dapp/" + Theme.Group.Url);

    /// <summary>
    /// True only when there is no group and no logo, which includes a null Theme. This value is
    /// what turns on LoginDisplay's link menu.
    /// </summary>
    private bool IsBranded => Theme?.Group == null && string.IsNullOrWhiteSpace(Theme?.Logo);

    /// <summary>
    /// Checked in order: a group logo is resolved through GetBlobUrl, then a theme logo is used as
    /// given. With no logo at all, a null Theme gets the transparent image and any other Theme gets
    /// the default logo.
    /// </summary>
    private string LogoSource
    {
        get
        {
            if (!string.IsNullOrWhiteSpace(Theme?.Group?.Logo))
            {
                return NavigationManager.GetBlobUrl(Theme?.Group?.Logo);
            }
            if (!string.IsNullOrWhiteSpace(Theme?.Logo))
            {
                return Theme.Logo;
            }
            return Theme == null
                ? "_content/Welrodex.Client.Lib/assets/transparent.png"
                : "_content/Welrodex.Client.Lib/assets/logo.svg";
        }
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "section");
        builder.AddAttribute(1, ScopeId);

        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "top-row row navbar navbar-dark top-row-" + NavMenuCssClass);
        builder.AddAttribute(4, ScopeId);

        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "class", "logobundle col col-6 nowrap");
        builder.AddAttribute(7, ScopeId);

        builder.OpenElement(8, "button");
        builder.AddAttribute(9, "title", "Navigation menu");
        builder.AddAttribute(10, "class", "navbar-toggler");
        builder.AddAttribute(11, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleNavMenu));
        builder.AddAttribute(12, ScopeId);
        builder.AddMarkupContent(13, "<span b-wr0yjjh4gg><i class=\"oi oi-menu\" style=\"color:#000; font-size:23px; top: 0;\" b-wr0yjjh4gg></i></span>");
        builder.CloseElement();

        builder.AddMarkupContent(14, "\r\n            ");
        builder.OpenElement(15, "div");
        builder.AddAttribute(16, "class", "header-logo");
        builder.AddAttribute(17, ScopeId);
        builder.OpenElement(18, "a");
        builder.AddAttribute(19, "class", "navbar-brand");
        builder.AddAttribute(20, "href", HomeLink);
        builder.AddAttribute(21, ScopeId);
        builder.OpenElement(22, "img");
        builder.AddAttribute(23, "alt", "Logo");
        builder.AddAttribute(24, "src", LogoSource);
        builder.AddAttribute(25, "class", "header-svg");
        builder.AddAttribute(26, ScopeId);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        builder.AddMarkupContent(27, "\r\n       ");
        builder.OpenElement(28, "div");
        builder.AddAttribute(29, "class", "auth col col-6 right nowrap");
        builder.AddAttribute(30, ScopeId);
        builder.OpenComponent<LoginDisplay>(31);
        builder.AddAttribute(32, "Branded", IsBranded);
        // HideWelrodexLogo is forwarded as LoginDisplay's DisableSubscribePopUps parameter.
        builder.AddAttribute(33, "DisableSubscribePopUps", HideWelrodexLogo);
        builder.CloseComponent();
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
    }
}
