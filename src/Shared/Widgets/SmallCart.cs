/*
 * Shows a cart icon with a badge counting the items in the current workflow item, and opens the
 * cart page on click. OnParametersSetAsync resolves the item id from the page context and loads
 * that item into Item. The render method then reads its "count" value, and OpenCart reuses the
 * same Id to build the link.
 */
using System.Numerics;
using System.Threading.Tasks;
using Welrodex.Client.Lib.Services;
using Microsoft.AspNetCore.Components;
using Welrodex.App.Model;

namespace Welrodex.Client.Lib.Shared.Widgets;

public class SmallCart : ComponentBase, IPageWidget
{
    [Parameter] public PageContext PageContext { get; set; }
    [Parameter] public WidgetLayoutItem LayoutItem { get; set; }
    
    private WorkflowItem Item;
    /// <summary>
    /// Nullable because the page context may carry no id for this workflow; it is also used to
    /// build the cart link.
    /// </summary>
    private int? Id;
    
    [Microsoft.AspNetCore.Components.Inject]private NavigationManager NavigationManager { get; set; }

    /// <summary>
    /// Blazor renders again after this task completes, so no StateHasChanged call is needed.
    /// </summary>
    protected override async Task OnParametersSetAsync()
    {
        await base.OnParametersSetAsync();

        if (PageContext?.Wallet != null)
        {
            if (LayoutItem?.Workflow != null)
            {
                Id = PageContext.GetId(LayoutItem);

                // When no id is found, no item is loaded and Item is cleared, so the badge shows 0.
                if (Id != null)
                {
                    Item = await PageContext.Flow.LoadItem(PageContext.Wallet, PageContext.GetMetadata(LayoutItem.Workflow),
                        LayoutItem.Workflow, Id.Value);
                }
                else
                {
                    Item = null;
                }
            }
        }
    }

    private void OpenCart()
    {
        var page = LayoutItem.GetLoadButtonLink();
        // When Id is null the interpolation leaves the query value empty, e.g. "orders__id=".
        NavigationManager.NavigateToPreserveQueryString($"dapp/{PageContext.Group.Url}/{page.Url}?{LayoutItem.Workflow.Url}__id={Id}");
    }
    
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        // Without a page context the component renders nothing at all, including the icon.
        if (PageContext == null) return;__builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "b-28pedmiwf2");
        
        __builder.OpenElement(2, "img");
        __builder.AddAttribute(3, "alt", "cart button");
        __builder.AddAttribute(4, "class", "likeAButton");
        __builder.AddAttribute(5, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => OpenCart()));
        __builder.AddAttribute(6, "src", "_content/Welrodex.Client.Lib/assets/Widgets/cart.svg");
        __builder.AddAttribute(7, "b-28pedmiwf2");
        __builder.CloseElement();
        __builder.AddMarkupContent(8, "\r\n    ");
        __builder.OpenElement(9, "span");
        __builder.AddAttribute(10, "class", "position-absolute top-0 start-100 translate-middle badge rounded-pill bg-danger");
        __builder.AddAttribute(11, "b-28pedmiwf2");
        // Shows "0" when no item is loaded or the item has no count.
        __builder.AddContent(12, Item?.GetString("count") ?? 0.ToString());
        __builder.AddMarkupContent(13, "\r\n        ");
        // The Bootstrap visually-hidden span gives screen readers a label for the badge number.
        __builder.AddMarkupContent(14, "<span class=\"visually-hidden\" b-28pedmiwf2>items in cart</span>");
        __builder.CloseElement();
        
        __builder.CloseElement();
    }
}
