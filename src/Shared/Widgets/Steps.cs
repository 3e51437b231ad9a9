/*
 * Draws the workflow's states as a horizontal progress list and marks every state up to the
 * current item's status as active. The item is loaded in OnParametersSetAsync from the id in the
 * page context. Rendering waits until both the workflow and that item are available, then walks
 * the workflow's States in order.
 */
using Welrodex.Client.Lib.Services;
using Welrodex.App.Model;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using System.Diagnostics.CodeAnalysis;

namespace Welrodex.Client.Lib.Shared.Widgets;

public class Steps : ComponentBase, IPageWidget
{
    [Parameter] public PageContext PageContext { get; set; }
    [Parameter] public WidgetLayoutItem LayoutItem { get; set; }
    private WorkflowItem Item;
    
    private int? Id;

    protected override async Task OnParametersSetAsync()
    {
        await base.OnParametersSetAsync();

        if (PageContext?.Wallet != null)
        {
            if (LayoutItem?.Workflow != null)
            {
                Id = PageContext.GetId(LayoutItem);

                if (Id != null)
                {
                    Item = await PageContext.Flow.LoadItem(PageContext.Wallet, PageContext.GetMetadata(LayoutItem.Workflow),
                        LayoutItem.Workflow, Id.Value);
                }
            }
        }
    }

    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        // Rendering is skipped until the item has loaded, so the list appears only after
        // OnParametersSetAsync finishes.
        if (LayoutItem?.Workflow == null || Item == null) return;
        __builder.OpenElement(0, "ul");
        __builder.AddAttribute(1, "class", "flowSteps");
        __builder.AddAttribute(2, "b-5l4vs3cze4");

            foreach (var step in LayoutItem.Workflow.States)
            {
                // A missing status counts as 0, and a non-numeric status makes int.Parse throw.
                // With status 2 and state ids 1, 2 and 3, the first two steps are active and the
                // third is not.
                var isActive = step.Id <= int.Parse(Item.GetRawValue("status")?.ToString() ?? 0.ToString());
                
                
                __builder.OpenElement(3, "li");
                // Inactive steps get the class "flowStep " with a trailing space and no second
                // class.
                __builder.AddAttribute(4, "class", "flowStep " + (isActive ? "activeStep" : string.Empty));
                __builder.AddAttribute(5, "b-5l4vs3cze4");
                __builder.OpenElement(6, "div");
                __builder.AddAttribute(7, "class", "stepsBullet");
                __builder.AddAttribute(8, "b-5l4vs3cze4");
                __builder.OpenElement(9, "img");
                // Picks steps_bullet_active.svg for active steps and steps_bullet_.svg otherwise.
                __builder.AddAttribute(10, "src", "_content/Welrodex.Client.Lib/assets/steps_bullet_" + (isActive ? "active" : string.Empty) + ".svg");
                __builder.AddAttribute(11, "alt", "stepsbullet");
                __builder.AddAttribute(12, "b-5l4vs3cze4");
                __builder.CloseElement();
                __builder.AddMarkupContent(13, "\r\n                <br b-5l4vs3cze4>\r\n                ");
                __builder.OpenElement(14, "span");
                __builder.AddAttribute(15, "b-5l4vs3cze4");
                __builder.AddContent(16, step.Name.ToUpper());
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.AddMarkupContent(17, "\r\n            ");
                // A connector line follows every step, including the last one.
                __builder.AddMarkupContent(18, "<div class=\"stepsLine\" b-5l4vs3cze4><img src=\"_content/Welrodex.Client.Lib/assets/steps_line.svg\" alt=\"steps line\" b-5l4vs3cze4></div>");
                __builder.CloseElement();
            }
        __builder.CloseElement();
    }
}
