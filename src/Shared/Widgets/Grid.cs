/*
 * Renders a responsive grid of clickable cards, one per workflow item, showing an optional price
 * with a currency marker, an optional background image, a name and a description. Data loads in
 * OnParametersSetAsync once the page wallet is initialized, is stored in _latestItems, and
 * BuildRenderTree draws nothing until that field is set. Clicking a card calls OpenItem, which
 * navigates to the layout item's linked page with the item's id in the query string.
 */
using Welrodex.Client.Lib.Services;
using Welrodex.App.Model;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Welrodex.Model.Services;

namespace Welrodex.Client.Lib.Shared.Widgets;

public class Grid : ComponentBase, IPageWidget
{
    /// <summary>
    /// Stays null until LoadData completes; the render method uses null to mean "nothing loaded
    /// yet".
    /// </summary>
    private IList<WorkflowItem> _latestItems;

    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        if (_latestItems == null) return;
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", "row");
        // The valueless attribute scopes the element to this component's isolated stylesheet, so
        // it must stay on every element that the grid's CSS targets.
        __builder.AddAttribute(2, "b-5wxty8n4k7");
            foreach (var item in _latestItems)
            {
                __builder.OpenElement(3, "div");
                __builder.AddAttribute(4, "class", "col col-md-auto gridLayoutItem");
                __builder.AddAttribute(5, "b-5wxty8n4k7");
                __builder.OpenElement(6, "div");
                __builder.AddAttribute(7, "class", "gridcard likeAButton");
                // A C# foreach variable is new on each iteration, so each card's handler captures
                // its own item.
                __builder.AddAttribute(8, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => OpenItem(item)));
                __builder.AddAttribute(9, "b-5wxty8n4k7");
                    if (!string.IsNullOrWhiteSpace(item.GetString("price")))
                    {
                        __builder.OpenElement(10, "span");
                        __builder.AddAttribute(11, "class", "price");
                        __builder.AddAttribute(12, "b-5wxty8n4k7");
                        __builder.AddContent(13, item.GetString("price"));
                        __builder.AddContent(14, " ");
                        // Cast to MarkupString, so whatever GetPriceCharacter returns is inserted
                        // as raw HTML, not as escaped text.
                        __builder.AddContent(15, (MarkupString)NetworkService.GetPriceCharacter(LayoutItem.Workflow, PageContext.GetMetadata(LayoutItem.Workflow)));
                        __builder.CloseElement();
                    }
                    

                var preview = item.GetString("image");
                if (!string.IsNullOrWhiteSpace(preview))
                {
                    __builder.OpenElement(16, "div");
                    __builder.AddAttribute(17, "class", "gridUpper");
                    // The image value is resolved through GetBlobUrl and placed inside url('...')
                    // in an inline style; cards with a blank image get no upper section.
                    __builder.AddAttribute(18, "style", "background-image: url('" + NavigationManager.GetBlobUrl(preview) + "')");
                    __builder.AddAttribute(19, "b-5wxty8n4k7");
                    __builder.CloseElement();
                }
                
                __builder.OpenElement(20, "div");
                __builder.AddAttribute(21, "class", "gridLower row");
                __builder.AddAttribute(22, "b-5wxty8n4k7");
                __builder.OpenElement(23, "div");
                __builder.AddAttribute(24, "class", "col col-12");
                __builder.AddAttribute(25, "b-5wxty8n4k7");
                __builder.OpenElement(26, "h2");
                __builder.AddAttribute(27, "b-5wxty8n4k7");
                __builder.AddContent(28, item.GetString("name"));
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.AddMarkupContent(29, "\r\n\t\t\t\t\t");
                __builder.OpenElement(30, "div");
                __builder.AddAttribute(31, "class", "col col-12");
                __builder.AddAttribute(32, "b-5wxty8n4k7");
                __builder.OpenElement(33, "span");
                __builder.AddAttribute(34, "b-5wxty8n4k7");
                __builder.AddContent(35, item.GetString("description"));
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.CloseElement();
            }
        __builder.CloseElement();
    }
    [Microsoft.AspNetCore.Components.Parameter] public PageContext PageContext { get; set; }
    [Microsoft.AspNetCore.Components.Parameter] public WidgetLayoutItem LayoutItem { get; set; }
    [Inject] private NetworkService NetworkService { get; set; }
    [Inject] private NavigationManager NavigationManager { get; set; }

    /// <summary>
    /// Runs on every parameter change, so the item list is fetched again each time the parent
    /// passes new parameters.
    /// </summary>
    protected override async Task OnParametersSetAsync()
    {
        await base.OnParametersSetAsync();

        // Skips loading when the context or wallet is missing or not yet initialized, leaving the
        // previous list (or null) in place.
        if (PageContext?.Wallet is { IsInitialized: true })
        {
            await LoadData();
        }
    }

    private async Task LoadData()
    {
        var metadata = PageContext.GetMetadata(LayoutItem.Workflow);
        // Only the paginated branch is filtered by the widget's states; the GetLatest branch shows
        // whatever it returns unfiltered.
        if (metadata.Features.SupportsPagination)
        {
            _latestItems = await PageContext.Flow.GetAll(PageContext.Wallet, metadata, LayoutItem.Workflow, false);
            
            if (LayoutItem.Widget.States.Any())
            {
                // Keeps items whose "status" string is in States, e.g. States {"1","3"} keeps
                // statuses "1" and "3" and drops "2"; an empty States keeps everything.
                _latestItems = _latestItems.Where(x => LayoutItem.Widget.States.Contains(x.GetString("status"))).ToList();
            }
        }
        else
        {
            _latestItems = await PageContext.Flow.GetLatest(PageContext.Wallet, metadata, LayoutItem.Workflow);
        }
        
        // Requests a re-render so the newly assigned list is drawn.
        StateHasChanged();
    }
    
    private void OpenItem(WorkflowItem item)
    {
        if (item == null)
        {
            return;
        }

        // int.Parse throws when the id is null or not numeric; ids of zero or below lead to no
        // navigation.
        var id = int.Parse(item.GetString("id"));

        if (id > 0)
        {
            var page = LayoutItem.GetLoadButtonLink();
            // For example, group "shop", page "details", workflow "orders" and id 7 give
            // "dapp/shop/details?orders__id=7".
            NavigationManager.NavigateToPreserveQueryString($"dapp/{PageContext.Group.Url}/{page.Url}?{LayoutItem.Workflow.Url}__id={id}");
        }
    }

}
