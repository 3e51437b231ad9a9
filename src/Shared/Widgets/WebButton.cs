/*
 * Renders a full-width secondary button labelled by the layout item's load-button text. Clicking
 * it navigates to the linked page within the current group. It relies on PageWidgetBase for
 * LayoutItem, PageContext and NavigationManager.
 */
using Welrodex.Client.Lib.Services;
using Microsoft.AspNetCore.Components;
using Welrodex.App.Model;

namespace Welrodex.Client.Lib.Shared.Widgets;

public class WebButton : PageWidgetBase
{
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "div");
        
        __builder.AddAttribute(1, "class", "col col-12");
        __builder.AddAttribute(2, "b-p619u43zsi");
        
        __builder.OpenElement(3, "button");
        
        __builder.AddAttribute(4, "class", "btnSecondary");
        __builder.AddAttribute(5, "onclick", EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, Navigate));
        __builder.AddAttribute(6, "b-p619u43zsi");
        
        __builder.AddContent(7, LayoutItem.GetLoadButtonText());
        
        __builder.CloseElement();
        __builder.CloseElement();
    }

    private void Navigate()
    {
        var page = LayoutItem.GetLoadButtonLink();
        // Unlike the grid and cart links, this URL carries no query string or item id, and it uses
        // plain NavigateTo.
        NavigationManager.NavigateTo($"dapp/{PageContext.Group.Url}/{page.Url}");
    }
}
