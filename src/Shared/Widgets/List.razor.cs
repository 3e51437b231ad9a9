/*
 * Loads one workflow's items for a page widget and shows them in a DataGrid. When parameters are
 * set and the page context has an initialized wallet, it fetches the items. It then narrows them
 * by the widget's allowed states and by any foreign-key ids found in the page context, and renders
 * again. Rendering sorts the workflow's item properties into column groups by property type and
 * passes them to the grid, along with callbacks that read each value. Clicking a row opens the
 * widget's load-button page and puts the item id in the query string.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Welrodex.App.Model;
using Welrodex.Client.Lib.Services;
using Welrodex.Lib.Shared;
using Welrodex.Model.Helpers;
using Welrodex.Model.Services;

namespace Welrodex.Client.Lib.Shared.Widgets;

public class List : ComponentBase, IPageWidget
{
    [Parameter]
    public PageContext PageContext { get; set; }

    [Parameter]
    public WidgetLayoutItem LayoutItem { get; set; }

    [Inject]
    private NetworkService NetworkService { get; set; }
    [Inject]
    private NavigationManager NavigationManager { get; set; }

    // Items used for model
    private IList<WorkflowItem> _allItems;

    protected override async Task OnParametersSetAsync()
    {
        await base.OnParametersSetAsync();

        // This pattern needs a PageContext with a non-null Wallet whose IsInitialized is true.
        // Until then _allItems stays null, so BuildRenderTree outputs nothing.
        if (PageContext is not { Wallet.IsInitialized: true })
            return;

        await LoadData();
    }

    private async Task LoadData()
    {
        // If the layout item, its widget or the input is missing, the list falls back to showing
        // every item rather than only the user's own.
        var showOnlyMine = LayoutItem?.Widget?.GetInputOrDefault("ShowOnlyMine", false) ?? false;
        _allItems = await PageContext.Flow.GetAll(
            PageContext.Wallet,
            PageContext.GetMetadata(LayoutItem.Workflow),
            LayoutItem.Workflow,
            showOnlyMine
        );

        // An empty States list means no status filter. Otherwise an item's "status" string must
        // exactly equal one of the listed states.
        if (LayoutItem.Widget.States.Any())
            _allItems = _allItems.Where(x => LayoutItem.Widget.States.Contains(x.GetString("status"))).ToList();

        foreach (var foreignKeyProperty in LayoutItem.Workflow.Properties.Where(x => x.IsItemProperty()).OfType<ForeignKeyProperty>())
        {
            // The key has the form "<FlowUrl>__id", the same form OpenItem writes into the query
            // string. A list on the opened page can therefore show only the items that point at
            // the item just clicked. The comparison uses the id's string form.
            var idValue = PageContext.GetId($"{foreignKeyProperty.FlowUrl}__id");
            if (idValue.HasValue)
                _allItems = _allItems.Where(item => item.GetString(foreignKeyProperty.Name.ToMemberCase()) == idValue.Value.ToString()).ToList();
        }

        StateHasChanged();
    }

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        if (_allItems == null)
            return;

        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", "row");

        // The widget's Properties list is used only when it is non-empty. The pattern reads as
        // (not Blob) or Image, so blobs are dropped unless they are images. The stable OrderBy
        // puts image columns first and keeps the rest in their original order.
        var columnProperties = LayoutItem.Workflow.Properties
        .Where(x => x.IsItemProperty())
        .Where(x => !LayoutItem.Widget.Properties.Any() || LayoutItem.Widget.Properties.Contains(x.Name))
        .Where(x => x is not StructProperty && (x is not BlobProperty or ImageProperty))
        .OrderBy(x => x is not ImageProperty)
        .ToList();

        List<string> columns = columnProperties.Select(x => x.Name).ToList();

        // Status columns are "Status" plus the name of every enum property. All of them are enum
        // columns, and only the first is passed as the status column.
        List<string> statusColumns = columnProperties
        .Where(a => new[] { "Status" }.Concat(LayoutItem.Workflow.Properties.OfType<EnumProperty>().Select(x => x.Name)).Contains(a.Name))
        .Select(x => x.Name)
        .ToList();

        // Enum, Status and Id values are integers too, but they are left out so they are not shown
        // as plain numbers.
        List<string> numericColumns = columnProperties.Where(col => col is IntegerProperty and not EnumProperty && col.Name != "Status" && col.Name != "Id")
            .Select(x => x.Name)
            .ToList();

        List<string> decimalColumns = columnProperties.Where(col => col is FloatProperty)
            .Select(x => x.Name)
            .ToList();

        List<string> stringColumns = columnProperties.Where(x => x is StringProperty and not BlobProperty)
            .Select(x => x.Name)
            .ToList();

        // Image names come from every workflow property, not only from the chosen columns.
        List<string> imageColumns = LayoutItem.Workflow.Properties.Where(x => x is ImageProperty)
            .Select(x => x.Name)
            .ToList();

        {
            __builder.OpenComponent(2, typeof(DataGrid<WorkflowItem>));
            __builder.AddAttribute(3, "Items", _allItems);
            __builder.AddAttribute(4, "Columns", columns);
            __builder.AddAttribute(5, "EnumColumns", statusColumns);
            __builder.AddAttribute(6, "StatusColumns", statusColumns.Take(1).ToList());
            __builder.AddAttribute(7, "StringColumns", stringColumns);
            __builder.AddAttribute(8, "ImageColumns", imageColumns);
            __builder.AddAttribute(9, "NumericColumns", numericColumns);
            __builder.AddAttribute(10, "DecimalColumns", decimalColumns);
            __builder.AddAttribute(11, "LoadButtonText", LayoutItem.GetLoadButtonText());
            __builder.AddAttribute(12, "ShowSearch", LayoutItem.Widget.GetInputOrDefault("ShowSearch", true));
            __builder.AddAttribute(13, "ShowHeaderAndFooter", LayoutItem.Widget.GetInputOrDefault("ShowHeaderAndFooter", true));
            __builder.AddAttribute(14, "GetStringValue", (Func<WorkflowItem, string, string>)((item, s) => item.GetString(s.ToMemberCase())));
            // A missing or unparsable value shows as 0. For example, "12a" displays as 0.
            __builder.AddAttribute(15, "GetLongValue", (Func<WorkflowItem, string, long>)((item, s) => long.TryParse(item.GetString(s.ToMemberCase()), out var displayValue) ? displayValue : 0));
            __builder.AddAttribute(16, "GetDecimalValue", (Func<WorkflowItem, string, decimal>)((item, s) => decimal.TryParse(item.GetString(s.ToMemberCase()), out var displayValue) ? displayValue : 0));
            __builder.AddAttribute(17, "ClickRow", (Action<WorkflowItem>)(item => OpenItem(item)));
            __builder.AddAttribute(18, "GetImageUrl", (Func<string, string>)Services.NavigationManagerExtensions.GetBlobUrl);
            __builder.CloseComponent();
        }
        __builder.CloseElement();

    }

    private void OpenItem(WorkflowItem item)
    {
        if (item == null)
            return;

        // An id of 0 or less does not navigate. For example, id 7 leads to "dapp/<group url>/<link
        // url>?<workflow url>__id=7".
        var id = int.Parse(item.GetString("id"));
        if (id > 0)
            NavigationManager.NavigateToPreserveQueryString($"dapp/{PageContext.Group.Url}/{LayoutItem.GetLoadButtonLink().Url}?{LayoutItem.Workflow.Url}__id={id}");
    }
}
